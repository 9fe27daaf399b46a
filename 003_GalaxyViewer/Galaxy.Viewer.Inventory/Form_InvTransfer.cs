/*
 * A pop-up window that lists a set of inventory entities as a folder tree and lets the user either
 * send them to another user or accept or decline ones sent to them. Each constructor fixes the
 * direction and the data source, then shared setup centres the window and builds its controls. On
 * opening, the tree is filled from the relevant list and the other user's details are requested;
 * the action button is enabled once those details arrive or a recipient is picked. Accepting and
 * sending both end in the same close path, which for inbound transfers reports the stored
 * authorisation result.
 */
namespace Galaxy.Viewer.Inventory
{
    using System;
    using System.Collections.Generic;

    using Microsoft.Xna.Framework;

    using Galaxy.Common.Utils;
    using Galaxy.Common.Network.Packets;
    using Galaxy.Viewer.GUI;
    using Galaxy.Viewer.GUI.Controls;
    using Galaxy.Viewer.User;

    /// <summary>
    /// A centralized pop-up for sending and receiving inventory transfers.
    /// </summary>
    internal class Form_InvTransfer : UIWindow
    {
        /// <summary>
        /// Assigned to cName of every instance; since WinSingleInstance is false, several windows
        /// with this name can be open at once.
        /// </summary>
        internal static string form_name = "InvTrans";

        // Private Variables ------------------------------
        private Guid TransferID;
        /// <summary>
        /// Set once in a constructor; it picks which of TransferInbound or TransferOutbound holds
        /// the data and whether Button_Recipient exists, so every access to those is guarded by it.
        /// </summary>
        private readonly bool IsInbound;

        private Guid OtherUserID;
        private Net_UserData OtherUsersInfo;
        /// <summary>
        /// Starts as NotSet and only becomes Success in StartAction, so closing with Decline
        /// reports NotSet to the inventory manager.
        /// </summary>
        private Enum_NetworkResponse AuthResult;

        /// <summary>
        /// Not readonly because OnWindowOpen passes it by ref to PopulateInventoryTree; it is null
        /// in outbound mode.
        /// </summary>
        private Dictionary<Guid, IInventoryEntity> TransferInbound;
        private readonly InvTransferOutGroup TransferOutbound;

        private GUI_Label Label_UserPlaceHolder;

        /// <summary>
        /// Only created in outbound mode and null otherwise.
        /// </summary>
        private GUI_Button Button_Recipient;
        private GUI_TreeView Tree_InvGroup;
        private GUI_Button Button_Action;
        private GUI_Button Button_Cancel;

        internal Form_InvTransfer(Guid targetUserID, Guid transferID, InvTransferOutGroup groupOut) : base(true)
        {
            TransferOutbound = groupOut;
            IsInbound = false;
            cText = "Send Inventory";
            SharedConstructorTasks(targetUserID, transferID);
        }

        internal Form_InvTransfer(Guid senderID, Guid transferID, Dictionary<Guid, IInventoryEntity> invGrouping) : base(true)
        {
            TransferInbound = invGrouping;
            IsInbound = true;
            cText = "Receive Inventory";
            SharedConstructorTasks(senderID, transferID);
        }

        /// <summary>
        /// Must run after IsInbound is assigned, because Create_Controls reads it to choose button
        /// captions and whether to add the recipient button.
        /// </summary>
        private void SharedConstructorTasks(Guid targetUserID, Guid transferID)
        {
            OtherUserID = targetUserID;
            TransferID = transferID;
            AuthResult = Enum_NetworkResponse.NotSet;

            cName = form_name;
            WinShowTitleBar = true;
            WinSingleInstance = false;

            cWidth = 450;
            cHeight = 500;
            // Centres the 450 by 500 window; with a screen half height of 360, cTop is 360 - 250 =
            // 110.
            cTop = UIGlobals.ScreenHalfHeight - (cHeight / 2);
            cLeft = UIGlobals.ScreenHalfWidth - (cWidth / 2);

            // Controls are added before the render area and tiles are computed so the layout
            // includes them.
            Create_Controls();
            CalculateRenderArea(true);
            RenderTiles_Generate();
        }


        private void Create_Controls()
        {
            string actionText = IsInbound ? "Accept" : "Send";
            string cancelText = IsInbound ? "Decline" : "Close";

            Button_Cancel = new GUI_Button(cancelText, ButtonType.standard, Window_CloseRequest);
            Button_Action = new GUI_Button(actionText, ButtonType.standard, StartAction);
            Button_Cancel.SetAnchorRight(10, 100);
            Button_Cancel.SetAnchorBottom(10, 32);
            Button_Action.SetAnchorRight(110, 100);
            Button_Action.SetAnchorBottom(10, 32);
            // Stays disabled until PopulateUserInfo confirms a counterpart, so StartAction can
            // rely on OtherUsersInfo being set.
            Button_Action.cEnabled = false;

            Label_UserPlaceHolder = new GUI_Label("Resolving...");
            Label_UserPlaceHolder.SetAnchorTop(20, 32);
            Label_UserPlaceHolder.SetAnchorLeftRight(10, 10);
            Label_UserPlaceHolder.cTextHAlign = UICHorizontalAlign.Centre;

            Tree_InvGroup = new GUI_TreeView(true);
            Tree_InvGroup.SetAnchorTopBottom(70, 60);
            Tree_InvGroup.SetAnchorLeftRight(5, 5);

            if (!IsInbound)
            {
                // Hidden at first; OnWindowOpen shows it only when no target user was given.
                Button_Recipient = new GUI_Button("Select Recipient", ButtonType.standard, SelectRecipient) { cVisible = false };
                Button_Recipient.SetAnchorTop(20, 32);
                Button_Recipient.SetAnchorLeftRight(50, 50);
                Controls_AddChild(Button_Recipient);
            }


            Controls_AddChild(Button_Cancel);
            Controls_AddChild(Button_Action);
            Controls_AddChild(Label_UserPlaceHolder);
            Controls_AddChild(Tree_InvGroup);
        }

        /// <summary>
        /// Reached from both the user-info request callback and the user picker; it stores the
        /// user, adds a user item at the top of the window, hides the placeholder and recipient
        /// button, and may enable the action button.
        /// </summary>
        private void PopulateUserInfo(Net_UserData userInfo)
        {
            OtherUsersInfo = userInfo;
            OtherUserID = userInfo.UserID;

            // user info field to the item data
            var node = new GUI_ListItemUser(userInfo.UserID, false);
            node.SetColour(UITileType.Default, UIGlobals.UITheme.ListItemColour_Enabled);
            node.SetColour(UITileType.Hover, UIGlobals.UITheme.ListItemColour_Hover);
            node.SetColour(UITileType.Disabled, UIGlobals.UITheme.ListItemColour_Enabled);
            node.SetColour(UITileType.Selected, UIGlobals.UITheme.ListItemColour_Enabled);

            Controls_AddChild(node);
            node.SetAnchorTop(10, node.cHeight);
            node.SetAnchorLeftRight(30, 30);
            node.SetName(OtherUsersInfo.UserName, true);
            node.SetLabelTextColour(Color.White);
            node.CalculateRenderArea(true);
            node.RenderTiles_Generate();

            // update control visibility
            Label_UserPlaceHolder.cVisible = false;
            if (!IsInbound)
            {
                Button_Recipient.cVisible = false;
            }

            // Inbound transfers are always acceptable; outbound ones need a non-empty list and
            // NoTrans equal to zero.
            if ((IsInbound) || (TransferOutbound.InventoryList.Count > 0 && TransferOutbound.NoTrans == 0))
            {
                Button_Action.cEnabled = true;
            }
        }

        /// <summary>
        /// Works in two passes: the first creates one node per entity so the second can find any
        /// parent regardless of dictionary order. For a folder F and an item A whose ParentFolderID
        /// is F, A becomes F's child and F stops being a leaf; an item whose parent is not in the
        /// set goes to the root.
        /// </summary>
        private void PopulateInventoryTree(ref Dictionary<Guid, IInventoryEntity> sourceList)
        {
            // populate the inventory tree
            Tree_InvGroup.ClearTree();
            var mapAddedItems = new Dictionary<Guid, GUI_TreeViewItem>();

            // create control per item
            foreach (var dataItem in sourceList.Values)
            {
                var node = new GUI_TreeViewItem(Tree_InvGroup, dataItem.InvID, dataItem.Name) { IsLeafNode = true };
                // Dictionary.Add throws if two entries share an InvID.
                mapAddedItems.Add(dataItem.InvID, node);
            }

            // map controls within the tree based on the data item's folder hierachy
            foreach (var dataItem in sourceList.Values)
            {
                if (mapAddedItems.ContainsKey(dataItem.ParentFolderID))
                {
                    // add to hierachy
                    mapAddedItems[dataItem.ParentFolderID].Controls_AddChild(mapAddedItems[dataItem.InvID]);
                    mapAddedItems[dataItem.ParentFolderID].IsLeafNode = false;
                }
                else
                {
                    // add to root
                    Tree_InvGroup.Controls_AddChild(mapAddedItems[dataItem.InvID]);
                }

                FormatNode(mapAddedItems[dataItem.InvID], dataItem.InvType);
                mapAddedItems[dataItem.InvID].CalculateRenderArea(true);
                mapAddedItems[dataItem.InvID].RenderTiles_Generate();
            }

            // Set after all nodes are attached so the tree recomputes item heights once for the
            // finished hierarchy.
            Tree_InvGroup.RedrawNeeded = true;
            Tree_InvGroup.RebuildItemHeights();
        }

        /// <summary>
        /// Folders get separate open and closed icons; any asset type without a case falls back to
        /// the debug icon.
        /// </summary>
        private void FormatNode(GUI_TreeViewItem node, Enum_AssetType invType)
        {
            switch (invType)
            {
                case Enum_AssetType.Model:
                    node.SetIcon(UIGlobals.UITheme.ClipManager.ico_model);
                    break;
                case Enum_AssetType.Texture:
                    node.SetIcon(UIGlobals.UITheme.ClipManager.ico_texture);
                    break;
                case Enum_AssetType.Material:
                    node.SetIcon(UIGlobals.UITheme.ClipManager.ico_material);
                    break;
                case Enum_AssetType.Animation:
                    node.SetIcon(UIGlobals.UITheme.ClipManager.ico_animation);
                    break;
                case Enum_AssetType.Sound:
                    node.SetIcon(UIGlobals.UITheme.ClipManager.ico_audio);
                    break;
                case Enum_AssetType.Landmark:
                    node.SetIcon(UIGlobals.UITheme.ClipManager.ico_landmark);
                    break;
                case Enum_AssetType.Text:
                    node.SetIcon(UIGlobals.UITheme.ClipManager.ico_text);
                    break;
                case Enum_AssetType.AvatarSkin:
                    node.SetIcon(UIGlobals.UITheme.ClipManager.ico_skin);
                    break;
                case Enum_AssetType.ClothingEye:
                    node.SetIcon(UIGlobals.UITheme.ClipManager.ico_eye);
                    break;
                case Enum_AssetType.ClothingHead:
                    node.SetIcon(UIGlobals.UITheme.ClipManager.ico_cloth_head);
                    break;
                case Enum_AssetType.ClothingUpper:
                    node.SetIcon(UIGlobals.UITheme.ClipManager.ico_cloth_upper);
                    break;
                case Enum_AssetType.ClothingLower:
                    node.SetIcon(UIGlobals.UITheme.ClipManager.ico_cloth_lower);
                    break;
                case Enum_AssetType.Folder:
                    node.SetIcon(UIGlobals.UITheme.ClipManager.ico_folder_open, UIGlobals.UITheme.ClipManager.ico_folder_close);
                    break;
                default:
                    node.SetIcon(UIGlobals.UITheme.ClipManager.ico_debug);
                    break;
            }
        }

        /// <summary>
        /// Used both by the Decline/Close button and by StartAction; for inbound transfers it
        /// reports AuthResult every time, whether that is Success or still NotSet. Outbound closing
        /// sends nothing.
        /// </summary>
        public override void Window_CloseRequest(IUIControl source)
        {
            if (IsInbound)
            {
                // send a deny/discard command if needed
                Manager.Inventory.SendTransferAuthResult(TransferID, AuthResult);
            }
            Manager.GUI.Form_Close(this);
        }

        public override void OnWindowOpen()
        {
            // generate list if needed
            if (IsInbound)
            {
                PopulateInventoryTree(ref TransferInbound);
            }
            else
            {
                PopulateInventoryTree(ref TransferOutbound.InventoryList);
            }

            // populate widgets
            if (OtherUserID != Guid.Empty)
            {
                Manager.Users.RequestUserInfo(OtherUserID, UserInfoReady);
            }
            else
            {
                Label_UserPlaceHolder.cVisible = false;
                if (!IsInbound)
                {
                    Button_Recipient.cVisible = true;
                }
            }
        }

        private void UserInfoReady(BaseTaskEventArgs e)
        {
            PopulateUserInfo(e.RequestObject as Net_UserData);
        }

        private void SelectRecipient(IUIControl source)
        {
            Manager.GUI.Form_Open(new Form_UserPicker(Event_UserPickerClosed));
        }

        private void Event_UserPickerClosed(IUIControl source)
        {
            // Runs whenever the picker closes; nothing changes if no user was selected, leaving
            // the action button in its previous state.
            var sender = source as Form_UserPicker;
            if (sender.SelectedUser != null)
            {
                PopulateUserInfo(sender.SelectedUser);
            }
        }

        /// <summary>
        /// Inbound only records acceptance here and leaves the network message to
        /// Window_CloseRequest; outbound starts the transfer to the user filled in by
        /// PopulateUserInfo.
        /// </summary>
        private void StartAction(IUIControl source)
        {
            if (IsInbound)
            {
                // send a accept
                AuthResult = Enum_NetworkResponse.Success;
            }
            else
            {
                // start transmit
                Manager.Inventory.StartInventoryTransfer(OtherUsersInfo.UserID, TransferID, TransferOutbound.InventoryList);
            }

            // Closing through the shared path makes an accepted inbound transfer send Success
            // before the form closes.
            Window_CloseRequest(this);
        }
    }
}
