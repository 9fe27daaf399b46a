/*
 * Search window that sends a name search for people, planets or groups and lists the results that
 * come back. The selected tab sets the kind of search: each tab's panel carries a search-type
 * byte, OnPanelSelected copies it into CurrentDisplay, and Button_Search uses that value to pick
 * which manager sends the request. While a request is pending the window is disabled and holds a
 * wait-cursor token. The matching Results_ method, called from outside when the reply arrives,
 * fills its list, removes the token and re-enables the window. People results also start thumbnail
 * loads, and ThumbLookup lets OnThumbnailReady trace each loaded texture back to its list row.
 */
using Galaxy.Common.Assets;
using Galaxy.Common.Network.Packets;
using Galaxy.Common.Utils;
using Galaxy.Viewer.Economy;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.GUI.Controls;
using Galaxy.Viewer.User;
using System;
using System.Collections.Generic;

namespace Galaxy.Viewer.Search
{
    internal class Form_Search : UIWindow
    {
        /// <summary>
        /// Key under which this window is registered; Manager_Search uses it to find the open
        /// instance when search replies arrive.
        /// </summary>
        internal static string form_name = "frmSearch";

        // Controls
        GUI_TabPanelGroup TabPanelGroup;
        GUI_TextBox Text_Search;
        GUI_ListView List_People;
        GUI_ListView List_Planets;
        GUI_ListView List_Places;
        GUI_ListView List_SocialGroups;
        GUI_ListView List_SocialEvents;
        /// <summary>
        /// Caption shown in an empty result list; {0} receives the current search box text.
        /// </summary>
        readonly string NoResultTemplate;

        // Context Menus
        GUI_ContextMenu ContextMenu_Person;
        GUI_ContextMenu ContextMenu_Planet;
        GUI_ContextMenu ContextMenu_SocialGroup;

        /// <summary>
        /// Search kind of the visible tab, which decides the request Button_Search sends;
        /// OnPanelSelected keeps it in step with the tab.
        /// </summary>
        Enum_SearchType CurrentDisplay;
        /// <summary>
        /// Wait-cursor token of the pending search. Only the latest one is held, and every Results_
        /// method removes it.
        /// </summary>
        Guid WaitToken;
        /// <summary>
        /// Maps a result user's ID to the asset ID of that user's thumbnail, so a loaded texture
        /// can be matched back to a row. It is cleared and rebuilt on every people result.
        /// </summary>
        readonly Dictionary<Guid, Guid> ThumbLookup;    // Access via Lock_Thumbs;
        readonly object Lock_Thumbs;

        internal Form_Search() : base(true)
        {
            cName = form_name;
            cText = "Search";

            cWidth = 700;
            cHeight = 500;
            // Centres the window, e.g. with a screen half-height of 540 the top is 540 - 500/2 =
            // 290.
            cTop = UIGlobals.ScreenHalfHeight - (cHeight / 2);
            cLeft = UIGlobals.ScreenHalfWidth - (cWidth / 2);
            cMinHeight = 450;
            cMinWidth = 300;
            WinCanResize = WinSingleInstance = WinShowTitleBar = true;
            WinZType = GUI_WinZType.win_general;

            NoResultTemplate = "No Results Found For '{0}'";
            Create_Controls();
            CreateContextMenus();
            CalculateRenderArea(true);
            RenderTiles_Generate();

            ThumbLookup = new Dictionary<Guid, Guid>();
            Lock_Thumbs = new object();

            // The window starts hidden; Manager_Search makes it visible when a result arrives.
            cVisible = false;
        }

        #region UI Controls

        void Create_Controls()
        {
            // TabPanel Group
            TabPanelGroup = new GUI_TabPanelGroup(75, 20, 20, 0);
            // Each panel's OptionEnum is set by its PopulatePanel_ method, and this handler reads
            // it back when a tab is chosen.
            TabPanelGroup.Event_PanelSelected += OnPanelSelected;
            Controls_AddChild(TabPanelGroup);

            GUI_Panel panel_people = TabPanelGroup.CreateNewPanel("People", 0, UIGlobals.UITheme.ClipManager.ico_lrg_friend);
            GUI_Panel panel_planets = TabPanelGroup.CreateNewPanel("Planets", 0, UIGlobals.UITheme.ClipManager.ico_lrg_global);
            GUI_Panel panel_places = TabPanelGroup.CreateNewPanel("Places", 0, UIGlobals.UITheme.ClipManager.ico_lrg_landmark);
            GUI_Panel panel_groups = TabPanelGroup.CreateNewPanel("Groups", 0, UIGlobals.UITheme.ClipManager.ico_lrg_group);
            GUI_Panel panel_events = TabPanelGroup.CreateNewPanel("Events", 0, UIGlobals.UITheme.ClipManager.ico_lrg_debug);

            PopulatePanel_People(panel_people);
            PopulatePanel_Planets(panel_planets);
            PopulatePanel_Places(panel_places);
            PopulatePanel_SocialGroups(panel_groups);
            PopulatePanel_SocialEvents(panel_events);

            // People is shown first, so CurrentDisplay must start as People to match the visible
            // tab until the user switches tabs.
            TabPanelGroup.SetPanelVisible(panel_people.cIndex);
            CurrentDisplay = Enum_SearchType.People;

            // Buttons
            GUI_Button button_search = new GUI_Button("Search", ButtonType.standard, Button_Search);
            button_search.SetAnchorRight(10, 100);
            button_search.SetAnchorBottom(10, 32);

            GUI_Button button_close = new GUI_Button("Close", ButtonType.standard, Window_CloseRequest);
            button_close.SetAnchorRight(120, 100);
            button_close.SetAnchorBottom(10, 32);

            Controls_AddChild(button_search);
            Controls_AddChild(button_close);

            // Search textbox
            Text_Search = new GUI_TextBox();
            Text_Search.SetAnchorTop(20, 20);
            Text_Search.SetAnchorLeftRight(95, 20);
            Text_Search.PlaceholderText = "Search...";
            // Pressing Return in the box runs the same handler as the Search button.
            Text_Search.Event_OnReturn += Button_Search;
            Controls_AddChild(Text_Search);
        }

        void CreateContextMenus()
        {
            ContextMenu_Person = new GUI_ContextMenu();
            ContextMenu_Planet = new GUI_ContextMenu();
            ContextMenu_SocialGroup = new GUI_ContextMenu();

            // Add to master context menu list
            Manager.GUI.ContextMenu_Add(ContextMenu_Person);
            Manager.GUI.ContextMenu_Add(ContextMenu_Planet);
            Manager.GUI.ContextMenu_Add(ContextMenu_SocialGroup);

            // People
            GUI_MenuItem menu_pm = new GUI_MenuItem("Private Message", UIGlobals.UITheme.ClipManager.ico_mail, MenuEvent_SendPM);
            GUI_MenuItem menu_addfriend = new GUI_MenuItem("Add Friend", UIGlobals.UITheme.ClipManager.ico_friend_add, MenuEvent_AddFriend);
            GUI_MenuItem menu_profile = new GUI_MenuItem("User Profile", UIGlobals.UITheme.ClipManager.ico_profile, MenuEvent_ShowProfile);
            GUI_MenuItem menu_pay = new GUI_MenuItem("Pay", UIGlobals.UITheme.ClipManager.ico_economy, MenuEvent_PayUser);

            ContextMenu_Person.Controls_AddChild(menu_pm);
            ContextMenu_Person.Controls_AddChild(menu_addfriend);
            ContextMenu_Person.Controls_AddChild(menu_profile);
            ContextMenu_Person.Controls_AddChild(menu_pay);

            // Planets
            GUI_MenuItem menu_planetinfo = new GUI_MenuItem("Planet Info", UIGlobals.UITheme.ClipManager.ico_globe, MenuEvent_ShowPlanetInfo);
            ContextMenu_Planet.Controls_AddChild(menu_planetinfo);

            // Groups
            GUI_MenuItem menu_groupinfo = new GUI_MenuItem("Group Info", UIGlobals.UITheme.ClipManager.ico_group, MenuEvent_ShowGroupInfo);
            ContextMenu_SocialGroup.Controls_AddChild(menu_groupinfo);

            ContextMenu_Person.FinalizeMenuBuild();
            ContextMenu_Planet.FinalizeMenuBuild();
            ContextMenu_SocialGroup.FinalizeMenuBuild();
        }

        /// <summary>
        /// Each PopulatePanel_ method adds one list view to its tab and tags the panel with the
        /// search type that OnPanelSelected casts back. The five methods differ only in the list
        /// field they fill and the type they set.
        /// </summary>
        void PopulatePanel_People(GUI_Panel panel)
        {
            List_People = new GUI_ListView(true);
            List_People.SetAnchorTopBottom(40, 30);
            List_People.SetAnchorLeftRight(5, 15);
            panel.OptionEnum = (byte)Enum_SearchType.People;
            panel.Controls_AddChild(List_People);
        }

        void PopulatePanel_Planets(GUI_Panel panel)
        {
            List_Planets = new GUI_ListView(true);
            List_Planets.SetAnchorTopBottom(40, 30);
            List_Planets.SetAnchorLeftRight(5, 15);
            panel.OptionEnum = (byte)Enum_SearchType.Planets;
            panel.Controls_AddChild(List_Planets);
        }

        void PopulatePanel_Places(GUI_Panel panel)
        {
            List_Places = new GUI_ListView(true);
            List_Places.SetAnchorTopBottom(40, 30);
            List_Places.SetAnchorLeftRight(5, 15);
            panel.OptionEnum = (byte)Enum_SearchType.Places;
            panel.Controls_AddChild(List_Places);
        }

        void PopulatePanel_SocialGroups(GUI_Panel panel)
        {
            List_SocialGroups = new GUI_ListView(true);
            List_SocialGroups.SetAnchorTopBottom(40, 30);
            List_SocialGroups.SetAnchorLeftRight(5, 15);
            panel.OptionEnum = (byte)Enum_SearchType.SocialGroups;
            panel.Controls_AddChild(List_SocialGroups);
        }

        void PopulatePanel_SocialEvents(GUI_Panel panel)
        {
            List_SocialEvents = new GUI_ListView(true);
            List_SocialEvents.SetAnchorTopBottom(40, 30);
            List_SocialEvents.SetAnchorLeftRight(5, 15);
            panel.OptionEnum = (byte)Enum_SearchType.SocialEvents;
            panel.Controls_AddChild(List_SocialEvents);
        }

        /// <summary>
        /// The source is the newly selected panel, and its OptionEnum byte is cast back to the
        /// search type.
        /// </summary>
        void OnPanelSelected(IUIControl source)
        {
            GUI_Panel panel = source as GUI_Panel;
            CurrentDisplay = (Enum_SearchType)panel.OptionEnum;
        }

        #endregion

        #region UI Events

        void Button_Search(IUIControl source)
        {
            // The text is trimmed before the length check, so padding does not count: "  abc "
            // becomes "abc" (3 characters) and is rejected, while "abcd" is accepted.
            string search = Text_Search.cText.Trim();

            if (search.Length < 4)
            {
                Form_MessageBox msg = new Form_MessageBox("Search", "Search term must be longer than 3 characters",
                   Enum_MsgBoxButtons.OkOnly, null);
                msg.Show();
                return;
            }

            // The window stays disabled with a wait cursor until a Results_ method restores both.
            cEnabled = false;
            WaitToken = Manager.GUI.Cursors.AddWaitCursorToken();

            switch (CurrentDisplay)
            {
                case Enum_SearchType.People:
                    Manager.Users.Search_Users(search);
                    break;

                case Enum_SearchType.SocialGroups:
                    Manager.SocialGroups.SearchByName(search);
                    break;

                case Enum_SearchType.Planets:
                    Manager.Universe.Search_Planet(search);
                    break;

                // Events and Places (which has no case of its own and falls to default) send no
                // request, so the wait state is undone at once.
                case Enum_SearchType.SocialEvents:
                default:
                    Manager.GUI.Cursors.RemoveWaitCursorToken(WaitToken);
                    cEnabled = true;
                    break;
            }
        }

        /// <summary>
        /// Closing only hides the window, so the single instance and its lists stay in place for
        /// later results.
        /// </summary>
        public override void Window_CloseRequest(IUIControl source)
        {
            cVisible = false;
        }

        #endregion

        #region Results

        /// <summary>
        /// Handles a people reply. It rebuilds the list, gives each row the person menu and a
        /// double-click that opens the profile, and requests a thumbnail for every user that has a
        /// non-empty thumbnail ID.
        /// </summary>
        internal void Results_People(Net_UserData[] results)
        {
            ThumbLookup.Clear();
            List_People.List_Clear();

            foreach (Net_UserData userdata in results)
            {
                GUI_ListItemUser listitem = new GUI_ListItemUser(userdata.UserID, false);
                List_People.List_AddItem(listitem, false);

                listitem.SetName(userdata.UserName,false);
                listitem.ContextMenu = ContextMenu_Person;
                listitem.Event_OnDoubleClick = MenuEvent_ShowProfile;

                // Load Thumbnail if possible
                if (userdata.ImgThumbID != Guid.Empty)
                {
                    // The mapping is stored before the asset request so that OnThumbnailReady can
                    // find it when the texture arrives; Lock_Thumbs guards ThumbLookup against
                    // that callback.
                    lock (Lock_Thumbs)
                    {
                        ThumbLookup.Add(userdata.UserID, userdata.ImgThumbID);
                    }

                    Manager.Assets.GetAsset<Asset_Texture>(userdata.ImgThumbID, OnThumbnailReady);
                }
            }

            // With no results the list shows, for example, "No Results Found For 'mars'".
            // Otherwise the caption is cleared so that an earlier one does not linger.
            if (results.Length == 0)
            {
                List_People.SetEmptyListCaption = string.Format(NoResultTemplate, Text_Search.cText);
            }
            else
            {
                List_People.SetEmptyListCaption = string.Empty;
            }

            List_People.List_Update();

            // Ends the pending-search state that Button_Search started.
            Manager.GUI.Cursors.RemoveWaitCursorToken(WaitToken);
            cEnabled = true;
        }

        /// <summary>
        /// Callback for a loaded thumbnail. It finds the user whose thumbnail ID equals the asset's
        /// ID, then the people row whose ListItemRef is that user, sets that row's image and stops
        /// at the first match. It runs under Lock_Thumbs, since Results_People writes the same map.
        /// </summary>
        void OnThumbnailReady(BaseTaskEventArgs e)
        {
            Asset_Texture asset = e.RequestObject as Asset_Texture;

            lock (Lock_Thumbs)
            {
                foreach (KeyValuePair<Guid, Guid> pair in ThumbLookup)
                {
                    if (pair.Value == asset.GetAssetID)
                    {
                        foreach (GUI_ListItemUser user_listitem in List_People.ListItems.Values)
                        {
                            if (user_listitem.ListItemRef == pair.Key)
                            {
                                user_listitem.SetThumbnailImage(asset.GetTexture);
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as Results_People for planets, without thumbnails; each row gets the planet
        /// menu and a double-click that shows planet info.
        /// </summary>
        internal void Results_Planets(Net_PlanetSearchResult[] results)
        {
            List_Planets.List_Clear();

            foreach (Net_PlanetSearchResult planetdata in results)
            {
                GUI_ListItemPlanet listitem = new GUI_ListItemPlanet(planetdata.ID, planetdata.Name, planetdata.Online);
                List_Planets.List_AddItem(listitem, false);

                listitem.ContextMenu = ContextMenu_Planet;
                listitem.Event_OnDoubleClick = MenuEvent_ShowPlanetInfo;
            }

            if (results.Length == 0)
            {
                List_Planets.SetEmptyListCaption = string.Format(NoResultTemplate, Text_Search.cText);
            }
            else
            {
                List_Planets.SetEmptyListCaption = string.Empty;
            }

            List_Planets.List_Update();
            Manager.GUI.Cursors.RemoveWaitCursorToken(WaitToken);
            cEnabled = true;
        }

        /// <summary>
        /// Group rows get only the group context menu; no double-click action is set.
        /// </summary>
        internal void Results_SocialGroups(Net_SocialGroup[] results)
        {
            List_SocialGroups.List_Clear();

            foreach (Net_SocialGroup grpdata in results)
            {
                GUI_ListItemSocialGroup listitem = new GUI_ListItemSocialGroup(grpdata.GroupID, grpdata.Name);
                List_SocialGroups.List_AddItem(listitem, false);

                listitem.ContextMenu = ContextMenu_SocialGroup;
            }

            if (results.Length == 0)
            {
                List_SocialGroups.SetEmptyListCaption = string.Format(NoResultTemplate, Text_Search.cText);
            }
            else
            {
                List_SocialGroups.SetEmptyListCaption = string.Empty;
            }

            List_SocialGroups.List_Update();
            Manager.GUI.Cursors.RemoveWaitCursorToken(WaitToken);
            cEnabled = true;
        }

        #endregion

        #region ContextMenu Events

        /// <summary>
        /// Fetches the user's data first; the private message is started in OnSendPMReady with the
        /// returned ID and name.
        /// </summary>
        void MenuEvent_SendPM(IUIControl source)
        {
            GUI_ListItemUser listitem = source as GUI_ListItemUser;
            Manager.Users.RequestUserInfo(listitem.ListItemRef, OnSendPMReady);
        }

        void MenuEvent_AddFriend(IUIControl source)
        {
            GUI_ListItemUser listitem = source as GUI_ListItemUser;
            Manager.Friends.FriendRequest_Initiate(listitem.ListItemRef);
        }

        /// <summary>
        /// Also serves as the double-click action on people rows.
        /// </summary>
        void MenuEvent_ShowProfile(IUIControl source)
        {
            GUI_ListItemUser listitem = source as GUI_ListItemUser;
            Manager.GUI.Form_Open(new Form_UserProfile(listitem.ListItemRef));
        }

        void MenuEvent_PayUser(IUIControl source)
        {
            GUI_ListItemUser listitem = source as GUI_ListItemUser;
            Manager.GUI.Form_Open(new Form_PayUser(listitem.ListItemRef));
        }

        /// <summary>
        /// Planet rows carry the planet ID in ListItemRef, which is passed on to the universe
        /// manager.
        /// </summary>
        void MenuEvent_ShowPlanetInfo(IUIControl source)
        {
            GUI_ListItemPlanet listitem = source as GUI_ListItemPlanet;
            Manager.Universe.DisplayPlanetInfo(listitem.ListItemRef);
        }

        void MenuEvent_ShowGroupInfo(IUIControl source)
        {
            Manager.GUI.PopNotes.Create("Method Not Implemented", UIGlobals.UITheme.ClipManager.ico_lrg_debug);
        }

        /// <summary>
        /// Completion of the user info request made by MenuEvent_SendPM; the user data arrives in
        /// RequestObject.
        /// </summary>
        void OnSendPMReady(BaseTaskEventArgs e)
        {
            Net_UserData userdata = e.RequestObject as Net_UserData;
            Manager.Messenger.StartNewPM(userdata.UserID, userdata.UserName);
        }

        #endregion
    }
}
