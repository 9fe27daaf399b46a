/*
 * Pairs an inventory ID with a new asset reference ID; plain data with no logic.
 */
using System;


namespace Galaxy.Common.Network.Packets
{
    public class NetRequest_ChangeAssetRef
    {
        public Guid InventoryID;
        public Guid NewAssetRef;
    }
}
