/*
 * Plain data: an inventory entry ID, the new name and a folder flag.
 */
using System;

namespace Galaxy.Common.Network.Packets
{
    public class NetRequest_RenameInventory
    {
        public Guid InventoryID;
        public String RenameTo;
        public Boolean IsFolder;
    }
}
