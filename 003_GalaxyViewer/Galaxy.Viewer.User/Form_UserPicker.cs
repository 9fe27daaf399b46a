/*
 * Shows a modal list of users to pick from and keeps the chosen user's data in SelectedUser for
 * whoever handles the close event. Create_Controls fills the list in two passes: online friends
 * sorted by name, then remote avatars on the current planet that are not friends. Each user with a
 * thumbnail gets an entry in ThumbLookup and starts a texture request, and OnThumbnailReady later
 * uses that map to place the image on the matching list item. Select or Cancel sets SelectedUser
 * and then closes the window through Window_CloseRequest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galaxy.Common.Assets;
using Galaxy.Common.Network.Packets;
using Galaxy.Common.Utils;
using Galaxy.Viewer.Friends;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.GUI.Controls;

namespace Galaxy.Viewer.User
{
    /// <summary>
    /// Modal, single-instance window with a fixed size; the caller passes the handler that runs
    /// when it closes.
    /// </summary>
    class Form_UserPicker : UIWindow
    {
        internal static string form_name = "UserPicker";
        internal Net_UserData SelectedUser;
        GUI_ListView ListUsers;
        /// <summary>
        /// Maps a user ID to that user's thumbnail asset ID, so that an arriving texture can be
        /// traced back to its list row.
        /// </summary>
        readonly Dictionary<Guid, Guid> ThumbLookup;
        /// <summary>
        /// Both Create_Controls and OnThumbnailReady take this lock before touching ThumbLookup.
        /// </summary>
        readonly object Lock_Thumbs;


        internal Form_UserPicker(Delegate_ControlEvent onCloseEvent) : base(true)
        {
            cName = form_name;
            cText = "Select User";
            WinShowTitleBar = WinSingleInstance = true;
            WinCanResize = false;
            WinZType = GUI_WinZType.win_modal;
            cWidth = 350;
            cHeight = 370;
            // Places the window 50 px above the bottom edge; on a 1080 px screen the top is 1080 -
            // 370 - 50 = 660.
            cTop = UIGlobals.ScreenHeight - cHeight - 50;
            cLeft = 10;


            ThumbLookup = new Dictionary<Guid, Guid>();
            Lock_Thumbs = new object();
            Create_Controls();
            CalculateRenderArea(true);
            RenderTiles_Generate();
            Event_OnCloseRequest = onCloseEvent;
        }


        void Create_Controls()
        {
            ListUsers = new GUI_ListView(true);
            ListUsers.SetAnchorLeftRight(10, 10);
            // The 50 px bottom margin leaves room for the 32 px buttons anchored 10 px from the
            // bottom.
            ListUsers.SetAnchorTopBottom(10, 50);

            GUI_Button cancelBtn = new GUI_Button("Cancel", ButtonType.standard, ButtonEvent_Cancel);
            GUI_Button selectBtn = new GUI_Button("Select", ButtonType.standard, ButtonEvent_Select);
            cancelBtn.SetAnchorRight(10, 100);   // Setting right/bottom coords... -ve to pos
            cancelBtn.SetAnchorBottom(10, 32);
            // Select sits at a right offset of 110, so it lines up beside the 100 px wide Cancel
            // button at offset 10.
            selectBtn.SetAnchorRight(110, 100);  // Setting right/bottom coords... -ve to pos
            selectBtn.SetAnchorBottom(10, 32);

            GUI_Label infoTxt = new GUI_Label("You have no friends online\nand there are no users nearby");
            infoTxt.SetAnchorLeftRight(0, 0);
            infoTxt.SetAnchorTop(75, 64);
            infoTxt.cTextHAlign = UICHorizontalAlign.Centre;

            Controls_AddChild(ListUsers);
            Controls_AddChild(cancelBtn);
            Controls_AddChild(selectBtn);
            Controls_AddChild(infoTxt);

            int order = 0;
            // Friends are added in name order, so the zero-padded counter below records that
            // order: 0000, 0001 and so on.
            var friends = Manager.Friends.FriendsList.Values.OrderBy(o => o.GetName);
            foreach (FriendInfo friend in friends)
                if (friend.IsOnline)
                {
                    GUI_ListItemUser item = new GUI_ListItemUser(friend.FriendID, false)
                    {
                        ListItemTag = friend.FriendUserInfo,
                        ListSortTag = order.ToString("0000")
                    };
                    order++;   // Used to maintain order over time...

                    ListUsers.List_AddItem(item);
                    item.SetName(friend.FriendUserInfo.UserName, friend.IsOnline);
                    if (friend.FriendUserInfo.ImgThumbID != Guid.Empty)
                    {
                        lock (Lock_Thumbs)
                            ThumbLookup.Add(friend.FriendID, friend.FriendUserInfo.ImgThumbID);
                        Manager.Assets.GetAsset<Asset_Texture>(friend.FriendUserInfo.ImgThumbID, OnThumbnailReady);
                    }
                }

            var remotes = Manager.Scene.CurrentPlanet.GetRemoteAvatars();
            var playerPos = Manager.Avatar.PlayerAvatar.AvatarPositionS;
            // Friends are skipped here so that a friend standing nearby does not get a second row.
            foreach (var remote in remotes)
                if (!Manager.Friends.FriendsList.ContainsKey(remote.UserID))
                {
                    // Squared distance, formatted to at least four digits: 12.6 becomes "0013" and
                    // 15000 stays "15000".
                    double dist = DVector3.DistanceSquared(playerPos, remote.AvatarPositionS);
                    GUI_ListItemUser item = new GUI_ListItemUser(remote.UserID, false)
                    {
                        ListItemTag = remote.UserAccountInfo,
                        ListSortTag = dist.ToString("0000")
                    };
                    ListUsers.List_AddItem(item);
                    item.SetName(remote.UserAccountInfo.UserName, true);
                    if (remote.UserAccountInfo.ImgThumbID != Guid.Empty)
                    {
                        lock (Lock_Thumbs)
                            ThumbLookup.Add(remote.UserAccountInfo.UserID, remote.UserAccountInfo.ImgThumbID);
                        Manager.Assets.GetAsset<Asset_Texture>(remote.UserAccountInfo.ImgThumbID, OnThumbnailReady);
                    }
                }

            ListUsers.List_Update();
            // The "no friends online" note shows only when neither pass added an item.
            infoTxt.cVisible = (ListUsers.ListItems.Count == 0);
        }


        /// <summary>
        /// Closes the form through the GUI manager and then lets the base window finish its own
        /// close handling.
        /// </summary>
        public override void Window_CloseRequest(IUIControl source)
        {
            Manager.GUI.Form_Close(this);
            base.Window_CloseRequest(this);
        }


        void UserInfoReady(BaseTaskEventArgs e)
        {
            SelectedUser = e.RequestObject as Net_UserData;
        }
        /// <summary>
        /// Looks for lookup entries whose thumbnail ID matches the arriving texture, then for the
        /// list item whose ListItemRef is that user. The return stops the whole search once the
        /// first matching item has its image.
        /// </summary>
        void OnThumbnailReady(BaseTaskEventArgs e)
        {
            Asset_Texture tex = e.RequestObject as Asset_Texture;
            lock (Lock_Thumbs)
                foreach (var kvp in ThumbLookup)
                    if (kvp.Value == tex.GetAssetID)
                    {
                        foreach (GUI_ListItemUser li in ListUsers.ListItems.Values)
                            if (li.ListItemRef == kvp.Key)
                            {
                                li.SetThumbnailImage(tex.GetTexture);
                                return;
                            }
                    }
        }


        /// <summary>
        /// Takes the tag of the selected item; if several are selected, the last one visited wins.
        /// If none is selected, SelectedUser keeps its current value.
        /// </summary>
        void ButtonEvent_Select(IUIControl source)
        {
            foreach (var item in ListUsers.ListItems.Values)
                if (item.cSelected)
                {
                    SelectedUser = item.ListItemTag as Net_UserData;
                }

            Window_CloseRequest(this);
        }
        void ButtonEvent_Cancel(IUIControl source)
        {
            SelectedUser = null;
            Window_CloseRequest(this);
        }
    }
}
