/*
 * Shows a resizable picker window that lists inventory folders and only those items whose type
 * matches the mode, texture or material, and previews the picked asset's texture. The constructor
 * builds the tree recursively from the root, then subscribes to inventory create, remove, move,
 * rename and refresh events so the tree follows later changes. Window_CloseRequest removes those
 * subscriptions. Clicking a leaf disables the window and requests its asset; a material load
 * chains to the material's texture, and the texture load sets the preview backdrop, flags a redraw
 * and re-enables the window. Callers read SelectedInventory and DefaultSelected once the window
 * has closed.
 */
using Galaxy.Common.Assets;
using Galaxy.Common.Utils;
using Galaxy.Viewer.Building;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.GUI.Controls;
using Galaxy.Viewer.Mesh;
using Galaxy.Viewer.Scene;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;


namespace Galaxy.Viewer.Inventory
{

    internal class Form_PickerTexMat : UIWindow
    {
        /// <summary>
        /// Used as the window's cName.
        /// </summary>
        internal static string form_name = "PickMat";
        private const int preview_width = 200;
        private const int preview_height = 200;
        private GUI_TreeView InvTreeView;
        private GUI_Button Button_Default;
        private RenderPreview ModelRenderPreview;
        /// <summary>
        /// Set whenever the preview backdrop changes; DrawRenderTargets clears it and draws the
        /// preview once, so the preview render target is only redrawn after a change.
        /// </summary>
        private bool RedrawNeeded;
        internal AssetEditRef MatEditRef;
        /// <summary>
        /// Inventory item ID of the chosen leaf, or Guid.Empty when nothing valid is chosen or
        /// Cancel was pressed.
        /// </summary>
        internal Guid SelectedInventory;
        private readonly bool TextureMode;
        /// <summary>
        /// The only non-folder type that CreateNode admits into the tree: Texture in texture mode,
        /// Material otherwise.
        /// </summary>
        private readonly Enum_AssetType TargetAssetType;

        private Guid defaultID;


        internal Guid DefaultAssetRef
        {
            get { return defaultID; }
            // The Default button is shown only for a non-empty ID. The setter touches
            // Button_Default, so the constructor writes defaultID directly, before Create_Controls
            // has built the button.
            set
            {
                defaultID = value;
                Button_Default.cVisible = defaultID != Guid.Empty;
            }
        }
        /// <summary>
        /// True after the Default button is pressed; cleared when a leaf is clicked or Cancel is
        /// pressed.
        /// </summary>
        internal bool DefaultSelected;
        private Asset_Material MaterialSelected;
        private Asset_Texture TextureSelected;
        internal string TagString;
        internal Form_PickerTexMat(bool textureMode) : this(null, textureMode)
        {
        }
        internal Form_PickerTexMat(AssetEditRef matEditRef, bool textureMode) : base(true)
        {
            TextureMode = textureMode;
            TargetAssetType = TextureMode ? Enum_AssetType.Texture : Enum_AssetType.Material;
            cName = form_name;
            cText = TextureMode ? "Select Texture" : "Select Material";
            MatEditRef = matEditRef;

            // These fields are reset here and not through DefaultAssetRef, because Button_Default
            // does not exist yet.
            SelectedInventory = Guid.Empty;
            defaultID = Guid.Empty;
            DefaultSelected = false;

            cWidth = 500;
            cHeight = 350;
            cMinWidth = cWidth - 100;
            cMinHeight = cHeight - 50;
            cTop = UIGlobals.ScreenHalfHeight - (cHeight / 2);
            cLeft = UIGlobals.ScreenHalfWidth - (cWidth / 2);
            WinCanResize = true;
            WinShowTitleBar = true;
            WinZType = GUI_WinZType.win_pop_note;

            // Controls must exist before layout and tree building. BuildExistingInventory starts
            // at Guid.Empty, so CreateNode throws unless InvTreeView already holds a node for that
            // ID.
            Create_Controls();
            CalculateRenderArea(true);
            RenderTiles_Generate();
            BuildExistingInventory(Guid.Empty);

            // Item heights are rebuilt once, after the whole tree has been added, and not once per
            // node.
            InvTreeView.RebuildItemHeights();

            // These handlers keep the tree in step with inventory changes; Window_CloseRequest
            // must remove every one of them.
            Manager.Inventory.Event_InvNode_Create += Event_CreateNode;
            Manager.Inventory.Event_InvNode_Remove += Event_RemoveNode;
            Manager.Inventory.Event_InvNode_Move += Event_MoveNode;
            Manager.Inventory.Event_InvNode_Rename += Event_RenameNode;
            Manager.Inventory.Event_InvRefresh += Event_RebuildTree;
            RedrawNeeded = true;

        }

        private void Create_Controls()
        {
            // The button in Button_Ok is labelled Cancel and calls Event_ButtonCancel; the one in
            // Button_Cancel is labelled Select and calls Event_ButtonSelect.
            GUI_Button Button_Ok = new GUI_Button("Cancel", ButtonType.standard, Event_ButtonCancel);

            GUI_Button Button_Cancel = new GUI_Button("Select", ButtonType.standard, Event_ButtonSelect);

            Button_Default = new GUI_Button("Default", ButtonType.standard, Event_ButtonDefault)
            {
                cVisible = false
            };

            // Both buttons are 100 wide. One sits 120 from the right edge and the other 10 from
            // it, so the Cancel-labelled button ends up left of the Select-labelled one; Default
            // sits on the left edge.
            Button_Ok.SetAnchorRight(120, 100);
            Button_Cancel.SetAnchorRight(10, 100);
            Button_Default.SetAnchorLeft(10, 100);

            Button_Ok.SetAnchorBottom(10, 32);
            Button_Cancel.SetAnchorBottom(10, 32);
            Button_Default.SetAnchorBottom(10, 32);

            // The 200×200 preview sits at (20,20). The tree is anchored 220 from the left so that
            // it starts where the preview ends (20 + 200).
            ModelRenderPreview = new RenderPreview(preview_width, preview_height, 20, 20);
            InvTreeView = new GUI_TreeView(false);
            InvTreeView.SetAnchorLeftRight(220, 5);
            InvTreeView.SetAnchorTopBottom(5, 50);
            Controls_AddChild(InvTreeView);
            Controls_AddChild(ModelRenderPreview.ImageBox);
            Controls_AddChild(Button_Ok);
            Controls_AddChild(Button_Cancel);
            Controls_AddChild(Button_Default);
        }

        /// <summary>
        /// Adds all folders and matching items of one parent before recursing into each folder, so
        /// a child's parent node always exists when CreateNode looks it up.
        /// </summary>
        private void BuildExistingInventory(Guid ParentID)
        {
            List<InventoryFolder> fList = Manager.Inventory.RequestFolderList(ParentID);
            List<InventoryItem> iList = Manager.Inventory.RequestItemList(ParentID);

            foreach (var folder in fList)
            {
                CreateNode(ParentID, folder.FolderID, folder.Name, Enum_AssetType.Folder);
            }
            foreach (var item in iList)
            {
                CreateNode(ParentID, item.ItemID, item.Name, item.InvType);
            }

            foreach (var folder in fList)
            {
                BuildExistingInventory(folder.FolderID);
            }
        }

        public override void Update(GameTime gTime)
        {
            ModelRenderPreview.Update(gTime);
            base.Update(gTime);
        }
        public override void DrawRenderTargets()
        {
            if (RedrawNeeded)
            {
                RedrawNeeded = false;
                ModelRenderPreview.Draw();
            }
            base.DrawRenderTargets();
        }

        private void Event_RebuildTree(BaseTaskEventArgs e)
        {
            InvTreeView.RebuildItemHeights();
        }
        private void Event_MoveNode(BaseTaskEventArgs e)
        {
            IInventoryEntity ie = e.PassObject as IInventoryEntity;
            MoveNode(ie.InvID, ie.ParentFolderID, ie.InvType);


        }
        private void Event_RemoveNode(BaseTaskEventArgs e)
        {
            // The node is looked up by e.TaskID; IDs with no node, such as filtered-out item
            // types, are ignored.
            if (InvTreeView.GetNode(e.TaskID, out IUIControl nodeItem))
                nodeItem.cParent.Controls_RemoveChild(nodeItem);
        }

        private void Event_CreateNode(BaseTaskEventArgs e)
        {
            IInventoryEntity ie = e.PassObject as IInventoryEntity;
            CreateNode(ie.ParentFolderID, ie.InvID, ie.Name, ie.InvType);
        }

        private void Event_RenameNode(BaseTaskEventArgs e)
        {
            IInventoryEntity ie = e.PassObject as IInventoryEntity;
            // Items not in the tree, such as other asset types, are skipped.
            if (!InvTreeView.GetNode(ie.InvID, out IUIControl nodeItem))
                return;
            nodeItem.cText = ie.Name;
            InvTreeView.RedrawNeeded = true;

        }

        private void CreateNode(Guid ParentID, Guid ItemID, string strText, Enum_AssetType InvType)
        {
            // Items of other types are dropped while every folder is kept, so folders holding no
            // matching items still appear.
            if (InvType != Enum_AssetType.Folder && InvType != TargetAssetType)
                return;

            if (InvTreeView.GetNode(ParentID, out IUIControl pNode))
            {
                GUI_TreeViewItem treeItem = new GUI_TreeViewItem(InvTreeView, ItemID, strText);
                treeItem.IsLeafNode = InvType != Enum_AssetType.Folder;
                pNode.Controls_AddChild(treeItem);

                // The trash check runs after the node is attached, because it walks up through the
                // node's ancestors.
                bool isTrashed = treeItem.CheckForUpstreamItem(Constants.FolderTrash);
                FormatNode(treeItem, InvType, isTrashed);

                treeItem.CalculateRenderArea(true);
                treeItem.RenderTiles_Generate();
            }
            else
                throw new Exception("Failed to add inventory tree node (Material Picker) because the parent node was not found!");
        }

        /// <summary>
        /// An item missing from the tree (for example a filtered type) is ignored, but a missing
        /// destination folder throws. The node is re-formatted after the move because its trash
        /// status may have changed.
        /// </summary>
        private void MoveNode(Guid itemID, Guid newParent, Enum_AssetType invType)
        {
            if (!InvTreeView.GetNode(itemID, out IUIControl nodeItem))
                return;

            IUIControl oldP = nodeItem.cParent;
            if (!InvTreeView.GetNode(newParent, out IUIControl newP))
                throw new Exception("Inventory Tree Move Node Failed 3");

            oldP.Controls_RemoveChild(nodeItem);
            newP.Controls_AddChild(nodeItem);

            GUI_TreeViewItem treeItem = nodeItem as GUI_TreeViewItem;
            bool isTrashed = treeItem.CheckForUpstreamItem(Constants.FolderTrash);

            FormatNode(treeItem, invType, isTrashed);
        }

        /// <summary>
        /// Texture and material leaves get their icon and the click handler; any other leaf type
        /// gets the debug icon and the handler removed. Trashed leaves lose the handler, so they
        /// cannot be previewed. Folders get open and closed icons.
        /// </summary>
        private void FormatNode(GUI_TreeViewItem treeItem, Enum_AssetType InvType, bool isTrashed)
        {
            if (InvType != Enum_AssetType.Folder)
            {
                treeItem.cDragType = Enum_DDType.Source;
                switch (InvType)
                {
                    case (Enum_AssetType.Texture):
                        treeItem.SetIcon(UIGlobals.UITheme.ClipManager.ico_texture);
                        treeItem.Event_OnClick += TreeEvent_ItemSelected;
                        break;
                    case (Enum_AssetType.Material):
                        treeItem.SetIcon(UIGlobals.UITheme.ClipManager.ico_material);
                        treeItem.Event_OnClick += TreeEvent_ItemSelected;
                        break;
                    default:
                        treeItem.SetIcon(UIGlobals.UITheme.ClipManager.ico_debug);
                        treeItem.Event_OnClick -= TreeEvent_ItemSelected;
                        break;
                }

                if (isTrashed)
                    treeItem.Event_OnClick -= TreeEvent_ItemSelected;
            }
            else
                treeItem.SetIcon(UIGlobals.UITheme.ClipManager.ico_folder_open, UIGlobals.UITheme.ClipManager.ico_folder_close);
        }

        /// <summary>
        /// The window stays disabled until the texture load callback re-enables it. A material goes
        /// through Event_SelectedMaterialLoaded first, which then requests the material's texture.
        /// </summary>
        private void TreeEvent_ItemSelected(IUIControl source)
        {
            SelectedInventory = GetSelectedItem();
            if (SelectedInventory != Guid.Empty)
            {
                cEnabled = false;
                InventoryItem item = Manager.Inventory.GetInventoryEntity<InventoryItem>(SelectedInventory);
                if (item.InvType == Enum_AssetType.Material)
                {
                    DefaultSelected = false;
                    MaterialSelected = Manager.Assets.GetAsset<Asset_Material>(item.AssetID, Event_SelectedMaterialLoaded);
                }
                else if (item.InvType == Enum_AssetType.Texture)
                {
                    DefaultSelected = false;
                    TextureSelected = Manager.Assets.GetAsset<Asset_Texture>(item.AssetID, Event_SelectedTextureLoaded);
                }
            }
        }

        private void Event_SelectedMaterialLoaded(BaseTaskEventArgs e)
        {
            // Acts only when the loaded ID matches the latest requested material, so callbacks
            // from earlier clicks are ignored.
            if (MaterialSelected.GetAssetID == e.TaskID)
            {
                TextureSelected = Manager.Assets.GetAsset<Asset_Texture>(MaterialSelected.TextureRef, Event_SelectedTextureLoaded);
            }
        }

        private void Event_SelectedTextureLoaded(BaseTaskEventArgs e)
        {
            // The same ID match ensures only the most recently requested texture becomes the
            // backdrop.
            if (TextureSelected.GetAssetID == e.TaskID)
            {
                ModelRenderPreview.SetBackdrop(TextureSelected);
                RedrawNeeded = true;
                cEnabled = true;
            }
        }

        /// <summary>
        /// Uses the first selected item only if it is a leaf, so selecting a folder yields
        /// Guid.Empty.
        /// </summary>
        private Guid GetSelectedItem()
        {
            if (InvTreeView.SelectedItems.Count > 0 && InvTreeView.SelectedItems[0].IsLeafNode)
                return InvTreeView.SelectedItems[0].GetItemRef;
            return Guid.Empty;
        }

        private void Event_ButtonSelect(IUIControl source)
        {
            // Reads the current tree selection, not the previewed asset; if a folder is selected
            // when Select is pressed, SelectedInventory becomes Guid.Empty.
            SelectedInventory = GetSelectedItem();
            Window_CloseRequest(source);
        }

        private void Event_ButtonCancel(IUIControl source)
        {
            SelectedInventory = Guid.Empty;
            DefaultSelected = false;
            Window_CloseRequest(source);
        }

        /// <summary>
        /// Loads DefaultAssetRef as the type the mode requires. A material default then goes
        /// through Event_SelectedDefaultLoaded twice: once for the material and once for its
        /// texture.
        /// </summary>
        private void Event_ButtonDefault(IUIControl source)
        {
            cEnabled = false;
            DefaultSelected = true;
            if (TextureMode)
                TextureSelected = Manager.Assets.GetAsset<Asset_Texture>(DefaultAssetRef, Event_SelectedDefaultLoaded);
            else
                MaterialSelected = Manager.Assets.GetAsset<Asset_Material>(DefaultAssetRef, Event_SelectedDefaultLoaded);
        }

        private void Event_SelectedDefaultLoaded(BaseTaskEventArgs e)
        {
            // Branches on the loaded asset's type, taken from RequestObject, with no ID check.
            IAssetBase asset = e.RequestObject as IAssetBase;
            if (asset.GetAssetType == Enum_AssetType.Material)
            {
                TextureSelected = Manager.Assets.GetAsset<Asset_Texture>(MaterialSelected.TextureRef, Event_SelectedDefaultLoaded);
            }
            else if (asset.GetAssetType == Enum_AssetType.Texture)
            {
                ModelRenderPreview.SetBackdrop(TextureSelected);
                RedrawNeeded = true;
                cEnabled = true;
            }
        }
        public override void Window_CloseRequest(IUIControl source)
        {
            // Unsubscribing first stops the inventory manager from updating a closed picker's
            // tree.
            Manager.Inventory.Event_InvNode_Create -= Event_CreateNode;
            Manager.Inventory.Event_InvNode_Remove -= Event_RemoveNode;
            Manager.Inventory.Event_InvNode_Move -= Event_MoveNode;
            Manager.Inventory.Event_InvNode_Rename -= Event_RenameNode;
            Manager.Inventory.Event_InvRefresh -= Event_RebuildTree;
            Manager.GUI.Form_Close(this);
            base.Window_CloseRequest(this);
        }
    }
}
