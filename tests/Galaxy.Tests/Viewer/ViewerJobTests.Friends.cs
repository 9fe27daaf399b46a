using System;
using System.IO;
using System.Linq;
using Galaxy.Common.Assets.Imports;
using Galaxy.Common.Network;
using Galaxy.Common.Network.Packets;
using Galaxy.Common.Utils;
using Galaxy.Viewer;
using Galaxy.Viewer.Chat;
using Galaxy.Viewer.Friends;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.GUI.Controls;
using Galaxy.Viewer.Inventory;
using Galaxy.Viewer.Search;
using Galaxy.Viewer.User;
using Galaxy.Viewer.Utils;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Galaxy.Tests.Viewer
{
    public partial class ViewerJobTests
    {
        /// <summary>
        /// One encoder is shared by the friends jobs.
        /// </summary>
        private static readonly PEncoder_Friends FriendsEncoder = new PEncoder_Friends();

        [Fact]
        public void J07_Friends_IncomingRequestAccepted_StatusChangesShown_AndRemoval()
        {
            InWorld();
            Guid ann = Manager.Users.GetUserAccount.UserID;
            UIWindow contacts = ViewerFixture.Window(Form_Contacts.form_name);
            // The friends list is found by its "No Friends Yet!" label, so Ann must start with no
            // friends.
            GUI_ListView friends = ViewerFixture.Controls(contacts).OfType<GUI_ListView>().First(l => ViewerFixture.Controls(l).OfType<GUI_Label>().Any(c => c.cText == "No Friends Yet!"));
            Guid bobID;

            using (TestPeer bob = TestPeer.LogIn(Viewer, "Bob Jones", "Secret12", false))
            {
                bobID = bob.UserID;
                bob.Universe.SendMessage(new NetworkPacket(Enum_Service.Friends, (byte)Enum_PackFriends.DRSRequest, 2));
                // Bob's list reply is awaited before he sends the request.
                bob.Expect(false, Enum_Service.Friends, (byte)Enum_PackFriends.PopulateList);
                bob.Universe.SendMessage(FriendsEncoder.BuildRequest_Generic(Enum_Service.Friends, (byte)Enum_PackFriends.FriendRequest, new NetRequest_Generic(ann)));

                // the request's dialog on Ann's viewer: OK accepts, and both sides get the other as a friend
                Assert.Contains("Incoming request for friendship from Bob Jones", AnswerMessageBox("OK"));
                Net_FriendStatus annForBob = FriendsEncoder.Read_FriendStatusGroup(bob.Expect(false, Enum_Service.Friends, (byte)Enum_PackFriends.StatusUpdate)).friend_list.Single();
                Assert.Equal(ann, annForBob.friend_id);
                Assert.True(annForBob.friend_online);

                Viewer.RunUntil(() => FriendRow(friends, bobID) != null && RowName(FriendRow(friends, bobID)) == "Bob Jones", "Bob listed in Contacts");
                // The test expects a sort bias of 0 for an online friend and 1 for an offline one.
                Assert.Equal(0, FriendRow(friends, bobID).ListSortBias);
            }

            // Bob logs out: Ann sees him go offline
            Viewer.RunUntil(() => ChatLines("Bob Jones is Offline") > 0, "the chat line Bob Jones is Offline");
            Assert.Equal(1, FriendRow(friends, bobID).ListSortBias);

            // Contacts > Remove Friend with Bob selected, confirmed
            Viewer.OnLoop(() => friends.SelectedItem = FriendRow(friends, bobID));
            ClickBarButton(contacts, "Remove Friend");
            Assert.Contains("remove 'Bob Jones' from your contacts", AnswerMessageBox("Yes"));
            Viewer.RunUntil(() => FriendRow(friends, bobID) == null, "Bob removed from Contacts");
            // The local friends list drops Bob too.
            Assert.False(Manager.Friends.FriendsList.ContainsKey(bobID));

            // the server no longer lists them as friends at Bob's next login
            using (TestPeer bob = TestPeer.LogIn(Viewer, "Bob Jones", "Secret12", false))
            {
                bob.Universe.SendMessage(new NetworkPacket(Enum_Service.Friends, (byte)Enum_PackFriends.DRSRequest, 2));
                // An empty list at the next login shows the removal reached the server.
                Assert.Empty(FriendsEncoder.Read_FriendStatusGroup(bob.Expect(false, Enum_Service.Friends, (byte)Enum_PackFriends.PopulateList)).friend_list);
            }
        }

        [Fact]
        public void J08_Search_PeoplePlanetsAndGroupsByName_PlanetInfo_NoResults_AndShortTermRefused()
        {
            InWorld();
            UIWindow search = ViewerFixture.Window(Form_Search.form_name);
            // Search is hidden until shown.
            Viewer.OnLoop(() => search.cVisible = true);
            // The first text box on the form is the search term.
            GUI_TextBox term = ViewerFixture.Control<GUI_TextBox>(search, t => true);
            GUI_Button button = ViewerFixture.Control<GUI_Button>(search, b => b.cText == "Search");

            Viewer.OnLoop(() => term.cText = "Bob");
            Viewer.Click(button);
            // "Bob" has 3 characters, so it is refused. "bob jo" below has 6.
            Assert.Contains("Search term must be longer than 3 characters", AnswerMessageBox("OK"));

            GUI_ListView people = SearchTab(search, Enum_SearchType.People);
            Viewer.OnLoop(() => term.cText = "bob jo");
            Viewer.Click(button);
            // The lower-case part of the name finds "Bob Jones".
            Viewer.RunUntil(() => people.ListItems.Count == 1, "Bob in the People results");
            GUI_ListItemUser bob = (GUI_ListItemUser)people.ListItems.Values.Single();
            Assert.Equal("Bob Jones", RowName(bob));

            Viewer.OnLoop(() => term.cText = "Nobody Here");
            Viewer.Click(button);
            // Waiting for the window to be enabled again keeps the empty result from the previous
            // list clearing from counting as the answer.
            Viewer.RunUntil(() => people.ListItems.Count == 0 && search.cEnabled, "no People results");
            Assert.Contains(ViewerFixture.Controls(people).OfType<GUI_Label>(), l => l.cVisible && l.cText == "No Results Found For 'Nobody Here'");

            GUI_ListView planets = SearchTab(search, Enum_SearchType.Planets);
            // Upper-case and partial, 4 characters.
            Viewer.OnLoop(() => term.cText = "EART");
            Viewer.Click(button);
            Viewer.RunUntil(() => planets.ListItems.Count == 1, "Earth in the Planets results");
            IUIListViewItem earth = planets.ListItems.Values.Single();
            // The row's ref is the planet ID.
            Assert.Equal(Viewer.Server.PlanetID, earth.ListItemRef);

            // Planet Info (double-click) opens the teleport preview
            UIControl earthRow = (UIControl)earth;
            Viewer.OnLoop(() => earthRow.Event_OnDoubleClick(earthRow));
            // The preview window is named "PrevTp" followed by the planet ID.
            Viewer.RunUntil(() => ViewerFixture.Window("PrevTp" + Viewer.Server.PlanetID.ToString("N"))?.cText == "Planet - Earth", "the teleport preview of Earth");
            Viewer.OnLoop(() => Manager.GUI.Form_Close(ViewerFixture.Window("PrevTp" + Viewer.Server.PlanetID.ToString("N"))));

            // a group another user created (who leaves it again, for the group jobs)
            using (TestPeer creator = TestPeer.LogIn(Viewer, "Bob Jones", "Secret12", false))
            {
                PEncoder_SocialGroups groupsEncoder = new PEncoder_SocialGroups();
                creator.Universe.SendMessage(groupsEncoder.BuildRequest_CreateGroup(new NetRequest_CreateGroup { RequestID = Guid.NewGuid(), GroupName = "Comet Watchers", Description = "Tails at dawn" }));
                // The create reply is awaited, so the group exists before the search.
                creator.Expect(false, Enum_Service.SocialGroups, (byte)Enum_GroupPackets.C2S_CreateGroup);

                GUI_ListView groups = SearchTab(search, Enum_SearchType.SocialGroups);
                Viewer.OnLoop(() => term.cText = "comet");
                Viewer.Click(button);
                Viewer.RunUntil(() => groups.ListItems.Count == 1, "the group in the Groups results");
                IUIListViewItem comets = groups.ListItems.Values.Single();
                Assert.Contains(ViewerFixture.Controls((IUIControl)comets).OfType<GUI_Label>(), l => l.cText == "Comet Watchers");

                // The group row's ref is the group ID. The creator leaves before logging out.
                creator.Universe.SendMessage(groupsEncoder.BuildRequest_Generic(Enum_Service.SocialGroups, (byte)Enum_GroupPackets.LeaveGroup, new NetRequest_Generic(comets.ListItemRef)));
                creator.Expect(false, Enum_Service.SocialGroups, (byte)Enum_GroupPackets.LeaveGroup);
            }
        }

        [Fact]
        public void J09_Profiles_EditWithDroppedImage_SeenByTheOther_AndTheOthersProfileViewed()
        {
            InWorld();
            PEncoder_Users users = new PEncoder_Users();
            // The texture is uploaded before the editor opens, so it can be dropped.
            InventoryItem texture = InventoryTexture("Portrait");

            // Edit > Edit Profile, an image dropped from the inventory, new about text, Save
            UIWindow barTop = ViewerFixture.Window(Bar_Top.form_name);
            GUI_MenuItem edit = ViewerFixture.Control<GUI_MenuItem>(barTop, m => m.cText == "Edit Profile");
            Viewer.OnLoop(() => edit.Event_OnClick(edit));
            Viewer.RunUntil(() => ViewerFixture.Window(Form_UserProfile.form_name)?.cEnabled == true, "the profile editor");
            UIWindow editor = ViewerFixture.Window(Form_UserProfile.form_name);
            UIWindow inventory = ViewerFixture.Window(Form_Inventory.form_name);
            // The drop needs the texture's node in the inventory tree.
            Viewer.RunUntil(() => ViewerFixture.Controls(inventory).OfType<GUI_TreeViewItem>().Any(t => t.GetItemRef == texture.ItemID), "the texture in the inventory tree");
            GUI_TreeViewItem node = ViewerFixture.Controls(inventory).OfType<GUI_TreeViewItem>().First(t => t.GetItemRef == texture.ItemID);
            GUI_ImageBox image = ViewerFixture.Control<GUI_ImageBox>(editor, i => i.cDragType == Enum_DDType.Target);
            // The editor stays disabled while the dropped image loads.
            Viewer.OnLoop(() => editor.DragDrop_DropAction(node, image));
            Viewer.RunUntil(() => editor.cEnabled, "the dropped image loaded");

            GUI_TextMultiEdit about = ViewerFixture.Control<GUI_TextMultiEdit>(editor, t => true);
            Viewer.OnLoop(() => about.SetText("Explorer of moons", true));
            Viewer.Click(ViewerFixture.Control<GUI_Button>(editor, b => b.cText == "Save"));
            Viewer.RunUntil(() => ViewerFixture.Window(Form_UserProfile.form_name) == null, "the editor closed after saving", 40);
            // Saving gives Ann a thumbnail.
            Guid thumb = Manager.Users.GetUserAccount.ThumbID;
            Assert.NotEqual(Guid.Empty, thumb);

            using (TestPeer bob = TestPeer.LogIn(Viewer, "Bob Jones", "Secret12", false))
            {
                // Bob sees Ann's profile as she saved it, and her new thumbnail beside her name
                Guid ann = Manager.Users.GetUserAccount.UserID;
                bob.Universe.SendMessage(users.BuildRequest_Generic(Enum_Service.Users, (byte)Enum_PackUsers.UserProfileRequest, new NetRequest_Generic(ann)));
                Net_UserProfile annProfile = users.ReadResponse_UserProfile(bob.Expect(false, Enum_Service.Users, (byte)Enum_PackUsers.UserProfileResponse));
                Assert.Equal("Explorer of moons", annProfile.AboutText);
                Assert.Equal(texture.AssetID, annProfile.ImgAssetID);
                Assert.True(annProfile.IsOnline);
                bob.Universe.SendMessage(users.BuildRequest_UserResolveIDs(new NetRequest_UserResolveIDs { Request = new[] { ann } }));
                Assert.Equal(thumb, users.ReadResponse_UserResolveIDs(bob.Expect(false, Enum_Service.Users, (byte)Enum_PackUsers.ResolutionResponse)).Results.Single().ImgThumbID);

                // and Ann views Bob's, after he edits it
                bob.Universe.SendMessage(users.BuildRequest_UpdateProfile(new NetRequest_ProfileUpdate { AboutText = "Builder of ships" }));
                bob.Expect(false, Enum_Service.Users, (byte)Enum_PackUsers.UpdateProfileResponse);
                // A profile opened with a user ID gets a window name ending in that ID.
                Viewer.OnLoop(() => Manager.GUI.Form_Open(new Form_UserProfile(bob.UserID)));
                string name = Form_UserProfile.form_name + bob.UserID.ToString("N");
                Viewer.RunUntil(() => ViewerFixture.Window(name)?.cEnabled == true, "Bob's profile");
                UIWindow profile = ViewerFixture.Window(name);
                Assert.Equal("Builder of ships", ViewerFixture.Control<GUI_TextMultiEdit>(profile, t => true).cText);
                Assert.Contains(ViewerFixture.Controls(profile).OfType<GUI_Label>(), l => l.cText == "User Name: Bob Jones");
            }
        }

        /// <summary>
        /// A texture the user has in the inventory's Textures folder, imported and uploaded as File > Import > Texture does
        /// </summary>
        private InventoryItem InventoryTexture(string name)
        {
            string path = Path.Combine(Path.GetTempPath(), name + ".png");
            Viewer.OnLoop(() =>
            {
                // 16 × 16 = 256 pixels, matching the colour array's length.
                using (Texture2D source = new Texture2D(Manager.GUI.GraphicsDevice, 16, 16))
                {
                    source.SetData(Enumerable.Repeat(Color.CornflowerBlue, 256).ToArray());
                    using (Stream png = File.Create(path)) { source.SaveAsPng(png, 16, 16); }
                }
                ImportTexture import = new ImportTexture(BaseUtils.AssemblyPath, Program.GameCore.Content, true, true);
                Assert.True(import.Import(path));
                // After the import only import.ImportedItems is used, so the file goes.
                File.Delete(path);
                // The Textures folder is refreshed from the upload's callback, so the item shows
                // only once the upload is done.
                Manager.Assets.Asset_Upload(import.ImportedItems.Values.First(), e => Manager.Inventory.RefreshFolder(Constants.FolderTexture));
            });
            return FolderItem(Constants.FolderTexture, name);
        }

        private static GUI_ListItemUser FriendRow(GUI_ListView friends, Guid userID)
        {
            // Null when the row is missing or is not a user row.
            return friends.List_GetItem(userID, out IUIListViewItem item) ? item as GUI_ListItemUser : null;
        }

        private static string RowName(IUIControl row)
        {
            // Single: a row holds exactly one label.
            return ViewerFixture.Controls(row).OfType<GUI_Label>().Single().cText;
        }

        /// <summary>
        /// The result list of a Search tab, the tab selected as its button selects it
        /// </summary>
        private GUI_ListView SearchTab(UIWindow search, Enum_SearchType tab)
        {
            // The tab's panel is found by its OptionEnum matching the search type.
            GUI_Panel panel = ViewerFixture.Control<GUI_Panel>(search, p => p.OptionEnum == (byte)tab);
            // The panel is made visible by index, as its tab button does.
            Viewer.OnLoop(() => ViewerFixture.Control<GUI_TabPanelGroup>(search, t => true).SetPanelVisible(panel.cIndex));
            return ViewerFixture.Control<GUI_ListView>(panel, l => true);
        }

        private void ClickBarButton(UIWindow window, string hoverText)
        {
            GUI_ButtonBarImage bar = ViewerFixture.Controls(window).OfType<GUI_ButtonBarImage>().First(b => b.ButtonLabelLinks.Values.Any(l => l.cText == hoverText));
            // The key of the hover label's link is the index of its button among the bar's
            // children.
            UIControl barButton = (UIControl)bar.cChildControls[bar.ButtonLabelLinks.First(l => l.Value.cText == hoverText).Key];
            Viewer.OnLoop(() => barButton.Event_OnClick(barButton));
        }
    }
}
