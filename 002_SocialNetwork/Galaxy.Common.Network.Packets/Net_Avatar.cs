/*
 * Plain data classes describing an avatar's look. They cover a full appearance reply with baked
 * IDs, clothing layers and attachments, a basic appearance update, and an edit request holding
 * layers and attachments keyed by Guid. The two element classes copy themselves with
 * MemberwiseClone.
 */
using System;
using System.Collections.Generic;
using Galaxy.Common.Utils;
using Microsoft.Xna.Framework;

namespace Galaxy.Common.Network.Packets
{
    public class Net_AttachmentData
    {
        public Guid AttachmentID;
        public Guid AssetID;
        public Byte AttachPoint;
        public Vector3 Offset;
        public Vector3 Rotation;
        public Vector3 Scale;
        public Enum_WearState WearState;

        /// <summary>
        /// MemberwiseClone copies every field, and all of them are value types (Guid, Byte,
        /// Vector3, an enum), so the copy shares nothing with the source.
        /// </summary>
        public static Net_AttachmentData Clone(Net_AttachmentData source)
        {
            return (Net_AttachmentData)source.MemberwiseClone();
        }
    }

    public class Net_ClothingLayer
    {
        public Guid InventoryID;
        public Byte LayerSort;
        public Enum_AssetType ClothType;
        public Enum_WearState WearState;

        /// <summary>
        /// The same shallow copy; every field is again a value type, so changing the clone leaves
        /// the source untouched.
        /// </summary>
        public static Net_ClothingLayer Clone(Net_ClothingLayer source)
        {
            return (Net_ClothingLayer)source.MemberwiseClone();
        }
    }

    public class NetResponse_GetFullAppearance
    {
        public Guid ModelID;
        public Guid SkinInvID;
        public Guid EyeInvID;
        public Guid BakedHead;
        public Guid BakedEye;
        public Guid BakedUpper;
        public Guid BakedLower;
        public Net_ClothingLayer[] ClothingLayers;
        public Net_AttachmentData[] Attachments;
    }

    public class NetRequest_UpdateBasicAppearance
    {
        public Guid SkinInvID;
        public Guid EyeInvID;
        public Guid Model;
        public Guid BakeEye;
        public Guid BakeHead;
        public Guid BakeUpper;
        public Guid BakeLower;
    }

    public class NetRequest_EditAppearance
    {
        /// <summary>
        /// Both dictionaries start empty so entries can be added straight away; each Guid key
        /// appears once per dictionary, and Add with a repeated key throws.
        /// </summary>
        public Dictionary<Guid, Net_ClothingLayer> ClothingLayers = new Dictionary<Guid, Net_ClothingLayer>();
        public Dictionary<Guid, Net_AttachmentData> Attachments = new Dictionary<Guid, Net_AttachmentData>();
    }
}
