/*
 * Shared members of inventory entries: identity, parent folder, type, worn state, timestamps and
 * permissions.
 */
using Galaxy.Common.Utils;
using System;

namespace Galaxy.Viewer.Inventory
{
	internal interface IInventoryEntity
	{
		string Name
		{ get; set; }

		Guid InvID
		{ get; }

		Guid ParentFolderID
		{ get; set; }

		Enum_AssetType InvType
		{ get; }

		bool IsWorn
		{ get; }

		uint Created
		{ get; set; }

		uint Modified
		{ get; set; }

		Permissions Perms
		{ get; }
	}
}
