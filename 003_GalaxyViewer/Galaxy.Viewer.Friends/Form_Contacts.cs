/*
 * Builds a hidden contacts window with two tabs, one listing friends and one listing the social
 * groups joined, each with a list view, a right-click menu and an image button bar whose actions
 * go to the user, messenger, economy and group managers. The list views are filled by handlers
 * subscribed in the constructor: friend status changes add or update user rows, friend removal
 * drops them, and group membership changes add or remove group rows with a pop-up note. Thumbnails
 * load asynchronously, and a lock-guarded map from row ID to thumbnail asset ID lets each asset
 * callback find the row its texture belongs to. Removing a friend runs as a user-info request,
 * then a yes/no message box, then the friends manager. FriendInfo and FriendRequest are small
 * holders for a friend's state and a pending friend request.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Galaxy.Common.Network;
using Galaxy.Common.Utils;
using Galaxy.Viewer.GUI;
using Controls = Galaxy.Viewer.GUI.Controls;

namespace Galaxy.Viewer.Friends
{
    /// <summary>
    /// Closing only hides the window, so a single instance keeps its rows, thumbnails and manager
    /// event subscriptions between openings.
    /// </summary>
    internal class Form_Contacts : UIWindow
    {
        internal static string form_name = "frmContacts";
        /// <summary>
        /// Static and written only by OnPanelSelected, so it holds the enum's default (zero) value
        /// until a tab is first selected.
        /// </summary>
        internal static Enum_Service Panel_Current;

        private Controls.GUI_TabPanelGroup TabPanelGroup;
        /// <summary>
        /// Readonly and handed to the tab group as its first argument, so it must be assigned
        /// before Create_Controls runs.
        /// </summary>
        private readonly int SideButtonSize;
        private Controls.GUI_Panel Panel_Friends;
        private Controls.GUI_Panel Panel_SocialGroups;
        private Controls.GUI_ListView ListView_Friends;
        private Controls.GUI_ListView ListView_SocialGroups;
        private Controls.GUI_ContextMenu ContextMenu_Friend;
        private Controls.GUI_ContextMenu ContextMenu_SocialGroup;
        /// <summary>
        /// Maps a row ID (friend ID or group ID) to the asset ID of its thumbnail. Each map has its
        /// own lock object, taken both where entries are written and where the thumbnail callback
        /// scans it.
        /// </summary>
        private readonly Dictionary<Guid, Guid> Lookup_FriendThumbs;
        private readonly Dictionary<Guid, Guid> Lookup_GroupThumbs;
        private readonly object Lock_FriendThumbs;
        private readonly object Lock_GroupThumbs;

        internal Form_Contacts() : base(true)
        {
            SideButtonSize = 75;

            cName = form_name;
            cText = "Contacts";
            cWidth = 400;
            cHeight = 400;
            // Puts the window near the bottom-right corner. For example, a 1920x1080 screen gives
            // left = 1920 - 420 = 1500 and top = 1080 - 400 - 45 = 635.
            cLeft = UIGlobals.ScreenWidth - (cWidth + 20);
            cTop = UIGlobals.ScreenHeight - cHeight - 45;
            WinCanResize = WinShowTitleBar = true;

            Create_Controls();

            CalculateRenderArea();
            RenderTiles_Generate();

            // These maps and locks must exist before the subscriptions below. An event arriving
            // earlier would reach a handler that writes to a null dictionary or locks on a null
            // object.
            Lookup_FriendThumbs = new Dictionary<Guid, Guid>();
            Lookup_GroupThumbs = new Dictionary<Guid, Guid>();
            Lock_FriendThumbs = new object();
            Lock_GroupThumbs = new object();

            Manager.Friends.Event_FriendStatusChange += OnFriendStatusChange;
            Manager.Friends.Event_FriendRemoved += OnFriendRemoved;
            Manager.SocialGroups.Event_GroupMembershipChange += OnGroupMembershipChange;

            // Starts hidden; OnWindowOpen picks the Friends tab whenever it is shown.
            cVisible = false;
        }

        private void Create_Controls()
        {
            TabPanelGroup = new Controls.GUI_TabPanelGroup(SideButtonSize, 5, 5, 0);
            Controls_AddChild(TabPanelGroup);
            Panel_Friends = TabPanelGroup.CreateNewPanel("Friends", 40, UIGlobals.UITheme.ClipManager.ico_lrg_friend);
            Panel_SocialGroups = TabPanelGroup.CreateNewPanel("Groups", 40, UIGlobals.UITheme.ClipManager.ico_lrg_group);

            CreatePanelControls_Friends(Panel_Friends);
            CreatePanelControls_SocialGroups(Panel_SocialGroups);

            // Subscribed after both panels exist, because the handler compares against their
            // indexes.
            TabPanelGroup.Event_PanelSelected += OnPanelSelected;
        }

        private void CreatePanelControls_Friends(Controls.GUI_Panel panel)
        {
            ListView_Friends = new Controls.GUI_ListView(true);
            ListView_Friends.SetAnchorLeftRight(5, 5);
            // A top anchor of 50 leaves a strip at the top of the panel for the button bar added
            // further down.
            ListView_Friends.SetAnchorTopBottom(50, 0);
            panel.Controls_AddChild(ListView_Friends);
            ListView_Friends.SetEmptyListCaption = "No Friends Yet!";

            ContextMenu_Friend = new Controls.GUI_ContextMenu();
            // The menu is registered once with the GUI manager and then attached to each friend
            // row as it is created in OnFriendStatusChange.
            Manager.GUI.ContextMenu_Add(ContextMenu_Friend);

            // The menu and the button bar offer the same four actions. Menu handlers get the
            // clicked row as source, while button handlers read the list's current selection.
            Controls.GUI_MenuItem mnuSendPM = new Controls.GUI_MenuItem("Private Message", UIGlobals.UITheme.ClipManager.ico_mail, MenuEvent_SendPM);
            Controls.GUI_MenuItem mnuRemoveFriend = new Controls.GUI_MenuItem("Remove Friend", UIGlobals.UITheme.ClipManager.ico_friend_remove, MenuEvent_RemoveFriend);
            Controls.GUI_MenuItem mnuViewProfile = new Controls.GUI_MenuItem("View Profile", UIGlobals.UITheme.ClipManager.ico_profile, MenuEvent_ShowProfile);
            Controls.GUI_MenuItem mnuPayUser = new Controls.GUI_MenuItem("Pay", UIGlobals.UITheme.ClipManager.ico_economy, MenuEvent_PayUser);
            ContextMenu_Friend.Controls_AddChild(mnuSendPM);
            ContextMenu_Friend.Controls_AddChild(mnuRemoveFriend);
            ContextMenu_Friend.Controls_AddChild(mnuViewProfile);
            ContextMenu_Friend.Controls_AddChild(mnuPayUser);
            // Called after every item has been added.
            ContextMenu_Friend.FinalizeMenuBuild();

            Controls.GUI_ButtonBarImage btnbarFriends = new Controls.GUI_ButtonBarImage(0, 5, 5);
            panel.Controls_AddChild(btnbarFriends);
            btnbarFriends.AddButton("Private Message", UIGlobals.UITheme.ClipManager.ico_mail, ButtonEvent_SendPM);
            btnbarFriends.AddButton("Remove Friend", UIGlobals.UITheme.ClipManager.ico_friend_remove, ButtonEvent_RemoveFriend);
            btnbarFriends.AddButton("User Profile", UIGlobals.UITheme.ClipManager.ico_profile, ButtonEvent_ShowProfile);
            btnbarFriends.AddButton("Pay User", UIGlobals.UITheme.ClipManager.ico_economy, ButtonEvent_PayUser);
            // Each button's label is registered as a hover label.
            foreach (Controls.GUI_Label label in btnbarFriends.ButtonLabelLinks.Values)
            {
                Manager.GUI.HoverLabel_Add(label);
            }
        }

        private void CreatePanelControls_SocialGroups(Controls.GUI_Panel panel)
        {
            ListView_SocialGroups = new Controls.GUI_ListView(true);
            ListView_SocialGroups.SetAnchorLeftRight(5, 5);
            ListView_SocialGroups.SetAnchorTopBottom(50, 0);
            panel.Controls_AddChild(ListView_SocialGroups);
            ListView_SocialGroups.SetEmptyListCaption = "No Groups Joined!";

            ContextMenu_SocialGroup = new Controls.GUI_ContextMenu();
            Manager.GUI.ContextMenu_Add(ContextMenu_SocialGroup);

            Controls.GUI_MenuItem mnuLeaveGroup = new Controls.GUI_MenuItem("Leave Group", UIGlobals.UITheme.ClipManager.ico_friend_remove, MenuEvent_LeaveGroup);
            Controls.GUI_MenuItem mnuGroupInfo = new Controls.GUI_MenuItem("Group Info", UIGlobals.UITheme.ClipManager.ico_group, MenuEvent_ShowGroupInfo);
            ContextMenu_SocialGroup.Controls_AddChild(mnuLeaveGroup);
            ContextMenu_SocialGroup.Controls_AddChild(mnuGroupInfo);
            ContextMenu_SocialGroup.FinalizeMenuBuild();

            Controls.GUI_ButtonBarImage btnbarGroups = new Controls.GUI_ButtonBarImage(0, 5, 5);
            panel.Controls_AddChild(btnbarGroups);
            btnbarGroups.AddButton("Create Group", UIGlobals.UITheme.ClipManager.ico_group, ButtonEvent_CreateGroup);
            btnbarGroups.AddButton("Leave Group", UIGlobals.UITheme.ClipManager.ico_friend_remove, ButtonEvent_LeaveGroup);
            btnbarGroups.AddButton("Group Info", UIGlobals.UITheme.ClipManager.ico_group, ButtonEvent_ShowGroupInfo);
            foreach (Controls.GUI_Label label in btnbarGroups.ButtonLabelLinks.Values)
            {
                Manager.GUI.HoverLabel_Add(label);
            }
        }

        /// <summary>
        /// Any value other than SocialGroups falls through to the Friends tab.
        /// </summary>
        public void ShowPanel(Enum_Service enTarget)
        {
            if (enTarget == Enum_Service.SocialGroups)
            {
                TabPanelGroup.SetPanelVisible(Panel_SocialGroups.cIndex);
            }
            else
            {
                TabPanelGroup.SetPanelVisible(Panel_Friends.cIndex);
            }
        }

        /// <summary>
        /// Panels are identified by cIndex, so any source whose index does not match the groups
        /// panel counts as Friends.
        /// </summary>
        private void OnPanelSelected(IUIControl source)
        {
            if (source.cIndex == Panel_SocialGroups.cIndex)
            {
                Panel_Current = Enum_Service.SocialGroups;
            }
            else
            {
                Panel_Current = Enum_Service.Friends;
            }
        }

        /// <summary>
        /// The row the menu was opened on arrives as source, and its ListItemRef is the friend's
        /// user ID. The ButtonEvent variants do nothing when the list has no selection.
        /// </summary>
        private void MenuEvent_RemoveFriend(IUIControl source)
        {
            Controls.GUI_ListItemUser listItem = source as Controls.GUI_ListItemUser;
            // User info is fetched first so the confirmation box can show the name. The flow
            // continues in OnRemoveFriendReady.
            Manager.Users.RequestUserInfo(listItem.ListItemRef, OnRemoveFriendReady);
        }
        private void ButtonEvent_RemoveFriend(IUIControl source)
        {
            Controls.GUI_ListItemUser listItem = ListView_Friends.SelectedItem as Controls.GUI_ListItemUser;
            if (listItem != null)
            {
                Manager.Users.RequestUserInfo(listItem.ListItemRef, OnRemoveFriendReady);
            }
        }

        /// <summary>
        /// A PM needs both the ID and the user name, so it waits for OnSendPMReady.
        /// </summary>
        private void MenuEvent_SendPM(IUIControl source)
        {
            Controls.GUI_ListItemUser listItem = source as Controls.GUI_ListItemUser;
            Manager.Users.RequestUserInfo(listItem.ListItemRef, OnSendPMReady);
        }
        private void ButtonEvent_SendPM(IUIControl source)
        {
            Controls.GUI_ListItemUser listItem = ListView_Friends.SelectedItem as Controls.GUI_ListItemUser;
            if (listItem != null)
            {
                Manager.Users.RequestUserInfo(listItem.ListItemRef, OnSendPMReady);
            }
        }

        /// <summary>
        /// The profile form takes only the user ID, so it opens at once with no user-info request.
        /// </summary>
        private void MenuEvent_ShowProfile(IUIControl source)
        {
            Controls.GUI_ListItemUser listItem = source as Controls.GUI_ListItemUser;
            Manager.GUI.Form_Open(new User.Form_UserProfile(listItem.ListItemRef));
        }
        private void ButtonEvent_ShowProfile(IUIControl source)
        {
            Controls.GUI_ListItemUser listItem = ListView_Friends.SelectedItem as Controls.GUI_ListItemUser;
            if (listItem != null)
            {
                Manager.GUI.Form_Open(new User.Form_UserProfile(listItem.ListItemRef));
            }
        }

        private void MenuEvent_PayUser(IUIControl source)
        {
            Controls.GUI_ListItemUser listItem = source as Controls.GUI_ListItemUser;
            Manager.GUI.Form_Open(new Economy.Form_PayUser(listItem.ListItemRef));
        }
        private void ButtonEvent_PayUser(IUIControl source)
        {
            Controls.GUI_ListItemUser listItem = ListView_Friends.SelectedItem as Controls.GUI_ListItemUser;
            if (listItem != null)
            {
                Manager.GUI.Form_Open(new Economy.Form_PayUser(listItem.ListItemRef));
            }
        }

        /// <summary>
        /// The row is not removed here. It goes when OnGroupMembershipChange later reports the
        /// group with JustLeft set.
        /// </summary>
        private void MenuEvent_LeaveGroup(IUIControl source)
        {
            Controls.GUI_ListItemSocialGroup listItem = source as Controls.GUI_ListItemSocialGroup;
            Manager.SocialGroups.RequestLeaveGroup(listItem.ListItemRef);
        }
        private void ButtonEvent_LeaveGroup(IUIControl source)
        {
            Controls.GUI_ListItemSocialGroup listItem = ListView_SocialGroups.SelectedItem as Controls.GUI_ListItemSocialGroup;
            if (listItem != null)
            {
                Manager.SocialGroups.RequestLeaveGroup(listItem.ListItemRef);
            }
        }

        /// <summary>
        /// Needs no selection, so it runs on either list state.
        /// </summary>
        private void ButtonEvent_CreateGroup(IUIControl source)
        {
            Manager.GUI.Form_Open(new SocialGroups.Form_CreateGroup());
        }

        private void MenuEvent_ShowGroupInfo(IUIControl source)
        {
            Controls.GUI_ListItemSocialGroup listItem = source as Controls.GUI_ListItemSocialGroup;
            Manager.GUI.Form_Open(new SocialGroups.Form_SocialGroup(listItem.ListItemRef));
        }
        private void ButtonEvent_ShowGroupInfo(IUIControl source)
        {
            Controls.GUI_ListItemSocialGroup listItem = ListView_SocialGroups.SelectedItem as Controls.GUI_ListItemSocialGroup;
            if (listItem != null)
            {
                Manager.GUI.Form_Open(new SocialGroups.Form_SocialGroup(listItem.ListItemRef));
            }
        }

        private void OnSendPMReady(BaseTaskEventArgs e)
        {
            // The request's result object carries the fetched user data.
            Common.Network.Packets.Net_UserData userInfo = e.RequestObject as Common.Network.Packets.Net_UserData;
            Manager.Messenger.StartNewPM(userInfo.UserID, userInfo.UserName);
        }
        private void OnRemoveFriendReady(BaseTaskEventArgs e)
        {
            Common.Network.Packets.Net_UserData userInfo = e.RequestObject as Common.Network.Packets.Net_UserData;
            // The user ID rides on the box as SetCallbackRef and comes back as MessageBoxRef in
            // OnRemoveMsgbox.
            Form_MessageBox msg = new Form_MessageBox("Remove Friend", string.Format("Are you sure you want to remove '{0}' from your contacts list?", userInfo.UserName), Enum_MsgBoxButtons.YesNo, OnRemoveMsgbox)
            {
                SetCallbackRef = userInfo.UserID
            };
            msg.Show();
        }
        private void OnRemoveMsgbox(MessageBoxArgs e)
        {
            // No and any other answer do nothing. On Yes, the row is dropped only when
            // Event_FriendRemoved reaches OnFriendRemoved.
            if (e.MessageBoxResult == Enum_MsgBoxResult.Yes)
            {
                Manager.Friends.RemoveFriend(e.MessageBoxRef);
            }
        }

        /// <summary>
        /// Every opening resets the view to the Friends tab, whatever tab was last shown.
        /// </summary>
        public override void OnWindowOpen()
        {
            ShowPanel(Enum_Service.Friends);
        }
        /// <summary>
        /// Hides the window instead of closing it, keeping the instance, its lists and its
        /// subscriptions.
        /// </summary>
        public override void Window_CloseRequest(IUIControl source)
        {
            cVisible = false;
        }

        /// <summary>
        /// Updates the row if it exists and creates it if not. An existing row only gets its online
        /// status refreshed, so the name and thumbnail are set once, when the row is first created.
        /// For example, a known friend going offline leads only to SetOnlineStatus(false).
        /// </summary>
        private void OnFriendStatusChange(FriendInfo friend, string message)
        {
            if (ListView_Friends.List_GetItem(friend.FriendID, out IUIListViewItem item))
            {
                (item as Controls.GUI_ListItemUser).SetOnlineStatus(friend.IsOnline);
            }
            else
            {
                Controls.GUI_ListItemUser newItem = new Controls.GUI_ListItemUser(friend.FriendID, true);
                ListView_Friends.List_AddItem(newItem);
                newItem.SetName(friend.GetName, friend.IsOnline);
                newItem.ContextMenu = ContextMenu_Friend;

                // A thumbnail is requested only when user data is present and its thumbnail ID is
                // non-empty. The map entry is written before the request so the callback can match
                // it.
                if (friend.FriendUserInfo != null && friend.FriendUserInfo.ImgThumbID != Guid.Empty)
                {
                    lock (Lock_FriendThumbs)
                    {
                        Lookup_FriendThumbs[friend.FriendID] = friend.FriendUserInfo.ImgThumbID;
                    }
                    Manager.Assets.GetAsset<Common.Assets.Asset_Texture>(friend.FriendUserInfo.ImgThumbID, OnFriendThumbnailReady);
                }
            }
            // The list is refreshed after every change, including a status-only update.
            ListView_Friends.List_Update();
        }
        private void OnFriendRemoved(Guid friendID, bool success)
        {
            ListView_Friends.List_RemoveItem(friendID);
            ListView_Friends.List_Update();
        }

        /// <summary>
        /// Asset callback for friend thumbnails. It finds map entries whose value equals the loaded
        /// asset ID, then the row whose ListItemRef equals that entry's key. It returns at the
        /// first match, so if two friends share one thumbnail ID only the first row found gets the
        /// texture.
        /// </summary>
        private void OnFriendThumbnailReady(BaseTaskEventArgs e)
        {
            Common.Assets.Asset_Texture newAsset = e.RequestObject as Common.Assets.Asset_Texture;
            // An asset that did not reach the Loaded state is ignored, and the row keeps no
            // thumbnail.
            if (newAsset.GetState != Common.Assets.Enum_AssetState.Loaded)
            {
                return;
            }
            lock (Lock_FriendThumbs)
            {
                foreach (KeyValuePair<Guid, Guid> entry in Lookup_FriendThumbs)
                {
                    if (entry.Value == newAsset.GetAssetID)
                    {
                        // The rows are scanned linearly for each matching entry, all while the
                        // lock is held.
                        foreach (Controls.GUI_ListItemUser item in ListView_Friends.ListItems.Values)
                        {
                            if (item.ListItemRef == entry.Key)
                            {
                                item.SetThumbnailImage(newAsset.GetTexture);
                                return;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Works the same way as the friend version, but uses the group map, its own lock and the
        /// groups list.
        /// </summary>
        private void OnGroupThumbnailReady(BaseTaskEventArgs e)
        {
            Common.Assets.Asset_Texture newAsset = e.RequestObject as Common.Assets.Asset_Texture;
            if (newAsset.GetState != Common.Assets.Enum_AssetState.Loaded)
            {
                return;
            }
            lock (Lock_GroupThumbs)
            {
                foreach (KeyValuePair<Guid, Guid> entry in Lookup_GroupThumbs)
                {
                    if (entry.Value == newAsset.GetAssetID)
                    {
                        foreach (Controls.GUI_ListItemSocialGroup item in ListView_SocialGroups.ListItems.Values)
                        {
                            if (item.ListItemRef == entry.Key)
                            {
                                item.SetThumbnailImage(newAsset.GetTexture);
                                return;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Decision table: an existing row with JustRemoved, or with JustLeft, is removed with its
        /// own note (JustRemoved is checked first, so it wins when both are set). An existing row
        /// with neither flag is left as is. A missing row is added only when neither flag is set,
        /// and it gets a joined note only if JustJoined is set. A missing row with JustLeft or
        /// JustRemoved changes nothing.
        /// </summary>
        private void OnGroupMembershipChange(SocialGroups.SocialGroup socialGroup, SocialGroupFlags netFlags)
        {
            if (ListView_SocialGroups.List_GetItem(socialGroup.Meta.GroupID, out IUIListViewItem item))
            {
                if (netFlags.JustRemoved)
                {
                    ListView_SocialGroups.List_RemoveItem(item);
                    Manager.GUI.PopNotes.Create("You have been removed from the group '" + socialGroup.Meta.Name + "'", UIGlobals.UITheme.ClipManager.ico_lrg_group);
                }
                else if (netFlags.JustLeft)
                {
                    ListView_SocialGroups.List_RemoveItem(item);
                    Manager.GUI.PopNotes.Create("You have successfully left the group '" + socialGroup.Meta.Name + "'", UIGlobals.UITheme.ClipManager.ico_lrg_group);
                }
            }
            else
            {
                if (!netFlags.JustLeft && !netFlags.JustRemoved)
                {
                    Controls.GUI_ListItemSocialGroup listItem = new Controls.GUI_ListItemSocialGroup(socialGroup.Meta.GroupID, socialGroup.Meta.Name);
                    ListView_SocialGroups.List_AddItem(listItem);
                    listItem.ContextMenu = ContextMenu_SocialGroup;
                    // An empty ThumbID skips both the map entry and the asset request, so the row
                    // has no thumbnail.
                    if (socialGroup.Meta.ThumbID != Guid.Empty)
                    {
                        lock (Lock_GroupThumbs)
                        {
                            // The entry is written before the request so OnGroupThumbnailReady can
                            // match the returned asset.
                            Lookup_GroupThumbs[socialGroup.Meta.GroupID] = socialGroup.Meta.ThumbID;
                        }
                        Manager.Assets.GetAsset<Common.Assets.Asset_Texture>(socialGroup.Meta.ThumbID, OnGroupThumbnailReady);
                    }

                    // Without JustJoined, for example for groups reported when the list is first
                    // filled, the row is added silently.
                    if (netFlags.JustJoined)
                    {
                        Manager.GUI.PopNotes.Create("You have successfully joined the group '" + socialGroup.Meta.Name + "'", UIGlobals.UITheme.ClipManager.ico_lrg_group);
                    }
                }
            }
            ListView_SocialGroups.List_Update();
        }

        /// <summary>
        /// An empty thumbID changes nothing. Otherwise the group's mapping is replaced or added and
        /// the new texture requested. After a replacement, a late callback for the old asset ID no
        /// longer matches the map, and the row keeps its current image until the new one loads.
        /// </summary>
        internal void UpdateGroupThumbnail(Guid groupID, Guid thumbID)
        {
            if (thumbID != Guid.Empty)
            {
                lock (Lock_GroupThumbs)
                {
                    if (Lookup_GroupThumbs.ContainsKey(groupID))
                    {
                        Lookup_GroupThumbs[groupID] = thumbID;
                    }
                    else
                    {
                        Lookup_GroupThumbs.Add(groupID, thumbID);
                    }
                }
                Manager.Assets.GetAsset<Common.Assets.Asset_Texture>(thumbID, OnGroupThumbnailReady);
            }
        }
    }

    /// <summary>
    /// Holds one friend's state as the friends manager reports it to OnFriendStatusChange.
    /// FriendUserInfo stays null until something assigns it.
    /// </summary>
    internal class FriendInfo
    {
        internal Guid FriendID;
        internal Common.Network.Packets.Net_UserData FriendUserInfo;
        internal bool LoginBlockAlerts;
        internal bool IsOnline;

        /// <summary>
        /// Falls back to "Unknown" while FriendUserInfo is null, which is also the name a new row
        /// gets in that case.
        /// </summary>
        internal string GetName => FriendUserInfo != null ? FriendUserInfo.UserName : "Unknown";

        internal FriendInfo(Guid UserID, bool isOnline, bool blockAlerts)
        {
            FriendID = UserID;
            IsOnline = isOnline;
            LoginBlockAlerts = blockAlerts;
        }
    }

    /// <summary>
    /// Wraps an incoming friend request packet. UserData starts null and can be filled in later,
    /// while Request is fixed at construction.
    /// </summary>
    internal class FriendRequest
    {
        internal Common.Network.Packets.Net_FriendRequest Request { get; private set; }
        internal Common.Network.Packets.Net_UserData UserData { get; set; }

        internal FriendRequest(Common.Network.Packets.Net_FriendRequest pRequest)
        {
            Request = pRequest;
            UserData = null;
        }
    }
}
