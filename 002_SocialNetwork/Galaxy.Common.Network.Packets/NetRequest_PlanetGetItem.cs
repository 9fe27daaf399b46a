using System;


namespace Galaxy.Common.Network.Packets
{
    /// <summary>
    /// Looks up item InventoryID under the owner UserID.
    /// </summary>
    public class NetRequest_PlanetGetItem
    {
        public Byte ReturnService;
        public Byte ReturnPacketType;

        public Guid InventoryID; //item to get
        public Guid UserID; //umbrella "owner" personal vault, asset vault, asset,model,script inventory
    }

    /// <summary>
    /// Reply to the item lookup, keyed by InventoryID.
    /// </summary>
    public class NetResponse_PlanetGetItem
    {
        public Guid InventoryID;
        public Boolean Success;
        public Guid AssetID;
        public Guid CreatorID;
        public Byte ItemPerms;
    }
}
