/*
 * Holds one inventory item's identifiers, name, permissions and asset type behind the inventory
 * entity interface, plus a static test for whether an asset type counts as clothing.
 */
using Galaxy.Common.Assets;
using Galaxy.Common.Utils;
using System;

namespace Galaxy.Viewer.Inventory
{
    internal class InventoryItem : IInventoryEntity
    {
        internal System.Guid ItemID;
        internal System.Guid AssetID;
        internal System.Guid CreatorID;
        internal InventoryFlags Flags;
        public uint Created { get; set; }
        public uint Modified { get; set; }
        /// <summary>
        /// Has no setter, so the constructor is the only place permissions are assigned.
        /// </summary>
        public Permissions Perms { get; }
        public string Name { get; set; }
        public Guid InvID { get => ItemID; }//interface redirect
        public Guid ParentFolderID { get; set; }
        public Enum_AssetType InvType { get; private set; }
        public bool IsWorn { get; set; }

        /// <summary>
        /// Returns true only for the five listed types, AvatarSkin included; every other type falls
        /// through to false.
        /// </summary>
        public static bool IsClothing(Enum_AssetType invType)
        {
            switch (invType)
            {
                case Enum_AssetType.AvatarSkin:
                case Enum_AssetType.ClothingEye:
                case Enum_AssetType.ClothingHead:
                case Enum_AssetType.ClothingUpper:
                case Enum_AssetType.ClothingLower:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// CreatorID, Flags, Created, Modified and IsWorn are not set here and keep their defaults
        /// until assigned later.
        /// </summary>
        internal InventoryItem(System.Guid iID, System.Guid FolderID, System.Guid assetID, string strName, byte bPerms, Enum_AssetType enType)
        {
            ItemID = iID;
            ParentFolderID = FolderID;
            AssetID = assetID;
            Name = strName;
            Perms = new Permissions(bPerms);
            InvType = enType;
        }
    }
}
