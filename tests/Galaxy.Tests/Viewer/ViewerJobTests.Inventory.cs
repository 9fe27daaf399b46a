using System;
using System.Linq;
using Galaxy.Common.Network;
using Galaxy.Common.Network.Packets;
using Galaxy.Common.Utils;
using Galaxy.Viewer;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.GUI.Controls;
using Galaxy.Viewer.Inventory;
using Galaxy.Viewer.User;
using Xunit;

namespace Galaxy.Tests.Viewer
{
    public partial class ViewerJobTests
    {
        private static GUI_TreeView InventoryTree => ((Form_Inventory)ViewerFixture.Window(Form_Inventory.form_name)).InvTreeView;

        private static GUI_TreeViewItem InventoryNode(Guid id)
        {
            // Null both when the ID is not in the tree and when its control is not a tree item.
            return InventoryTree.GetNode(id, out IUIControl node) ? node as GUI_TreeViewItem : null;
        }

        /// <summary>
        /// The item or folder of that name right inside the folder, or null
        /// </summary>
        private static GUI_TreeViewItem InventoryNode(Guid folderID, string name)
        {
            // Direct children only, matched by shown text. Null if the folder itself is missing.
            return InventoryNode(folderID)?.cChildControls.Values.OfType<GUI_TreeViewItem>().FirstOrDefault(n => n.cText == name);
        }

        private GUI_TreeViewItem WaitForNode(Guid folderID, string name)
        {
            Viewer.RunUntil(() => InventoryNode(folderID, name) != null, name + " in its folder");
            return InventoryNode(folderID, name);
        }

        /// <summary>
        /// Selects the node and picks the entry of its context menu, as a right-click on the node does
        /// </summary>
        private void InventoryMenu(GUI_TreeViewItem node, string entry)
        {
            // The menu actions work on the tree's selection, so the node is selected first, as the
            // right-click would.
            Viewer.OnLoop(() =>
            {
                InventoryTree.SelectItem(node, true, false);
                GUI_MenuItem item = ViewerFixture.Control<GUI_MenuItem>(node.ContextMenu, m => m.cText == entry);
                item.Event_OnClick(node);
            });
        }

        [Fact]
        public void J12a_Inventory_DragToMoveAndRename_ChangeTheTreeOnceTheServerAnswers()
        {
            InWorld();
            GUI_TreeViewItem grass = WaitForNode(Constants.FolderTexture, "Grass");

            Viewer.OnLoop(() =>
            {
                InventoryTree.SelectItem(grass, true, false);
                // The dragged node must be the selected one. It is dropped on the Misc folder's
                // node.
                ViewerFixture.Window(Form_Inventory.form_name).DragDrop_DropAction(grass, InventoryNode(Constants.FolderMisc));
            });
            // Same checks that the existing node moved rather than a new one being built.
            Assert.Same(grass, WaitForNode(Constants.FolderMisc, "Grass"));
            Assert.Null(InventoryNode(Constants.FolderTexture, "Grass"));

            InventoryMenu(grass, "Rename Item");
            Viewer.OnLoop(() =>
            {
                // Renaming opens an edit box inside the node. EndEdit commits its text.
                grass.cChildControls.Values.OfType<GUI_TextBox>().Single().cText = "Meadow";
                InventoryTree.EndEdit();
            });
            Assert.Same(grass, WaitForNode(Constants.FolderMisc, "Meadow"));

        }

        [Fact]
        public void J12b_Inventory_DeleteRestoreAndEmptyTrash()
        {
            InWorld();
            GUI_TreeViewItem material = WaitForNode(Constants.FolderMaterials, "Blank Material");
            GUI_TreeViewItem walk = WaitForNode(Constants.FolderAnimation, "Walk");

            // Delete asks first and moves the item to Trash, so the node keeps its reference for
            // the restores below.
            InventoryMenu(material, "Delete Item");
            AnswerMessageBox("Yes");
            WaitForNode(Constants.FolderTrash, "Blank Material");
            InventoryMenu(walk, "Delete Item");
            AnswerMessageBox("Yes");
            WaitForNode(Constants.FolderTrash, "Walk");

            // Restore Selected and Restore All put things back in Misc
            InventoryMenu(material, "Restore Selected");
            WaitForNode(Constants.FolderMisc, "Blank Material");
            InventoryMenu(InventoryNode(Constants.FolderTrash), "Restore All");
            AnswerMessageBox("Yes");
            WaitForNode(Constants.FolderMisc, "Walk");

            // Walk goes back to Trash so that Empty Trash has something to remove for good.
            InventoryMenu(walk, "Delete Item");
            AnswerMessageBox("Yes");
            WaitForNode(Constants.FolderTrash, "Walk");
            InventoryMenu(InventoryNode(Constants.FolderTrash), "Empty Trash");
            AnswerMessageBox("Yes");
            // Gone both from the tree and from the viewer's inventory data.
            Viewer.RunUntil(() => InventoryNode(walk.GetItemRef) == null, "the trash emptied");
            Assert.Null(Manager.Inventory.GetInventoryEntity<InventoryItem>(walk.GetItemRef));
        }

        [Fact]
        public void J12c_Inventory_TransferToAnotherUser_ArrivesInTheirReceivedFolder()
        {
            InWorld();
            PEncoder_Inventory encoder = new PEncoder_Inventory();
            using (TestPeer bob = TestPeer.LogIn(Viewer, "Bob Jones", "Secret12", false))
            {
                // Depends on J12a having renamed Grass to Meadow and moved it to Misc.
                InventoryMenu(WaitForNode(Constants.FolderMisc, "Meadow"), "Transfer Item");
                Viewer.RunUntil(() => ViewerFixture.Window(Form_InvTransfer.form_name) != null, "the transfer window");
                UIWindow transfer = ViewerFixture.Window(Form_InvTransfer.form_name);
                Viewer.Click(ViewerFixture.Control<GUI_Button>(transfer, b => b.cText == "Select Recipient"));
                Viewer.RunUntil(() => ViewerFixture.Window(Form_UserPicker.form_name) != null, "the user picker");

                // the picker lists friends online and avatars nearby: Bob is picked as his row would be
                Form_UserPicker picker = (Form_UserPicker)ViewerFixture.Window(Form_UserPicker.form_name);
                Viewer.OnLoop(() => picker.SelectedUser = new Net_UserData(bob.UserID) { UserName = bob.Name });
                Viewer.Click(ViewerFixture.Control<GUI_Button>(picker, b => b.cText == "Select"));
                GUI_Button send = ViewerFixture.Control<GUI_Button>(transfer, b => b.cText == "Send");
                // Send is enabled only once a recipient is set.
                Viewer.RunUntil(() => send.cEnabled, "Send enabled");
                Viewer.Click(send);

                NetRequest_TransferAuth offer = encoder.Read_TransferAuth(bob.Expect(false, Enum_Service.INVENTORY, (byte)Enum_PackInventory.V1_TRANSFER_REQUEST));
                Assert.Equal(Manager.Users.GetUserAccount.UserID, offer.SenderID);
                Assert.Equal("Meadow", offer.AuthItems.Single().ItemName);

                // Bob authorises by echoing the transfer ID with Success. Only then are the
                // contents sent into his Received folder.
                bob.Universe.SendMessage(encoder.BuildResponse_Generic(Enum_Service.INVENTORY, (byte)Enum_PackInventory.V1_TRANSFER_AUTHED, new NetResponse_Generic(offer.TransferID, Enum_NetworkResponse.Success)));
                NetResponse_InvContents received = encoder.ReadResponse_InvContents(bob.Expect(false, Enum_Service.INVENTORY, (byte)Enum_PackInventory.V1_FOLDER_CONTENTS));
                Assert.True(received.IsTransfer);
                Assert.Equal(Constants.FolderReceived, received.FolderID);
                Assert.Contains(received.Items, i => i.ItemName == "Meadow" && i.ItemType == (uint)Enum_AssetType.Texture);
            }
            // The sender keeps the item, so a transfer gives a copy.
            Assert.NotNull(InventoryNode(Constants.FolderMisc, "Meadow"));
        }

        [Fact]
        public void J12d_Inventory_TransferFromAnotherUser_AcceptedArrives_DeclinedDoesNot()
        {
            InWorld();
            PEncoder_Inventory encoder = new PEncoder_Inventory();
            using (TestPeer bob = TestPeer.LogIn(Viewer, "Bob Jones", "Secret12", false))
            {
                // The ID of Bob's own Walk is needed to offer it to Ann.
                bob.Universe.SendMessage(encoder.BuildRequest_InvContents(new NetRequest_InvContents { FolderID = Constants.FolderAnimation }));
                Net_InvItem bobsWalk = encoder.ReadResponse_InvContents(bob.Expect(false, Enum_Service.INVENTORY, (byte)Enum_PackInventory.V1_FOLDER_CONTENTS)).Items.Single(i => i.ItemName == "Walk");

                // Decline runs first, so the final count in Received shows that declining added
                // nothing.
                foreach (string answer in new[] { "Decline", "Accept" })
                {
                    NetRequest_Transfer request = new NetRequest_Transfer { TransferID = Guid.NewGuid(), TargetID = Manager.Users.GetUserAccount.UserID };
                    request.Items.Add(bobsWalk.ItemID);
                    bob.Universe.SendMessage(encoder.BuildRequest_Transfer(request));

                    Viewer.RunUntil(() => ViewerFixture.Window(Form_InvTransfer.form_name) != null, "the incoming transfer");
                    UIWindow dialog = ViewerFixture.Window(Form_InvTransfer.form_name);
                    Assert.Equal("Receive Inventory", dialog.cText);
                    Assert.Contains(ViewerFixture.Controls(dialog).OfType<GUI_TreeViewItem>(), n => n.cText == "Walk");
                    GUI_Button accept = ViewerFixture.Control<GUI_Button>(dialog, b => b.cText == "Accept");
                    // Accept is enabled only once the wait on the sender's name is over. Clicking
                    // earlier would miss.
                    Viewer.RunUntil(() => accept.cEnabled, "the sender's name");
                    Viewer.Click(ViewerFixture.Control<GUI_Button>(dialog, b => b.cText == answer));

                    NetResponse_Generic result = encoder.ReadResponse_Generic(bob.Expect(false, Enum_Service.INVENTORY, (byte)Enum_PackInventory.V1_TRANSFER_RECEIVED));
                    Assert.Equal(request.TransferID, result.GenericID);
                    Assert.Equal(answer == "Accept", result.ResultCode == Enum_NetworkResponse.Success);
                    // Waits for the close, so the next round does not find this dialog again.
                    Viewer.RunUntil(() => ViewerFixture.Window(Form_InvTransfer.form_name) == null, "the dialog to close");
                }

                // the accepted copy only
                WaitForNode(Constants.FolderReceived, "Walk");
                // Exactly one item, the accepted copy.
                Assert.Single(InventoryNode(Constants.FolderReceived).cChildControls.Values.OfType<GUI_TreeViewItem>());
            }
        }
    }
}
