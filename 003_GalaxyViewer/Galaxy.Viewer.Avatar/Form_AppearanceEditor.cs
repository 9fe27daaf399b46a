using System;
using System.Collections.Generic;
using System.Linq;
using Galaxy.Common.Network.Packets;
using Galaxy.Common.Utils;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.GUI.Controls;
using Galaxy.Viewer.Inventory;

namespace Galaxy.Viewer.Avatar
{
    /// <summary>
    /// Lists what the avatar wears; inventory items worn while it is open (or dropped on it) and removals are
    /// collected here and sent together as one appearance update on Save
    /// </summary>
    internal class Form_AppearanceEditor : UIWindow
    {
        internal static string form_name = "AppearEdit";

        private GUI_ListView WearableListView;

        /// <summary>
        /// These are filled with copies from Manager_Avatar.GetClothingData. Edits made here stay
        /// local until Save sends them, and Close simply drops them.
        /// </summary>
        private readonly Dictionary<Guid, Net_ClothingLayer> Clothing;
        private readonly Dictionary<Guid, Net_AttachmentData> Attachments;
        private Guid SkinID, EyeID;

        internal Form_AppearanceEditor() : base(true)
        {
            cWidth = 400;
            cHeight = 600;
            cTop = 100;
            cLeft = 100;
            cName = form_name;
            cText = "Edit Appearance";
            WinShowTitleBar = true;
            WinSingleInstance = true;

            Manager.Avatar.GetClothingData(out Clothing, out Attachments, out SkinID, out EyeID);

            Create_Controls();
            CalculateRenderArea(true);
            RenderTiles_Generate();
            Populate_WearableList();
        }

        private void Create_Controls()
        {
            GUI_Button button_Save = new GUI_Button("Save", ButtonType.standard, ButtonEvent_Save);
            button_Save.SetAnchorRight(130, 100);
            button_Save.SetAnchorBottom(10, 32);
            Controls_AddChild(button_Save);

            GUI_Button button_Close = new GUI_Button("Close", ButtonType.standard, ButtonEvent_Close);
            button_Close.SetAnchorRight(20, 100);
            button_Close.SetAnchorBottom(10, 32);
            Controls_AddChild(button_Close);

            WearableListView = new GUI_ListView(false);
            WearableListView.SetAnchorLeftRight(1, 1);
            WearableListView.SetAnchorTopBottom(1, 55);
            WearableListView.cDragType = Enum_DDType.Target;
            Controls_AddChild(WearableListView);
        }

        private void Populate_WearableList()
        {
            WearableListView.List_Clear();

            // Sort bias groups the rows: skin 0, eyes 1, clothing 2, attachments 3. Skin and eyes
            // get no Remove button because they can only be replaced.
            AddWearable(SkinID, Enum_AssetType.AvatarSkin, 0, null);
            AddWearable(EyeID, Enum_AssetType.ClothingEye, 1, null);

            foreach (Net_ClothingLayer cloth in Clothing.Values.OrderBy(c => c.ClothType).ThenBy(c => c.LayerSort))
                AddWearable(cloth.InventoryID, cloth.ClothType, 2, ButtonEvent_RemoveClothing);

            foreach (Net_AttachmentData attach in Attachments.Values)
            {
                // Attachments marked for removal stay in the dictionary so Save still sends them.
                // They are only hidden from the list.
                if (attach.WearState != Enum_WearState.RequestRemove)
                    AddWearable(attach.AttachmentID, Enum_AssetType.Model, 3, ButtonEvent_RemoveAttachment);
            }

            WearableListView.List_Update();
        }

        private void AddWearable(Guid invID, Enum_AssetType type, int sortBias, Delegate_ControlEvent removeEvent)
        {
            InventoryItem invItem = Manager.Inventory.GetInventoryEntity<InventoryItem>(invID);
            // An item missing from inventory is listed under its asset type name.
            string name = (invItem != null) ? invItem.Name : type.ToString();

            GUI_ListItemWearable item = new GUI_ListItemWearable(invID, name) { IcoClip = Manager.Avatar.GetLargeIconClip(type) };
            item.ListSortBias = sortBias;
            WearableListView.List_AddItem(item, false);
            if (removeEvent != null) item.AddButton("Remove", 60, removeEvent);
            item.CalculateRenderArea(true);
        }

        /// <summary>
        /// Wearing an inventory item while the editor is open changes the edited appearance instead of the avatar
        /// </summary>
        internal void InterceptFromInventory(InventoryItem invItem)
        {
            // Skin, eyes and clothing are staged here for Save. A model is not added to
            // Attachments; Manager_Avatar requests it on its own once the model asset loads.
            if (invItem.InvType == Enum_AssetType.AvatarSkin)
                SkinID = invItem.ItemID;
            else if (invItem.InvType == Enum_AssetType.ClothingEye)
                EyeID = invItem.ItemID;
            else if (invItem.InvType == Enum_AssetType.Model)
                Manager.Avatar.Attachment_RequestAdd(invItem.ItemID); // the attach point comes with the model asset
            else if (InventoryItem.IsClothing(invItem.InvType))
            {
                // Wearing clothing that is already staged takes it off, so the same inventory
                // action toggles the item.
                if (Clothing.ContainsKey(invItem.ItemID))
                    RemoveClothing(invItem.ItemID);
                else
                {
                    Net_ClothingLayer cloth = new Net_ClothingLayer()
                    {
                        InventoryID = invItem.ItemID,
                        ClothType = invItem.InvType,
                        LayerSort = Manager.Avatar.GetNextLayerSort(Clothing, invItem.InvType)
                    };
                    Clothing.Add(cloth.InventoryID, cloth);
                }
            }

            Populate_WearableList();
        }

        private void RemoveClothing(Guid invID)
        {
            // The indexer throws if the ID is absent. Callers only pass IDs taken from Clothing or
            // from its list rows.
            Net_ClothingLayer removed = Clothing[invID];
            Clothing.Remove(invID);

            // Close the gap in the layers of that clothing type
            foreach (Net_ClothingLayer cloth in Clothing.Values)
            {
                // Layers stay numbered 1..n per type. With upper layers 1, 2 and 3, removing 2
                // leaves the old 3 as the new 2.
                if (cloth.ClothType == removed.ClothType && cloth.LayerSort > removed.LayerSort)
                    cloth.LayerSort = Convert.ToByte(cloth.LayerSort - 1);
            }
        }

        public override void DragDrop_DropAction(IUIControl source, IUIControl target)
        {
            if (source is GUI_TreeViewItem treeItem)
            {
                InventoryItem invItem = Manager.Inventory.GetInventoryEntity<InventoryItem>(treeItem.GetItemRef);
                if (invItem != null) InterceptFromInventory(invItem);
            }
        }

        private void ButtonEvent_RemoveClothing(IUIControl source)
        {
            // The button's parent is the list row, and its ListItemRef is the inventory ID given
            // to GUI_ListItemWearable.
            RemoveClothing(((IUIListViewItem)source.cParent).ListItemRef);
            Populate_WearableList();
        }

        private void ButtonEvent_RemoveAttachment(IUIControl source)
        {
            // Attach point 0 tells the universe to detach, as Manager_Avatar.Attachment_RequestRemove sends it
            Net_AttachmentData attach = Attachments[((IUIListViewItem)source.cParent).ListItemRef];
            // The entry stays in Attachments with RequestRemove, which is the state
            // RequestFullAppearanceUpdate forwards for known attachments.
            attach.AttachPoint = (byte)Enum_AttachPoint.Detach;
            attach.WearState = Enum_WearState.RequestRemove;
            Populate_WearableList();
        }

        private void ButtonEvent_Save(IUIControl source)
        {
            // The model is passed through unchanged; only skin, eyes, clothing and attachments are
            // edited here.
            Manager.Avatar.RequestFullAppearanceUpdate(Manager.Avatar.SceneAppearance.Model, SkinID, EyeID, Clothing, Attachments);
            Window_CloseRequest(source);
        }

        private void ButtonEvent_Close(IUIControl source)
        {
            Window_CloseRequest(source);
        }

        public override void Window_CloseRequest(IUIControl source)
        {
            Manager.GUI.Form_Close(this);
        }
    }
}
