/*
 * Plain data for one inventory item: item, creator and asset IDs, name, type, flags, created and
 * modified stamps, and permissions.
 */
using System;


namespace Galaxy.Common.Network.Packets
{
    public class Net_InvItem
    {
        public Guid ItemID;
        public Guid ItemCreator;
        public Guid ItemAssetID;
        public String ItemName;
        public UInt32 ItemType;
        public Byte ItemFlags;
        public UInt32 ItemCreated;
        public UInt32 ItemModified;
        public Byte ItemPerms;
    }
}
