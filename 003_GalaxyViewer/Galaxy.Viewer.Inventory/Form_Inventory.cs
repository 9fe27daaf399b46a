/*
 * Shows the user's inventory as a tree inside a resizable window and keeps that tree in step with
 * the inventory manager. The constructor builds the tree view, a context menu for each asset kind
 * plus multi-select and trash menus, and a button bar, then subscribes to the manager's create,
 * remove, move, rename and refresh events. Those handlers find nodes by inventory Guid and add,
 * reparent, retitle or drop them, and FormatNode sets each node's icon, double-click action and
 * menus from its asset type and whether it sits under the trash folder. Deletes, moves, transfers,
 * restores and renames chosen by the user are sent to Manager.Inventory or Manager.Avatar rather
 * than applied to the tree here, so the tree changes when the manager raises its events back. A
 * folder's node must already be in the tree before any create event for a child of it arrives, or
 * CreateNode throws.
 */
using System;
using System.Collections.Generic;

using Galaxy.Common;
using Galaxy.Common.Utils;
using Galaxy.Viewer.Update;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.GUI.Controls;
using Microsoft.Xna.Framework;

namespace Galaxy.Viewer.Inventory
{
    /// <summary>
    /// One window holds the whole tree; closing it only hides it, so its nodes, menus and event
    /// subscriptions live on between showings.
    /// </summary>
    internal class Form_Inventory : UIWindow
    {
        /// <summary>
        /// Static, so it is the same for every instance, and the constructor copies it into cName.
        /// </summary>
        internal static string form_name = "Inventory";

        /// <summary>
        /// Internal, so other code in the assembly can reach the tree directly; every handler below
        /// looks nodes up in it by inventory Guid.
        /// </summary>
        internal GUI_TreeView InvTreeView;

        /// <summary>
        /// Given to non-trashed items and nested folders as their multi-selection menu.
        /// </summary>
        private GUI_ContextMenu ContextMenu_MultiSelect;
        private GUI_ContextMenu ContextMenu_Folder;
        private GUI_ContextMenu ContextMenu_Model;
        private GUI_ContextMenu ContextMenu_Texture;
        private GUI_ContextMenu ContextMenu_Clothing;
        private GUI_ContextMenu ContextMenu_Material;
        private GUI_ContextMenu ContextMenu_Animation;
        private GUI_ContextMenu ContextMenu_Landmark;
        private GUI_ContextMenu ContextMenu_Text;
        /// <summary>
        /// Goes only on the top-level trash folder node, which is also left with no multi-selection
        /// menu.
        /// </summary>
        private GUI_ContextMenu ContextMenu_TrashFolder;
        /// <summary>
        /// Replaces both the single and multi-selection menus of any item or nested folder that
        /// lies under the trash folder.
        /// </summary>
        private GUI_ContextMenu ContextMenu_TrashContents;
        /// <summary>
        /// Kept as a field because MenuOpening_Clothing rewrites its text and enabled state each
        /// time the clothing menu opens.
        /// </summary>
        private GUI_MenuItem mnuCloth_Wear;

        /// <summary>
        /// These names are reused across several menus and as hover text on the button bar, so
        /// changing one changes every place it appears.
        /// </summary>
        private const string MenuName_SelDelete = "Delete Selected";
        private const string MenuName_SelTransfer = "Transfer Selected";
        private const string MenuName_SelRestore = "Restore Selected";
        private const string MenuName_ItemPreview = "Preview Item";
        private const string MenuName_ItemDelete = "Delete Item";
        private const string MenuName_ItemRename = "Rename Item";
        private const string MenuName_ItemTrans = "Transfer Item";

        /// <summary>
        /// The window is anchored near the bottom-right corner: with a 1920x1080 screen, cTop =
        /// 1080 - (600 + 55) = 425 and cLeft = 1920 - (400 + 10) = 1510.
        /// </summary>
        internal Form_Inventory() : base(true)
        {
            cName = form_name;
            cText = "Inventory";
            cWidth = 400;
            cHeight = 600;
            cTop = UIGlobals.ScreenHeight - (cHeight + 55);
            cLeft = UIGlobals.ScreenWidth - (cWidth + 10);
            WinCanResize = WinShowTitleBar = WinSingleInstance = true;
            Create_Controls();
            CalculateRenderArea(true);
            RenderTiles_Generate();
            // Starts hidden; it becomes visible only when something else shows it.
            cVisible = false;

            // These subscriptions stay active while the window is hidden, since closing only
            // clears cVisible, so the tree keeps tracking the inventory even when it is not on
            // screen.
            Manager.Inventory.Event_InvNode_Create += new TaskQueueDelegate(Event_CreateNode);
            Manager.Inventory.Event_InvNode_Remove += new TaskQueueDelegate(Event_RemoveNode);
            Manager.Inventory.Event_InvNode_Move += new TaskQueueDelegate(Event_MoveNode);
            Manager.Inventory.Event_InvNode_Rename += new TaskQueueDelegate(Event_RenameNode);
            Manager.Inventory.Event_InvRefresh += new TaskQueueDelegate(Event_RebuildTree);
            // Text typed during an in-place edit goes back to the manager through this handler;
            // the node's final text comes from Event_RenameNode.
            InvTreeView.Event_ItemRenamed += Event_TreeItemRenamed;
        }


        #region Controls

        private void Create_Controls()
        {
            // The anchors pin the tree 3 from the left, 5 from the right, 40 from the top and 3
            // from the bottom, leaving a band at the top where the button bar is added.
            InvTreeView = new GUI_TreeView(true);
            InvTreeView.SetAnchorLeftRight(3, 5);
            InvTreeView.SetAnchorTopBottom(40, 3);
            Controls_AddChild(InvTreeView);

            ContextMenu_MultiSelect = new GUI_ContextMenu();
            ContextMenu_Folder = new GUI_ContextMenu();
            ContextMenu_Model = new GUI_ContextMenu();
            ContextMenu_Texture = new GUI_ContextMenu();
            ContextMenu_Animation = new GUI_ContextMenu();
            ContextMenu_TrashFolder = new GUI_ContextMenu();
            ContextMenu_TrashContents = new GUI_ContextMenu();
            ContextMenu_Clothing = new GUI_ContextMenu();
            ContextMenu_Landmark = new GUI_ContextMenu();
            ContextMenu_Text = new GUI_ContextMenu();
            ContextMenu_Material = new GUI_ContextMenu();
            // Each menu is registered with the GUI manager here and later attached to individual
            // nodes in FormatNode.
            Manager.GUI.ContextMenu_Add(ContextMenu_MultiSelect);
            Manager.GUI.ContextMenu_Add(ContextMenu_Folder);
            Manager.GUI.ContextMenu_Add(ContextMenu_Model);
            Manager.GUI.ContextMenu_Add(ContextMenu_Texture);
            Manager.GUI.ContextMenu_Add(ContextMenu_Animation);
            Manager.GUI.ContextMenu_Add(ContextMenu_TrashFolder);
            Manager.GUI.ContextMenu_Add(ContextMenu_TrashContents);
            Manager.GUI.ContextMenu_Add(ContextMenu_Clothing);
            Manager.GUI.ContextMenu_Add(ContextMenu_Landmark);
            Manager.GUI.ContextMenu_Add(ContextMenu_Text);
            Manager.GUI.ContextMenu_Add(ContextMenu_Material);
            // Only the clothing menu has an opening hook, because its first item's text depends on
            // whether the clicked item is worn.
            ContextMenu_Clothing.Event_MenuOpening += MenuOpening_Clothing;

            // Multi Select Menu
            var mnuMulti_Delete = new GUI_MenuItem(
                MenuName_SelDelete,
                UIGlobals.UITheme.ClipManager.ico_delete,
                MenuEvent_MoveToTrash);
            // The multi-select handlers, like most menu handlers here, read
            // InvTreeView.SelectedItems rather than the node the menu was opened on.
            var mnuMulti_Transfer = new GUI_MenuItem(
                MenuName_SelTransfer,
                UIGlobals.UITheme.ClipManager.ico_friend,
                MenuEvent_TransferItems);
            ContextMenu_MultiSelect.Controls_AddChild(mnuMulti_Delete);
            ContextMenu_MultiSelect.Controls_AddChild(mnuMulti_Transfer);

            // Folder Menu
            var mnuFolder_Delete = new GUI_MenuItem(
                "Delete Folder",
                UIGlobals.UITheme.ClipManager.ico_delete,
                MenuEvent_MoveToTrash);
            // Rectangle.Empty is passed where the other items give an icon clip.
            var mnuFolder_Rename = new GUI_MenuItem(
                "Rename Folder",
                Rectangle.Empty,
                MenuEvent_Rename);
            // Folders have no preview entry; their menu offers delete, rename and transfer only.
            var mnuFolder_Transfer = new GUI_MenuItem(
                "Transfer Folder",
                UIGlobals.UITheme.ClipManager.ico_friend,
                MenuEvent_TransferItems);
            ContextMenu_Folder.Controls_AddChild(mnuFolder_Delete);
            ContextMenu_Folder.Controls_AddChild(mnuFolder_Rename);
            ContextMenu_Folder.Controls_AddChild(mnuFolder_Transfer);

            // Texture Menu
            var mnuTexture_Preview = new GUI_MenuItem(
                MenuName_ItemPreview,
                UIGlobals.UITheme.ClipManager.ico_texture,
                MenuEvent_InventoryPreview);
            // Even from a single-item menu, Delete Item and Transfer Item act on the whole current
            // selection, because their handlers read SelectedItems.
            var mnuTexture_Delete = new GUI_MenuItem(
                MenuName_ItemDelete,
                UIGlobals.UITheme.ClipManager.ico_delete,
                MenuEvent_MoveToTrash);
            var mnuTexture_Rename = new GUI_MenuItem(
                MenuName_ItemRename,
                Rectangle.Empty,
                MenuEvent_Rename);
            var mnuTexture_Transfer = new GUI_MenuItem(
                MenuName_ItemTrans,
                UIGlobals.UITheme.ClipManager.ico_friend,
                MenuEvent_TransferItems);
            ContextMenu_Texture.Controls_AddChild(mnuTexture_Preview);
            ContextMenu_Texture.Controls_AddChild(mnuTexture_Delete);
            ContextMenu_Texture.Controls_AddChild(mnuTexture_Rename);
            ContextMenu_Texture.Controls_AddChild(mnuTexture_Transfer);

            // Material Menu
            var mnuMat_Preview = new GUI_MenuItem(
                MenuName_ItemPreview,
                UIGlobals.UITheme.ClipManager.ico_material,
                MenuEvent_InventoryPreview);
            var mnuMat_Delete = new GUI_MenuItem(
                MenuName_ItemDelete,
                UIGlobals.UITheme.ClipManager.ico_delete,
                MenuEvent_MoveToTrash);
            var mnuMat_Rename = new GUI_MenuItem(
                MenuName_ItemRename,
                Rectangle.Empty,
                MenuEvent_Rename);
            var mnuMat_Transfer = new GUI_MenuItem(
                MenuName_ItemTrans,
                UIGlobals.UITheme.ClipManager.ico_friend,
                MenuEvent_TransferItems);
            ContextMenu_Material.Controls_AddChild(mnuMat_Preview);
            ContextMenu_Material.Controls_AddChild(mnuMat_Delete);
            ContextMenu_Material.Controls_AddChild(mnuMat_Rename);
            ContextMenu_Material.Controls_AddChild(mnuMat_Transfer);

            // Clothing Menu
            mnuCloth_Wear = new GUI_MenuItem(
                "Remove Item",
                UIGlobals.UITheme.ClipManager.ico_cloth_upper,
                MenuEvent_WearInventory);
            var mnuCloth_Delete = new GUI_MenuItem(
                MenuName_ItemDelete,
                UIGlobals.UITheme.ClipManager.ico_delete,
                MenuEvent_MoveToTrash);
            var mnuCloth_Rename = new GUI_MenuItem(
                MenuName_ItemRename,
                Rectangle.Empty,
                MenuEvent_Rename);
            var mnuCloth_Transfer = new GUI_MenuItem(
                MenuName_ItemTrans,
                UIGlobals.UITheme.ClipManager.ico_friend,
                MenuEvent_TransferItems);
            ContextMenu_Clothing.Controls_AddChild(mnuCloth_Wear);
            ContextMenu_Clothing.Controls_AddChild(mnuCloth_Delete);
            ContextMenu_Clothing.Controls_AddChild(mnuCloth_Rename);
            ContextMenu_Clothing.Controls_AddChild(mnuCloth_Transfer);

            // Model Prim Menu
            var mnuModel_Preview = new GUI_MenuItem(
                MenuName_ItemPreview,
                UIGlobals.UITheme.ClipManager.ico_model,
                MenuEvent_InventoryPreview);
            var mnuModel_Delete = new GUI_MenuItem(
                MenuName_ItemDelete,
                UIGlobals.UITheme.ClipManager.ico_delete,
                MenuEvent_MoveToTrash);
            var mnuModel_Rename = new GUI_MenuItem(
                MenuName_ItemRename,
                Rectangle.Empty,
                MenuEvent_Rename);
            // Models reuse the wear handler for attaching; this entry is placed second in the menu
            // even though it is built after rename.
            var mnuModel_Wear = new GUI_MenuItem(
                "Attach To Avatar",
                Rectangle.Empty,
                MenuEvent_WearInventory);
            var mnuModel_Transfer = new GUI_MenuItem(
                MenuName_ItemTrans,
                UIGlobals.UITheme.ClipManager.ico_friend,
                MenuEvent_TransferItems);
            // Order of Controls_AddChild, not of construction, decides the order the entries
            // appear in.
            ContextMenu_Model.Controls_AddChild(mnuModel_Preview);
            ContextMenu_Model.Controls_AddChild(mnuModel_Wear);
            ContextMenu_Model.Controls_AddChild(mnuModel_Delete);
            ContextMenu_Model.Controls_AddChild(mnuModel_Rename);
            ContextMenu_Model.Controls_AddChild(mnuModel_Transfer);

            // Character Animations
            var mnuAnim_Preview = new GUI_MenuItem(
                MenuName_ItemPreview,
                UIGlobals.UITheme.ClipManager.ico_animation,
                MenuEvent_InventoryPreview);
            var mnuAnim_Delete = new GUI_MenuItem(
                MenuName_ItemDelete,
                UIGlobals.UITheme.ClipManager.ico_delete,
                MenuEvent_MoveToTrash);
            var mnuAnim_Rename = new GUI_MenuItem(
                MenuName_ItemRename,
                Rectangle.Empty,
                MenuEvent_Rename);
            var mnuAnim_Transfer = new GUI_MenuItem(
                MenuName_ItemTrans,
                UIGlobals.UITheme.ClipManager.ico_friend,
                MenuEvent_TransferItems);
            ContextMenu_Animation.Controls_AddChild(mnuAnim_Preview);
            ContextMenu_Animation.Controls_AddChild(mnuAnim_Delete);
            ContextMenu_Animation.Controls_AddChild(mnuAnim_Rename);
            ContextMenu_Animation.Controls_AddChild(mnuAnim_Transfer);

            // Places Menu
            var mnuLandmark_Preview = new GUI_MenuItem(
                MenuName_ItemPreview,
                Rectangle.Empty,
                MenuEvent_InventoryPreview);
            var mnuLandmark_Delete = new GUI_MenuItem(
                MenuName_ItemDelete,
                UIGlobals.UITheme.ClipManager.ico_delete,
                MenuEvent_MoveToTrash);
            var mnuLandmark_Rename = new GUI_MenuItem(
                MenuName_ItemRename,
                Rectangle.Empty,
                MenuEvent_Rename);
            var mnuLandmark_Transfer = new GUI_MenuItem(
                MenuName_ItemTrans,
                UIGlobals.UITheme.ClipManager.ico_friend,
                MenuEvent_TransferItems);
            ContextMenu_Landmark.Controls_AddChild(mnuLandmark_Preview);
            ContextMenu_Landmark.Controls_AddChild(mnuLandmark_Delete);
            ContextMenu_Landmark.Controls_AddChild(mnuLandmark_Rename);
            ContextMenu_Landmark.Controls_AddChild(mnuLandmark_Transfer);
            
            // Text Menu
            var mnuText_Preview = new GUI_MenuItem(
                MenuName_ItemPreview,
                Rectangle.Empty,
                MenuEvent_InventoryPreview);
            var mnuText_Delete = new GUI_MenuItem(
                MenuName_ItemDelete,
                UIGlobals.UITheme.ClipManager.ico_delete,
                MenuEvent_MoveToTrash);
            var mnuText_Rename = new GUI_MenuItem(
                MenuName_ItemRename,
                Rectangle.Empty,
                MenuEvent_Rename);
            var mnuText_Transfer = new GUI_MenuItem(
                MenuName_ItemTrans,
                UIGlobals.UITheme.ClipManager.ico_friend,
                MenuEvent_TransferItems);
            ContextMenu_Text.Controls_AddChild(mnuText_Preview);
            ContextMenu_Text.Controls_AddChild(mnuText_Delete);
            ContextMenu_Text.Controls_AddChild(mnuText_Rename);
            ContextMenu_Text.Controls_AddChild(mnuText_Transfer);

            // Trashed Contents
            var mnuTrash_Empty = new GUI_MenuItem(
                "Empty Trash",
                UIGlobals.UITheme.ClipManager.ico_delete,
                MenuEvent_ClearAllTrash);
            var mnuTrash_RestoreAll = new GUI_MenuItem(
                "Restore All",
                UIGlobals.UITheme.ClipManager.ico_inventory,
                MenuEvent_RestoreAllTrash);
            ContextMenu_TrashFolder.Controls_AddChild(mnuTrash_Empty);
            ContextMenu_TrashFolder.Controls_AddChild(mnuTrash_RestoreAll);
            // This is the only entry on the trashed-contents menu, so trashed nodes offer restore
            // and nothing else.
            var mnuTrash_RestoreSelected = new GUI_MenuItem(
                MenuName_SelRestore,
                UIGlobals.UITheme.ClipManager.ico_inventory,
                MenuEvent_RestoreSelected);
            ContextMenu_TrashContents.Controls_AddChild(mnuTrash_RestoreSelected);

            // build all the context menus
            ContextMenu_MultiSelect.FinalizeMenuBuild();
            ContextMenu_Folder.FinalizeMenuBuild();
            ContextMenu_Texture.FinalizeMenuBuild();
            ContextMenu_Model.FinalizeMenuBuild();
            ContextMenu_Animation.FinalizeMenuBuild();
            ContextMenu_TrashFolder.FinalizeMenuBuild();
            ContextMenu_TrashContents.FinalizeMenuBuild();
            ContextMenu_Clothing.FinalizeMenuBuild();
            ContextMenu_Landmark.FinalizeMenuBuild();
            ContextMenu_Text.FinalizeMenuBuild();
            ContextMenu_Material.FinalizeMenuBuild();

            // The bar repeats the multi-select delete and transfer actions so they can be used on
            // the current selection without opening a menu.
            GUI_ButtonBarImage buttonBar = new GUI_ButtonBarImage(0, 5, 5);
            Controls_AddChild(buttonBar);
            buttonBar.AddButton(
                hoverText: MenuName_SelDelete,
                iconClip: UIGlobals.UITheme.ClipManager.ico_delete,
                buttonEvent: MenuEvent_MoveToTrash);
            buttonBar.AddButton(
                hoverText: MenuName_SelTransfer,
                iconClip: UIGlobals.UITheme.ClipManager.ico_friend,
                buttonEvent: MenuEvent_TransferItems);

            // Each button's hover label is registered with the GUI manager so its hover text can
            // be displayed.
            foreach (var lbl in buttonBar.ButtonLabelLinks.Values)
            {
                Manager.GUI.HoverLabel_Add(lbl);
            }
        }

        #endregion

        #region Tree node functions
        /// <summary>
        /// A refresh only recomputes row heights; it does not add, remove or reformat nodes.
        /// </summary>
        private void Event_RebuildTree(BaseTaskEventArgs e)
        {
            InvTreeView.RebuildItemHeights();
        }

        /// <summary>
        /// PassObject must be an IInventoryEntity; any other object becomes null through the as
        /// cast and the member reads below throw.
        /// </summary>
        private void Event_CreateNode(BaseTaskEventArgs e)
        {
            IInventoryEntity invItem = e.PassObject as IInventoryEntity;
            CreateNode(
                parentID: invItem.ParentFolderID, 
                itemID: invItem.InvID, 
                text: invItem.Name, 
                invType: invItem.InvType, 
                invDate: invItem.Modified, 
                isWorn: invItem.IsWorn);
        }

        /// <summary>
        /// The entity carries its new ParentFolderID; MoveNode finds the node's current parent from
        /// the tree itself.
        /// </summary>
        private void Event_MoveNode(BaseTaskEventArgs e)
        {
            IInventoryEntity invItem = e.PassObject as IInventoryEntity;
            MoveNode(invItem.InvID, invItem.ParentFolderID, invItem.InvType);
        }

        /// <summary>
        /// Unlike the other handlers, this one takes the node id from e.TaskID and quietly does
        /// nothing when no node matches, so a repeated remove for the same id is ignored.
        /// </summary>
        private void Event_RemoveNode(BaseTaskEventArgs e)
        {
            IUIControl treeNode;
            if (InvTreeView.GetNode(e.TaskID, out treeNode))
            {
                treeNode.cParent.Controls_RemoveChild(treeNode);
            }
        }

        /// <summary>
        /// A missing node throws here, whereas a missing node on remove is ignored.
        /// </summary>
        private void Event_RenameNode(BaseTaskEventArgs e)
        {
            IInventoryEntity invItem = e.PassObject as IInventoryEntity;
            if (InvTreeView.GetNode(invItem.InvID, out IUIControl treeNode) == false)
            {
                throw new Exception("Inventory Tree Rename Node Failed!");
            }

            // The worn marker is rebuilt from IsWorn each time, so a renamed worn item "Hat" shows
            // as "Hat (Worn)", and once it is no longer worn it shows as "Hat".
            if (invItem.IsWorn)
            {
                treeNode.cText = invItem.Name + " (Worn)";
            }
            else
            {
                treeNode.cText = invItem.Name;
            }
            // Changing a node's text does not redraw the tree on its own, so the view is flagged
            // here.
            InvTreeView.RedrawNeeded = true;
        }

        /// <summary>
        /// Builds one node under an existing parent; the parent lookup is by Guid anywhere in the
        /// tree, and a missing parent throws instead of creating the child at the root.
        /// </summary>
        private void CreateNode(Guid parentID, Guid itemID, string text, Enum_AssetType invType, uint invDate, bool isWorn)
        {
            if (InvTreeView.GetNode(parentID, out IUIControl parNode))
            {
                // Create the tree view item
                GUI_TreeViewItem treeNode = new GUI_TreeViewItem(InvTreeView, itemID, text);
                if (isWorn)
                {
                    treeNode.cText += " (Worn)";
                }
                // Folders get sort bias 0 and everything else 1, and the modified time is stored
                // for date ordering within the tree.
                treeNode.TreeSortBias = invType == Enum_AssetType.Folder ? 0 : 1;
                treeNode.TreeSortDate = invDate;
                // Only folders can hold children; every other asset type is made a leaf.
                treeNode.IsLeafNode = !(invType == Enum_AssetType.Folder);
                // The node is attached before the trash check so that the upstream search runs
                // against its final place in the tree.
                parNode.Controls_AddChild(treeNode);

                bool inTrash = treeNode.CheckForUpstreamItem(Constants.FolderTrash);
                FormatNode(treeNode, invType, inTrash);
                // Render area and tiles are built only after text, icon and menus are set by
                // FormatNode.
                treeNode.CalculateRenderArea(true);
                treeNode.RenderTiles_Generate();
                return;
            }
            else
            {
                throw new Exception("Failed to add inventory tree node because the parent node was not found!");
            }
        }

        /// <summary>
        /// Called both on create and after every move, so a node's menus and actions follow it into
        /// or out of the trash.
        /// </summary>
        private void FormatNode(GUI_TreeViewItem treeItem, Enum_AssetType InvType, bool isTrashed)
        {
            if (InvType != Enum_AssetType.Folder)
            {
                // Every non-folder node can be dragged and dropped on; folders keep whatever drag
                // type the tree item starts with.
                treeItem.cDragType = Enum_DDType.Both;
                switch (InvType)
                {
                    // Models get no double-click action, only their menu.
                    case Enum_AssetType.Model:
                        treeItem.SetIcon(UIGlobals.UITheme.ClipManager.ico_model);
                        treeItem.ContextMenu = ContextMenu_Model;
                        break;
                    case Enum_AssetType.Texture:
                        treeItem.SetIcon(UIGlobals.UITheme.ClipManager.ico_texture);
                        treeItem.Event_OnDoubleClick = MenuEvent_InventoryPreview;
                        treeItem.ContextMenu = ContextMenu_Texture;
                        break;
                    case Enum_AssetType.Material:
                        treeItem.SetIcon(UIGlobals.UITheme.ClipManager.ico_material);
                        treeItem.Event_OnDoubleClick = MenuEvent_InventoryPreview;
                        treeItem.ContextMenu = ContextMenu_Material;
                        break;
                    // Eye, skin, head, upper and lower clothing all share the clothing menu and
                    // put on or take off the item when double-clicked.
                    case Enum_AssetType.ClothingEye:
                        treeItem.SetIcon(UIGlobals.UITheme.ClipManager.ico_eye);
                        treeItem.Event_OnDoubleClick = MenuEvent_WearInventory;
                        treeItem.ContextMenu = ContextMenu_Clothing;
                        break;
                    case Enum_AssetType.AvatarSkin:
                        treeItem.SetIcon(UIGlobals.UITheme.ClipManager.ico_skin);
                        treeItem.Event_OnDoubleClick = MenuEvent_WearInventory;
                        treeItem.ContextMenu = ContextMenu_Clothing;
                        break;
                    case Enum_AssetType.ClothingHead:
                        treeItem.SetIcon(UIGlobals.UITheme.ClipManager.ico_cloth_head);
                        treeItem.Event_OnDoubleClick = MenuEvent_WearInventory;
                        treeItem.ContextMenu = ContextMenu_Clothing;
                        break;
                    case Enum_AssetType.ClothingUpper:
                        treeItem.SetIcon(UIGlobals.UITheme.ClipManager.ico_cloth_upper);
                        treeItem.Event_OnDoubleClick = MenuEvent_WearInventory;
                        treeItem.ContextMenu = ContextMenu_Clothing;
                        break;
                    case Enum_AssetType.ClothingLower:
                        treeItem.SetIcon(UIGlobals.UITheme.ClipManager.ico_cloth_lower);
                        treeItem.Event_OnDoubleClick = MenuEvent_WearInventory;
                        treeItem.ContextMenu = ContextMenu_Clothing;
                        break;
                    case Enum_AssetType.Animation:
                        treeItem.SetIcon(UIGlobals.UITheme.ClipManager.ico_animation);
                        treeItem.Event_OnDoubleClick = MenuEvent_InventoryPreview;
                        treeItem.ContextMenu = ContextMenu_Animation;
                        break;
                    case Enum_AssetType.Landmark:
                        treeItem.SetIcon(UIGlobals.UITheme.ClipManager.ico_landmark);
                        treeItem.Event_OnDoubleClick = MenuEvent_InventoryPreview;
                        treeItem.ContextMenu = ContextMenu_Landmark;
                        break;
                    case Enum_AssetType.Text:
                        treeItem.SetIcon(UIGlobals.UITheme.ClipManager.ico_text);
                        treeItem.Event_OnDoubleClick = MenuEvent_InventoryPreview;
                        treeItem.ContextMenu = ContextMenu_Text;
                        break;
                    // Sound items get only an icon, with no single-item menu or double-click
                    // action; unknown types fall to the debug icon.
                    case Enum_AssetType.Sound:
                        treeItem.SetIcon(UIGlobals.UITheme.ClipManager.ico_audio);
                        break;
                    default:
                        treeItem.SetIcon(UIGlobals.UITheme.ClipManager.ico_debug);
                        break;
                }
                // The trash menus override the type menu chosen above; double-click actions stay,
                // but the preview and wear handlers do nothing for nodes under the trash.
                if (isTrashed)
                {
                    treeItem.ContextMenu = ContextMenu_TrashContents;
                    treeItem.ContextMenuMulti = ContextMenu_TrashContents;
                }
                else
                {
                    treeItem.ContextMenuMulti = ContextMenu_MultiSelect;
                }
            }
            else
            {
                treeItem.SetIcon(UIGlobals.UITheme.ClipManager.ico_folder_open, UIGlobals.UITheme.ClipManager.ico_folder_close);
                // Only nested folders get folder or trash menus; top-level folders other than the
                // trash folder keep no menu from this method.
                if (treeItem.cParent is GUI_TreeViewItem)
                {
                    if (isTrashed)
                    {
                        treeItem.ContextMenu = ContextMenu_TrashContents;
                        treeItem.ContextMenuMulti = ContextMenu_TrashContents;
                    }
                    else
                    {
                        treeItem.ContextMenu = ContextMenu_Folder;
                        treeItem.ContextMenuMulti = ContextMenu_MultiSelect;
                    }
                }
                else if (treeItem.GetItemRef == Constants.FolderTrash)
                {
                    treeItem.ContextMenu = ContextMenu_TrashFolder;
                    treeItem.ContextMenuMulti = null;
                }
            }
        }

        /// <summary>
        /// Both lookups happen before anything is detached, so a failed lookup throws and leaves
        /// the tree unchanged.
        /// </summary>
        private void MoveNode(Guid itemID, Guid newParent, Enum_AssetType invType)
        {
            if (InvTreeView.GetNode(itemID, out IUIControl itemNode) == false)
            {
                throw new Exception("Inventory Tree Move Node Failed 1");
            }
            IUIControl curParent = itemNode.cParent;

            if (InvTreeView.GetNode(newParent, out IUIControl parNode) == false)
            {
                throw new Exception("Inventory Tree Move Node Failed 3");
            }

            // Detaching from the old parent before attaching to the new one keeps the node under a
            // single parent.
            curParent.Controls_RemoveChild(itemNode);
            parNode.Controls_AddChild(itemNode);
            GUI_TreeViewItem invNode = itemNode as GUI_TreeViewItem;
            // The trash check is repeated after the move because a move into or out of the trash
            // changes which menus FormatNode assigns.
            bool inTrash = invNode.CheckForUpstreamItem(Constants.FolderTrash);
            FormatNode(invNode, invType, inTrash);
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// Hiding rather than disposing keeps the single instance and its built tree ready for the
        /// next time it is shown.
        /// </summary>
        public override void Window_CloseRequest(IUIControl source)
        {
            cVisible = false;
            return;
        }

        /// <summary>
        /// The node text is set from the manager's rename event afterwards, which also restores a "
        /// (Worn)" suffix.
        /// </summary>
        private void Event_TreeItemRenamed(Guid nodeID, string newText)
        {
            Manager.Inventory.RenameInventory(nodeID, newText);
        }

        /// <summary>
        /// Drops that come from another window are ignored, so only drags between nodes of this
        /// tree move inventory.
        /// </summary>
        public override void DragDrop_DropAction(IUIControl source, IUIControl target)
        {
            if (source.cParentWindow != target.cParentWindow)
            {
                return;
            }

            // Every selected node is moved, not just the dragged one; for example selecting A, B
            // and C and dropping on B sends A and C to B, and B itself is skipped.
            if (source is GUI_TreeViewItem sourceItem && target is GUI_TreeViewItem targetItem)
            {
                List<Guid> itemMove = new List<Guid>();
                foreach (var sel in InvTreeView.SelectedItems)
                {
                    if (sel.GetItemRef != targetItem.GetItemRef)
                    {
                        itemMove.Add(sel.GetItemRef);
                    }
                }
                // No request is sent when nothing is left to move, such as dropping a single
                // selected node onto itself.
                if (itemMove.Count > 0)
                {
                    Manager.Inventory.MoveInventory(targetItem.GetItemRef, itemMove.ToArray());
                }
            }
        }
        #endregion

        #region Menu methods
        /// <summary>
        /// The source is taken to be the node the menu was opened on; its item is looked up again
        /// so the text reflects the current worn state.
        /// </summary>
        private void MenuOpening_Clothing(IUIControl source)
        {
            GUI_TreeViewItem invNode = source as GUI_TreeViewItem;
            InventoryItem item = Manager.Inventory.GetInventoryEntity<InventoryItem>(invNode.GetItemRef);
            if (item != null)
            {
                // Items under the trash keep the entry visible but disabled.
                mnuCloth_Wear.cEnabled = !invNode.CheckForUpstreamItem(Constants.FolderTrash);
                mnuCloth_Wear.cText = item.IsWorn ? "Remove Item" : "Wear Item";
            }
            else
            {
                // When the lookup returns null, the entry is disabled and relabelled so a stale
                // node cannot trigger a wear action.
                mnuCloth_Wear.cEnabled = false;
                mnuCloth_Wear.cText = "Item Not Found";
            }
        }

        /// <summary>
        /// Already-trashed nodes in the selection are left out, and if every selected node is in
        /// the trash no request is sent.
        /// </summary>
        private void MenuEvent_MoveToTrash(IUIControl source)
        {
            List<Guid> items = new List<Guid>();
            foreach (var item in InvTreeView.SelectedItems)
            {
                if (item.CheckForUpstreamItem(Constants.FolderTrash) == false)
                {
                    items.Add(item.GetItemRef);
                }
            }
            if (items.Count > 0)
            {
                Manager.Inventory.MoveToTrash(items.ToArray());
            }
            return;
        }

        /// <summary>
        /// The same trash filter applies as for delete, so trashed items can never be offered for
        /// transfer; Guid.Empty is passed as the first argument.
        /// </summary>
        private void MenuEvent_TransferItems(IUIControl source)
        {
            List<Guid> items = new List<Guid>();
            foreach (var item in InvTreeView.SelectedItems)
            {
                if (item.CheckForUpstreamItem(Constants.FolderTrash) == false)
                {
                    items.Add(item.GetItemRef);
                }
            }
            if (items.Count > 0)
            {
                Manager.Inventory.OpenTransferWindow(Guid.Empty, items.ToArray());
            }
            return;
        }

        /// <summary>
        /// Acts on the node passed as source, not on the selection, and serves both the preview
        /// menu entries and double-clicks.
        /// </summary>
        private void MenuEvent_InventoryPreview(IUIControl source)
        {
            GUI_TreeViewItem treeItem = source as GUI_TreeViewItem;
            if (treeItem.CheckForUpstreamItem(Constants.FolderTrash) == false)
            {
                Manager.Inventory.Item_Preview(treeItem.GetItemRef);
            }
            return;
        }

        /// <summary>
        /// Does nothing when the item cannot be found or lies under the trash; otherwise the avatar
        /// manager is handed the item itself, not its Guid.
        /// </summary>
        private void MenuEvent_WearInventory(IUIControl source)
        {
            GUI_TreeViewItem invNode = source as GUI_TreeViewItem;
            InventoryItem item = Manager.Inventory.GetInventoryEntity<InventoryItem>(invNode.GetItemRef);
            if (item != null)
            {
                if (invNode.CheckForUpstreamItem(Constants.FolderTrash) == false)
                {
                    Manager.Avatar.Wearable_ActivateFromInventory(item);
                }
            }
            return;
        }

        /// <summary>
        /// Starts an in-place edit in the tree; the typed text reaches the manager through
        /// Event_TreeItemRenamed.
        /// </summary>
        private void MenuEvent_Rename(IUIControl source)
        {
            InvTreeView.StartEdit();
        }

        /// <summary>
        /// Nothing is deleted here; the clear runs only from the message-box callback after Yes.
        /// </summary>
        private void MenuEvent_ClearAllTrash(IUIControl source)
        {
            Form_MessageBox msg = new Form_MessageBox(
                    strTitle: "Clear Trash",
                    strText: "Are you sure you want to permanently delete all items from your trash folder?",
                    enButtons: Enum_MsgBoxButtons.YesNo,
                    CallBack: MsgBox_ClearAllTrash);
            msg.Show();
        }

        /// <summary>
        /// Any answer other than Yes, including No, leaves the trash untouched.
        /// </summary>
        private void MsgBox_ClearAllTrash(MessageBoxArgs e)
        {
            if (e.MessageBoxResult == Enum_MsgBoxResult.Yes)
            {
                Manager.Inventory.ClearTrashFolder();
            }
            return;
        }

        /// <summary>
        /// As with clearing, the restore runs only from the callback after the user confirms.
        /// </summary>
        private void MenuEvent_RestoreAllTrash(IUIControl source)
        {
            Form_MessageBox msg = new Form_MessageBox(
                    strTitle: "Restore All Trash",
                    strText: "Are you sure you want to restore all items in your trash folder?",
                    enButtons: Enum_MsgBoxButtons.YesNo,
                    CallBack: MsgBox_RestoreAllTrash);
            msg.Show();
        }

        private void MsgBox_RestoreAllTrash(MessageBoxArgs e)
        {
            if (e.MessageBoxResult == Enum_MsgBoxResult.Yes)
            {
                Manager.Inventory.RestoreAllTrash();
            }
            return;
        }

        /// <summary>
        /// The filter here is the reverse of delete and transfer: only selected nodes under the
        /// trash are gathered.
        /// </summary>
        private void MenuEvent_RestoreSelected(IUIControl source)
        {
            List<Guid> items = new List<Guid>();
            foreach (var item in InvTreeView.SelectedItems)
            {
                if (item.CheckForUpstreamItem(Constants.FolderTrash) == true)
                {
                    items.Add(item.GetItemRef);
                }
            }
            if (items.Count > 0)
            {
                // Restored items all go to the Misc folder rather than back to where they came
                // from, and the pop-up note tells the user so.
                Manager.Inventory.MoveInventory(Constants.FolderMisc, items.ToArray());
                Manager.GUI.PopNotes.Create("Restored inventory will be moved to the Misc Folder");
            }
        }
        #endregion
    }
}
