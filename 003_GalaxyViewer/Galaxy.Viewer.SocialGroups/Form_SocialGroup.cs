/*
 * Builds a tabbed window that shows one of the user's social groups, lets owners edit its
 * description, rating, open-join flag and picture, and lets membership admins invite and kick
 * members. The constructor looks the group up, records whether the user holds the membership-admin
 * power and takes a wait-cursor token. OnWindowOpen fills the General tab and requests the
 * creator's name, the group picture and the member list. The member-list reply fills the Members
 * tab and calls EnableFormControls(true), which releases the token and unlocks controls according
 * to the user's powers. Apply sends an update only when an edited value differs from the stored
 * metadata, and its callback either closes the window or re-enables it.
 */
using System;
using System.Collections.Generic;
using Galaxy.Common.Assets;
using Galaxy.Common.Network.Packets;
using Galaxy.Common.Utils;
using Galaxy.Viewer.Assets;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.GUI.Controls;

namespace Galaxy.Viewer.SocialGroups {

    /// <summary>
    /// The window name includes the group ID, so each group's window has a distinct name.
    /// </summary>
    internal class Form_SocialGroup : UIWindow {

        /// <summary>
        /// Looked up once in the constructor; when null, the form stays disabled and OnWindowOpen
        /// makes no requests.
        /// </summary>
        private readonly SocialGroup SGroup;
        /// <summary>
        /// Busy-cursor token; Apply replaces it with a new one before each update, because the
        /// first one has already been released by then.
        /// </summary>
        private Guid WaitToken;
        /// <summary>
        /// The picture the group will have after Apply. It starts as the stored image and is
        /// replaced by a texture dropped from the inventory. Apply compares it with the stored ID
        /// to detect a change.
        /// </summary>
        private Guid FinalImageID;
        /// <summary>
        /// The texture asset for FinalImageID; OnTextureReady compares reply IDs against it, so
        /// only the latest requested texture is shown.
        /// </summary>
        private Asset_Texture TexGroup;
        /// <summary>
        /// Set by DisplayRolePowers; while true, OnCheckChange_RolePowers refuses to toggle any
        /// power checkbox.
        /// </summary>
        private bool DisplayRoleIsOwner;
        /// <summary>
        /// False when the group was not found, so Invite, Kick and role editing stay off.
        /// </summary>
        private readonly bool UserHasMemberAdmin;
        internal static string form_name = "SGroupEd";

        private GUI_TabPanelGroup TabPanelGroup;
        private GUI_ImageBox UI_ImageBox;
        private GUI_TextBox UI_GroupName;
        private GUI_TextBox UI_CreatedDate;
        private GUI_TextBox UI_CreatedBy;
        private GUI_ComboSelect UI_Rating;
        private GUI_CheckBox UI_PublicJoin;
        private GUI_TextMultiEdit UI_Description;

        private GUI_ListView ListView_Members;

        private GUI_TextBox UI_RoleTitle;
        /// <summary>
        /// Each checkbox is keyed by its power, so DisplayRolePowers can test the same key on the
        /// displayed role.
        /// </summary>
        private Dictionary<Enum_SocialGroupPowers, GUI_CheckBox> PowerCheckBoxes;
        private GUI_Button Button_Save;

        private GUI_Button UI_Invite;
        private GUI_Button UI_Kick;

        internal Form_SocialGroup(Guid groupID) : base(true) {
            SGroup = Manager.SocialGroups.GetMyGroup(groupID);
            UserHasMemberAdmin = SGroup != null && SGroup.CheckPowers(Enum_SocialGroupPowers.Admin_Members);
            // Released by EnableFormControls(true), by the null-group branch of OnWindowOpen, by
            // UpdateGroupResult or on close.
            WaitToken = Manager.GUI.Cursors.AddWaitCursorToken();

            // The "N" format gives 32 hex digits without hyphens, so each group ID yields its own
            // window name.
            cName = form_name + groupID.ToString("N");
            cText = "Social Group Info";
            cWidth = 700;
            cHeight = 500;
            // Centres the window; for example, a screen half-height of 384 gives a top of 384 -
            // 250 = 134.
            cTop = UIGlobals.ScreenHalfHeight - (cHeight / 2);
            cLeft = UIGlobals.ScreenHalfWidth - (cWidth / 2);
            WinShowTitleBar = true;
            WinSingleInstance = true;

            Create_Controls();
            CalculateRenderArea(true);
            RenderTiles_Generate();
        }

        private void Create_Controls() {
            TabPanelGroup = new GUI_TabPanelGroup(75, 20, 20, 0);
            Controls_AddChild(TabPanelGroup);
            GUI_Panel panelGeneral = TabPanelGroup.CreateNewPanel("General", 0, UIGlobals.UITheme.ClipManager.ico_lrg_group);
            GUI_Panel panelMembers = TabPanelGroup.CreateNewPanel("Members", 0, UIGlobals.UITheme.ClipManager.ico_lrg_group);
            GUI_Panel panelRoles = TabPanelGroup.CreateNewPanel("Roles", 0, UIGlobals.UITheme.ClipManager.ico_lrg_group);
            GUI_Panel panelNotices = TabPanelGroup.CreateNewPanel("Notices", 0, UIGlobals.UITheme.ClipManager.ico_lrg_group);
            PopulatePanel_General(panelGeneral);
            PopulatePanel_Members(panelMembers);
            PopulatePanel_Roles(panelRoles);
            PopulatePanel_Notices(panelNotices);
            // The General tab is the one visible when the window opens.
            TabPanelGroup.SetPanelVisible(panelGeneral.cIndex);

            Button_Save = new GUI_Button("Apply", ButtonType.standard, Button_Apply);
            Button_Save.SetAnchorRight(10, 100);
            Button_Save.SetAnchorBottom(10, 32);
            // Apply starts disabled and is unlocked by EnableFormControls only for group owners.
            Button_Save.cEnabled = false;
            GUI_Button Button_Close = new GUI_Button("Close", ButtonType.standard, Window_CloseRequest);
            Button_Close.SetAnchorRight(120, 100);
            Button_Close.SetAnchorBottom(10, 32);

            Controls_AddChild(Button_Save);
            Controls_AddChild(Button_Close);
        }

        #region GENERAL TAB
        private void PopulatePanel_General(GUI_Panel panel) {
            int imageTileWidth = 250;
            // Integer division gives a 4:3 tile: 250 / 4 = 62, and 62 * 3 = 186, not 187.5.
            int imageTileHeight = (imageTileWidth / 4) * 3;
            Asset_Texture defaultTexture = Manager.Assets.GetAsset<Asset_Texture>(Manager.Assets.GetDefaultID.tex_profile_blank, Manager_Assets.PathData);
            UI_ImageBox = new GUI_ImageBox(defaultTexture.GetTexture, new Microsoft.Xna.Framework.Rectangle(0, 0, 256, 256), false, false);
            UI_ImageBox.SetAnchorDefault(10, 0, imageTileWidth, imageTileHeight);

            UI_Description = new GUI_TextMultiEdit(true);
            // The description fills the space under the image, from 206 down to 35 above the
            // bottom.
            UI_Description.SetAnchorTopBottom(imageTileHeight + 20, 35);
            UI_Description.SetAnchorLeftRight(10, 10);

            // The text fields start at 370, to the right of the image, which leaves room for the
            // labels generated beside them.
            int innerLeft = imageTileWidth + 120;
            int yPosition = 5;
            UI_GroupName = new GUI_TextBox() { ReadOnly = true };
            UI_GroupName.SetAnchorTop(yPosition, 32);
            UI_GroupName.SetAnchorLeftRight(innerLeft, 5);
            GUI_Label Label_GroupName = UI_GroupName.GenerateLabel("Name");
            // Each row moves down by the theme's tile size plus 5 pixels.
            yPosition += UIGlobals.UITheme.ClipManager.tile_size + 5;

            UI_CreatedDate = new GUI_TextBox() { ReadOnly = true };
            UI_CreatedDate.SetAnchorTop(yPosition, 32);
            UI_CreatedDate.SetAnchorLeftRight(innerLeft, 5);
            GUI_Label Label_CreatedDate = UI_CreatedDate.GenerateLabel("Created On");
            yPosition += UIGlobals.UITheme.ClipManager.tile_size + 5;

            UI_CreatedBy = new GUI_TextBox("Loading...") { ReadOnly = true };
            UI_CreatedBy.SetAnchorTop(yPosition, 32);
            UI_CreatedBy.SetAnchorLeftRight(innerLeft, 5);
            GUI_Label Label_CreatedBy = UI_CreatedBy.GenerateLabel("Created By");
            yPosition += UIGlobals.UITheme.ClipManager.tile_size + 5;

            UI_Rating = new GUI_ComboSelect();
            // The tab group's layout is computed first so the panel's absolute bounds are current.
            // The combo gets a fixed width from them; for example, a panel 650 wide gives 650 - 5
            // - 370 = 275.
            TabPanelGroup.CalculateRenderArea(true);
            int controlWidth = panel.cAbsRight - panel.cAbsLeft - 5 - innerLeft;
            UI_Rating.SetAnchorDefault(innerLeft, yPosition, controlWidth, 32);
            Manager.GUI.ComboMenu_Add(UI_Rating);
            yPosition += UIGlobals.UITheme.ClipManager.tile_size + 5;

            UI_PublicJoin = new GUI_CheckBox("Public Join", false, OnCheckChange_OpenJoin);
            UI_PublicJoin.SetAnchorDefault(imageTileWidth + 30, yPosition, -1, -1);

            panel.Controls_AddChild(UI_Description);
            panel.Controls_AddChild(UI_GroupName);
            panel.Controls_AddChild(UI_CreatedDate);
            panel.Controls_AddChild(UI_CreatedBy);
            panel.Controls_AddChild(Label_GroupName);
            panel.Controls_AddChild(Label_CreatedDate);
            panel.Controls_AddChild(Label_CreatedBy);
            panel.Controls_AddChild(UI_ImageBox);
            panel.Controls_AddChild(UI_Rating);
            panel.Controls_AddChild(UI_PublicJoin);

            GUI_MenuItem RatingAdult = new GUI_MenuItem("Rated Adult", UIGlobals.UITheme.ClipManager.ico_group, null);
            GUI_MenuItem RatingMature = new GUI_MenuItem("Rated Mature", UIGlobals.UITheme.ClipManager.ico_group, null);
            GUI_MenuItem RatingGeneral = new GUI_MenuItem("Rated General", UIGlobals.UITheme.ClipManager.ico_group, null);
            GUI_MenuItem RatingFamilies = new GUI_MenuItem("Rated Family", UIGlobals.UITheme.ClipManager.ico_group, null);
            UI_Rating.AddComboOption(RatingAdult, ComboChanged_GroupRating, false);
            UI_Rating.AddComboOption(RatingMature, ComboChanged_GroupRating, false);
            // General is preselected only as a placeholder; OnWindowOpen selects the stored
            // rating.
            UI_Rating.AddComboOption(RatingGeneral, ComboChanged_GroupRating, true);
            UI_Rating.AddComboOption(RatingFamilies, ComboChanged_GroupRating, false);
            // OptionEnum holds the rating's numeric value. Apply converts the selected option's
            // value to a byte for comparison, and OnWindowOpen passes the stored rating's numeric
            // value to SetSelected.
            RatingAdult.OptionEnum = Convert.ToInt32(Enum_SocialRating.Adult);
            RatingMature.OptionEnum = Convert.ToInt32(Enum_SocialRating.Mature);
            RatingGeneral.OptionEnum = Convert.ToInt32(Enum_SocialRating.General);
            RatingFamilies.OptionEnum = Convert.ToInt32(Enum_SocialRating.Family);
        }
        #endregion

        #region MEMBERS TAB
        private void PopulatePanel_Members(GUI_Panel panel) {
            ListView_Members = new GUI_ListView(true);
            ListView_Members.SetAnchorLeft(10, 300);
            ListView_Members.SetAnchorTopBottom(5, 5);
            panel.Controls_AddChild(ListView_Members);
            // This caption is shown until OnMembershipReturn adds the members.
            ListView_Members.SetEmptyListCaption = "Loading Members List...";

            UI_Invite = new GUI_Button("Invite New Member", ButtonType.standard, ButtonEvent_InviteMember);
            UI_Kick = new GUI_Button("Kick Selected Member", ButtonType.standard, ButtonEvent_KickMember);

            UI_Invite.SetAnchorLeft(320, 190);
            UI_Invite.SetAnchorTop(10, 32);
            // Invite and Kick stay disabled until the member list arrives, and then only
            // membership admins get them.
            UI_Invite.cEnabled = false;
            UI_Kick.SetAnchorLeft(320, 190);
            UI_Kick.SetAnchorTop(40, 32);
            UI_Kick.cEnabled = false;
            panel.Controls_AddChild(UI_Invite);
            panel.Controls_AddChild(UI_Kick);
        }
        #endregion

        #region ROLES TAB
        private void PopulatePanel_Roles(GUI_Panel panel) {
            // The role selector is only a local variable, because role choices reach
            // ComboChanged_SelectedRole through each item's OptionRef.
            GUI_ComboSelect UI_CategorySelect = new GUI_ComboSelect();
            UI_CategorySelect.SetAnchorDefault(20, 0, 300, 32);
            Manager.GUI.ComboMenu_Add(UI_CategorySelect);

            UI_RoleTitle = new GUI_TextBox();
            UI_RoleTitle.SetAnchorDefault(100, 45, 200, 32);
            GUI_Label Label_RoleTitle = UI_RoleTitle.GenerateLabel("Role Title");

            PowerCheckBoxes = new Dictionary<Enum_SocialGroupPowers, GUI_CheckBox>();
            PowerCheckBoxes[Enum_SocialGroupPowers.Admin_PlanetSettings] = new GUI_CheckBox("Planet Admin", false, OnCheckChange_RolePowers);
            PowerCheckBoxes[Enum_SocialGroupPowers.Admin_Build] = new GUI_CheckBox("Building Admin", false, OnCheckChange_RolePowers);
            PowerCheckBoxes[Enum_SocialGroupPowers.Admin_Members] = new GUI_CheckBox("Group Membership Admin", false, OnCheckChange_RolePowers);
            PowerCheckBoxes[Enum_SocialGroupPowers.Create_Build] = new GUI_CheckBox("Builder", false, OnCheckChange_RolePowers);
            PowerCheckBoxes[Enum_SocialGroupPowers.Social_BCaster] = new GUI_CheckBox("Broadcaster", false, OnCheckChange_RolePowers);
            int yPosition = 90;
            // The five checkboxes are placed 25 pixels apart, starting at y = 90 and ending at
            // 190.
            foreach (KeyValuePair<Enum_SocialGroupPowers, GUI_CheckBox> power in PowerCheckBoxes) {
                power.Value.SetAnchorDefault(20, yPosition, 200, 32);
                yPosition += 25;
                // RadioIndex carries the numeric value of the power the checkbox stands for.
                power.Value.RadioIndex = Convert.ToInt32(power.Key);
                panel.Controls_AddChild(power.Value);
            }
            panel.Controls_AddChild(UI_CategorySelect);
            panel.Controls_AddChild(Label_RoleTitle);
            panel.Controls_AddChild(UI_RoleTitle);

            // Without a group, the role list stays empty, but the layout controls are still added.
            if (SGroup == null) {
                return;
            }
            foreach (SocialGroupRole role in SGroup.GroupRoles.Values) {
                GUI_MenuItem SelectRole = new GUI_MenuItem(role.Title, UIGlobals.UITheme.ClipManager.ico_group, null);
                UI_CategorySelect.AddComboOption(SelectRole, ComboChanged_SelectedRole, false);
                // The role ID is stored on the item so ComboChanged_SelectedRole can look the role
                // up in GroupRoles.
                SelectRole.OptionRef = role.RoleID;
            }
        }
        #endregion

        #region NOTICES TAB
        private void PopulatePanel_Notices(GUI_Panel panel) {

        }
        #endregion

        /// <summary>
        /// Shows a role's title and powers. An owner role shows every power checked and locks the
        /// checkboxes through DisplayRoleIsOwner.
        /// </summary>
        private void DisplayRolePowers(SocialGroupRole role) {
            DisplayRoleIsOwner = role.CheckPowers(Enum_SocialGroupPowers.Role_Owner);
            UI_RoleTitle.cText = role.Title;
            // Only membership admins can edit the title.
            UI_RoleTitle.cEnabled = UserHasMemberAdmin;
            foreach (KeyValuePair<Enum_SocialGroupPowers, GUI_CheckBox> power in PowerCheckBoxes) {
                power.Value.cSelected = (DisplayRoleIsOwner || role.CheckPowers(power.Key));
            }
        }

        /// <summary>
        /// Uses two levels of access. The tabs, Apply and image dropping need the owner power,
        /// while Invite and Kick need the membership-admin power.
        /// </summary>
        private void EnableFormControls(bool isEnabled) {
            bool activateControls = isEnabled;
            // SGroup is only read when enabling, so the null-group path, which passes false, never
            // dereferences it.
            if (isEnabled && !SGroup.CheckPowers(Enum_SocialGroupPowers.Role_Owner)) {
                activateControls = false;
            }
            TabPanelGroup.cEnabled = activateControls;
            Button_Save.cEnabled = activateControls;
            UI_Invite.cEnabled = isEnabled && UserHasMemberAdmin;
            UI_Kick.cEnabled = isEnabled && UserHasMemberAdmin;

            if(activateControls) {
                UI_ImageBox.cDragType = Enum_DDType.Target;
            } else {
                UI_ImageBox.cDragType = Enum_DDType.None;
            }

            // Only enabling releases the token; disabling before an update keeps the busy cursor
            // until UpdateGroupResult runs.
            if (isEnabled) {
                Manager.GUI.Cursors.RemoveWaitCursorToken(WaitToken);
            }
        }

        public override void OnWindowOpen() {
            if (SGroup != null) {
                UI_GroupName.cText = SGroup.Meta.Name;
                UI_Description.cText = SGroup.Meta.Description;
                // The stored timestamp is converted to a date and shown in short date form.
                UI_CreatedDate.cText = GalaxyTimeStamp.Date_FromTimestamp(SGroup.Meta.Created).ToShortDateString();
                // The creator's name arrives asynchronously; until then the field shows
                // "Loading...".
                Manager.Users.RequestUserInfo(SGroup.Meta.CreatorID, OnUserInfoForCreator);

                UI_Rating.SetSelected(Convert.ToInt32(SGroup.Meta.Rating), false);
                UI_PublicJoin.cSelected = SGroup.Meta.OpenJoin;
                FinalImageID = SGroup.Meta.ImageID;
                // An empty image ID keeps the blank profile texture set in PopulatePanel_General.
                if (FinalImageID != Guid.Empty) {
                    TexGroup = Manager.Assets.GetAsset<Asset_Texture>(FinalImageID, OnTextureReady);
                }

                // The reply to this request is what unlocks the form, through OnMembershipReturn.
                Manager.SocialGroups.RequestMembershipList(SGroup.Meta.GroupID, OnMembershipReturn);
            }else {
                // With no group, everything stays disabled and the busy cursor is released at
                // once.
                EnableFormControls(false);
                Manager.GUI.Cursors.RemoveWaitCursorToken(WaitToken);
            }
        }

        private void OnUserInfoForCreator(BaseTaskEventArgs e) {
            Net_UserData userData = e.RequestObject as Net_UserData;
            // The name is applied only when the reply is for the group's creator.
            if (userData.UserID == SGroup.Meta.CreatorID) {
                UI_CreatedBy.cText = userData.UserName;
            }
        }

        private void OnTextureReady(BaseTaskEventArgs e) {
            // A reply for a texture that a later drop has replaced fails the ID test and is
            // ignored, and only a fully loaded texture is shown.
            if (e.TaskID == TexGroup.GetAssetID && TexGroup.GetState == Enum_AssetState.Loaded) {
                UI_ImageBox.SetTexture(TexGroup.GetTexture, false, false);
            }
        }

        public override void DragDrop_DropAction(IUIControl source, IUIControl target) {
            // Only inventory tree items dropped onto the image box count.
            if (source is GUI_TreeViewItem && target.cIndex == UI_ImageBox.cIndex) {
                GUI_TreeViewItem dragItem = source as GUI_TreeViewItem;
                Inventory.InventoryItem item = Manager.Inventory.GetInventoryEntity<Inventory.InventoryItem>(dragItem.GetItemRef);
                // Only texture items are accepted. The new picture stays local until Apply sends
                // FinalImageID.
                if (item != null && item.InvType == Enum_AssetType.Texture) {
                    FinalImageID = item.AssetID;
                    TexGroup = Manager.Assets.GetAsset<Asset_Texture>(FinalImageID, OnTextureReady);
                }
            }
        }

        public override void Window_CloseRequest(IUIControl source) {
            // Releasing the token here keeps the busy cursor from outliving the window if it
            // closes while a request is pending.
            Manager.GUI.Cursors.RemoveWaitCursorToken(WaitToken);
            Manager.GUI.Form_Close(this);
        }

        #region SERVER REQUEST RESULTS
        private void OnMembershipReturn(BaseTaskEventArgs e) {
            // The reply's arguments are not read; the rows are built from the group's GroupMembers
            // collection.
            foreach (SocialGroupMember member in SGroup.GroupMembers.Values) {
                member.ListItem = new GUI_ListItemUser(member.Membership.UserID, true);
                ListView_Members.List_AddItem(member.ListItem, false);
                // The tag links each row back to its member object.
                member.ListItem.ListItemTag = member;
                member.ListItem.SetName(member.UserName, member.Membership.Online);
            }
            ListView_Members.List_Update();
            EnableFormControls(true);
        }
        #endregion
        #region UI EVENTS
        private void ComboChanged_GroupRating(IUIControl source) {
        }
        private void OnCheckChange_OpenJoin(IUIControl source) {
            // The checkbox flips its own state on each click. Apply compares the result with the
            // stored OpenJoin.
            source.cSelected = !source.cSelected;
        }

        private void ButtonEvent_InviteMember(IUIControl source) {
            // The power is checked again at click time, not only when the button was enabled.
            if (SGroup.CheckPowers(Enum_SocialGroupPowers.Admin_Members)) {
                 SGroup.CreateUserInvitation();
            }
        }
        private void ButtonEvent_KickMember(IUIControl source) {
            GUI_ListItemUser ListItem = ListView_Members.SelectedItem as GUI_ListItemUser;
            if (SGroup.CheckPowers(Enum_SocialGroupPowers.Admin_Members) && ListItem != null) {
                // The row's ListSortTag supplies the name in the prompt, and the row itself
                // travels to MsgBox_KickConfirm as the passback object.
                Form_MessageBox kickBox = new Form_MessageBox("Kick Group Member", string.Format("Are you sure you want to remove {0} from the group?", ListItem.ListSortTag), Enum_MsgBoxButtons.YesNo, MsgBox_KickConfirm) {
                    SetPassbackObject = ListItem
                };
                kickBox.Show();
            }
        }

        private void MsgBox_KickConfirm(MessageBoxArgs e) {
            if (e.MessageBoxResult == Enum_MsgBoxResult.Yes) {
                GUI_ListItemUser ListItem = e.PassBackObject as GUI_ListItemUser;
                // The same ListItemRef identifies both the member to kick and the row to remove.
                SGroup.KickMember(ListItem.ListItemRef);
                ListView_Members.List_RemoveItem(ListItem.ListItemRef);
                ListView_Members.List_Update();
            }
        }

        private void ComboChanged_SelectedRole(IUIControl source) {
            GUI_MenuItem ChangeRole = source as GUI_MenuItem;
            // The role is looked up by the ID stored in OptionRef by PopulatePanel_Roles.
            DisplayRolePowers(SGroup.GroupRoles[ChangeRole.OptionRef]);
        }
        private void OnCheckChange_RolePowers(IUIControl source) {
            // A toggle is allowed only for membership admins and never on an owner role, so a
            // refused click leaves the box unchanged.
            if (UserHasMemberAdmin && !DisplayRoleIsOwner) {
                source.cSelected = !source.cSelected;
            }
        }
        /// <summary>
        /// A change in the description, rating or open-join flag sets sentMessage. The image is
        /// compared separately, and non-owners simply close the window.
        /// </summary>
        private void Button_Apply(IUIControl source) {
            bool sentMessage = false;
            if (UI_Description.cText != SGroup.Meta.Description) {
                sentMessage = true;
            }
            // For example, choosing "Rated General" yields the byte value of
            // Enum_SocialRating.General.
            byte rating = Convert.ToByte(UI_Rating.SelectedOption.OptionEnum);
            if (rating != SGroup.Meta.Rating) {
                sentMessage = true;
            }
            if (UI_PublicJoin.cSelected != SGroup.Meta.OpenJoin) {
                sentMessage = true;
            }
            if (SGroup.CheckPowers(Enum_SocialGroupPowers.Role_Owner)) {
                if (sentMessage || FinalImageID != SGroup.Meta.ImageID) {
                    // The form is locked while the update is in flight, and UpdateGroupResult
                    // unlocks or closes it.
                    WaitToken = Manager.GUI.Cursors.AddWaitCursorToken();
                    EnableFormControls(false);
                    // The dropped texture is passed along with its ID.
                    SGroup.UpdateMeta(UI_Description.cText, UI_PublicJoin.cSelected, rating, FinalImageID, UpdateGroupResult, TexGroup);
                }else {
                    // Nothing changed, so the window closes without sending anything.
                    Window_CloseRequest(null);
                }
            }else {
                Window_CloseRequest(null);
            }
        }

        /// <summary>
        /// The cursor is released first. On success the window closes; on failure the form is
        /// re-enabled so the user can retry.
        /// </summary>
        private void UpdateGroupResult(Guid callbackID, bool updateSuccess) {
            Manager.GUI.Cursors.RemoveWaitCursorToken(WaitToken);
            if (updateSuccess) {
                Window_CloseRequest(this);
            } else {
                EnableFormControls(true);
            }
        }
        #endregion
    }
}
