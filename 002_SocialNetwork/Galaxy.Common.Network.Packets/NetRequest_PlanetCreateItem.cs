using System;
using Galaxy.Common.Utils;


namespace Galaxy.Common.Network.Packets
{

    /// <summary>
    /// ReturnService and ReturnPacketType travel with the request and name the service and packet
    /// type to answer on.
    /// </summary>
    public class NetRequest_PlanetCreateItem
    {
        public Guid TargetUserID; //planet server wants item to be added to
        public Guid SourceID; //source of item
        public Guid ItemCreator;
        public Guid ItemAssetID;
        public String ItemName;
        public UInt32 ItemType;
        public UInt32 ItemCreated;
        public UInt32 ItemModified;
        public Byte ItemPerms;
        public Byte ItemFlags;

        public Boolean DeleteSceneModel;

        public Byte ReturnService;
        public Byte ReturnPacketType;
    }

    /// <summary>
    /// Carries TargetUserID, SourceID and DeleteSceneModel alongside the result code.
    /// </summary>
    public class NetResponse_PlanetCreateItem
    {
        public Enum_NetworkResponse ResultCode;
        public Guid TargetUserID; //planet server wants item to be added to
        public Guid SourceID; //source of item

        public Boolean DeleteSceneModel;
        public string ErrorMessage;
    }
}
