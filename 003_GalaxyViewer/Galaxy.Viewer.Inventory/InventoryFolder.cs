/*
 * Represents an inventory folder as an IInventoryEntity. FolderID doubles as InvID, the type is
 * always Folder, IsWorn is always false and Perms always returns full permissions. Name, parent
 * folder and the Created and Modified values can be set.
 */
using System;

using Galaxy.Common.Utils;

namespace Galaxy.Viewer.Inventory
{
    internal class InventoryFolder : IInventoryEntity
    {
        internal Guid FolderID;

        public string Name { get; set; }
        public Guid InvID { get { return FolderID; } }
        public Guid ParentFolderID { get; set; }
        public Enum_AssetType InvType { get { return Enum_AssetType.Folder; } }

        public bool IsWorn { get { return false; } }

        public uint Created { get; set; }
        public uint Modified { get; set; }
        public Permissions Perms { get { return Permissions.GetFullPerm; } }

        internal InventoryFolder(Guid fID, Guid fParent, string strName)
        {
            FolderID = fID;
            ParentFolderID = fParent;
            Name = strName;
        }
    }
}
