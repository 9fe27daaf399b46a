/*
 * Plain data classes for spawning, editing, deleting and taking models. Position data and extra
 * data are split into Net_ModelInfoBasic and Net_ModelInfoExtra. The edit request and the
 * edit-window reply embed these already created, and both can be copied with their static clone
 * methods.
 */
using System;
using Galaxy.Common.Utils;
using Microsoft.Xna.Framework;

namespace Galaxy.Common.Network.Packets
{
    public class NetRequest_ModelSpawn
    {
        public Guid ModelID;
        public Guid AssetID;
        public Guid InventoryID;
        public Guid ZoneHash;
        public Guid GroupID;
        public String ModelName;
        public Vector3 ScenePosition;
    }

    public class NetRequest_ModelEdit
    {
        /// <summary>
        /// Both parts start as fresh instances, so a new request can be filled field by field
        /// without null checks.
        /// </summary>
        public Net_ModelInfoBasic InfoBasic = new Net_ModelInfoBasic();
        public Net_ModelInfoExtra InfoExtra = new Net_ModelInfoExtra();
    }

    public class NetRequest_ModelDelete
    {
        public Guid ModelID;
        public Guid ZoneHash;
    }

    public class NetRequest_ModelTake
    {
        public Guid ModelID;
        public Guid ZoneHash;
        public Boolean RemoveFromScene;
        public Boolean IsAttachable;
    }

    public class NetResponse_ModelEditWindow
    {
        public Enum_NetworkResponse ResultCode;
        public Net_ModelInfoExtra InfoExtra = new Net_ModelInfoExtra();
    }

    public class Net_ModelInfoBasic
    {
        public Guid ZoneHash;
        public Guid ModelID;
        public Guid ModelAssetID;
        public Guid ModelOwner;
        public Byte ModelPerms;
        public Vector3 WorldPosition;
        public Vector3 WorldRotation;
        public Vector3 WorldScale;

        /// <summary>
        /// Every field is a Guid, Byte or Vector3, so the memberwise copy is fully independent of
        /// the source.
        /// </summary>
        public static Net_ModelInfoBasic CloneModelInfo(Net_ModelInfoBasic source)
        {
            return (Net_ModelInfoBasic)source.MemberwiseClone();
        }
    }

    public class Net_ModelInfoExtra
    {
        public Guid ModelID;
        public String ModelName;
        public UInt32 ModelCreated;
        public UInt32 ModelModified;
        public Guid GroupID;

        /// <summary>
        /// The copy shares the ModelName string reference; because strings can't be changed in
        /// place, reassigning either side's name leaves the other unchanged. The other fields are
        /// value types.
        /// </summary>
        public static Net_ModelInfoExtra CloneModelInfoExtra(Net_ModelInfoExtra source)
        {
            return (Net_ModelInfoExtra)source.MemberwiseClone();
        }
    }
}
