/*
 * Shows a user's profile and, for the signed-in user's own profile, lets them edit the about text
 * and set a profile picture. Loading runs as a chain of callbacks: OnWindowOpen requests the
 * account data, OnUserInfoReady then requests the profile, and OnUserProfileReady fills the text
 * and, when there is an image, requests the texture that OnTextureReady shows. A wait-cursor token
 * is added and the window is disabled in the constructor, and both are released only at the end of
 * that chain or on close. In edit mode, dropping a texture from the inventory tree onto the image
 * box replaces FinalImageID, and Save sends only the changes through Manager.Users.UpdateProfile.
 */
using System;
using Microsoft.Xna.Framework;
using Galaxy.Common.Assets;
using Galaxy.Common.Network.Packets;
using Galaxy.Common.Utils;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.GUI.Controls;
using Galaxy.Viewer.Inventory;

namespace Galaxy.Viewer.User
{
    class Form_UserProfile : UIWindow
    {
        internal static string form_name = "UsrProf";
        Guid UserID;
        Net_UserData UserInfo;
        Net_UserProfile Profile;
        /// <summary>
        /// The image asset the profile should show: first the stored one, then any texture dropped
        /// in edit mode. Save compares it with Profile.ImgAssetID.
        /// </summary>
        Guid FinalImageID;
        /// <summary>
        /// The token for the current wait cursor. It is replaced when Save starts an update.
        /// </summary>
        Guid WaitToken;
        GUI_ImageBox UI_ImageBox;
        GUI_Label UI_UserName;
        GUI_TextMultiEdit Text_About;
        GUI_TabPanelGroup UI_TabPanel;
        GUI_Panel UI_PanGeneral;
        GUI_Panel UI_PanInterests;
        GUI_Panel UI_PanSkills;
        GUI_Panel UI_PanGroups;

        readonly bool EditMode;
        Asset_Texture TexProfile;


        /// <summary>
        /// With no user ID the form opens the signed-in user's own profile in edit mode.
        /// </summary>
        internal Form_UserProfile() : this(Guid.Empty)
        { }
        internal Form_UserProfile(Guid userID) : base(true)
        {
            if (userID==Guid.Empty)
            {
                EditMode = true;
                UserID = Manager.Users.GetUserAccount.UserID;
                cName = form_name;
            }
            else
            {
                UserID = userID;
                // Other users' windows take the ID in "N" format, 32 hex digits with no hyphens,
                // as part of the name, so each viewed user gets its own window name. The
                // own-profile window always uses the plain name.
                cName = form_name + UserID.ToString("N");
            }

            cText = "User Profile";
            cWidth = 450;
            cHeight = 520;
            cTop = UIGlobals.ScreenHalfHeight - 225;
            // Offsets from the screen centre; on a 1920x1080 screen this gives top 315 and left
            // 700.
            cLeft = UIGlobals.ScreenHalfWidth - 260;

            WinSingleInstance = true;
            WinShowTitleBar = true;

            Create_Controls();
            CalculateRenderArea(true);
            RenderTiles_Generate();
            WaitToken = Manager.GUI.Cursors.AddWaitCursorToken();
            // The window stays disabled until the load chain that starts in OnWindowOpen finishes.
            cEnabled = false;
        }


        void Create_Controls()
        {
            UI_TabPanel = new GUI_TabPanelGroup(75, 10, 10, 0);
            Controls_AddChild(UI_TabPanel);

            UI_PanGeneral = UI_TabPanel.CreateNewPanel("General", 20, UIGlobals.UITheme.ClipManager.ico_lrg_profile, -1);
            UI_PanInterests = UI_TabPanel.CreateNewPanel("Interests", 20, UIGlobals.UITheme.ClipManager.ico_lrg_friend, -1);
            UI_PanSkills = UI_TabPanel.CreateNewPanel("Skills", 20, UIGlobals.UITheme.ClipManager.ico_lrg_friend, -1);
            UI_PanGroups = UI_TabPanel.CreateNewPanel("Groups", 20, UIGlobals.UITheme.ClipManager.ico_lrg_group, -1);

            CreatePanelControls_General(UI_PanGeneral);
            CreatePanelControls_Interests(UI_PanInterests);
            CreatePanelControls_Skills(UI_PanSkills);
            CreatePanelControls_Groups(UI_PanGroups);

            GUI_Button cancelBtn = new GUI_Button("Close", ButtonType.standard, ButtonEvent_Close);
            cancelBtn.SetAnchorRight(10, 100);   // Setting right/bottom coords... -ve to pos
            cancelBtn.SetAnchorBottom(10, 32);

            if (EditMode)
            {
                GUI_Button saveBtn = new GUI_Button("Save", ButtonType.standard, ButtonEvent_Save);
                saveBtn.SetAnchorRight(10, 100);   // Setting right/bottom coords... -ve to pos
                saveBtn.SetAnchorBottom(10, 32);
                // In edit mode Save takes the rightmost slot, and Close moves left to offset 120.
                cancelBtn.SetAnchorRight(120, 100);  // Setting right/bottom coords... -ve to pos
                cancelBtn.SetAnchorBottom(10, 32);
                Controls_AddChild(saveBtn);
            }

            Controls_AddChild(cancelBtn);

            UI_TabPanel.SetPanelVisible(UI_PanGeneral.cIndex);
        }


        void CreatePanelControls_General(GUI_Panel panel)
        {
            int imgWidth = 300;
            // 4:3 image: (300 / 4) * 3 = 225 px high.
            int imgHeight = (imgWidth / 4) * 3;

            // The blank placeholder texture is fetched without a callback, and its texture is used
            // right away as the starting image.
            var loaded = Manager.Assets.GetAsset<Asset_Texture>(Manager.Assets.GetDefaultID.tex_profile_blank, Assets.Manager_Assets.PathData);
            UI_ImageBox = new GUI_ImageBox(loaded.GetTexture, new Rectangle(0, 0, 256, 256), false, false);
            UI_ImageBox.SetAnchorDefault(25, 30, imgWidth, imgHeight);

            UI_UserName = new GUI_Label("User Name: -");
            UI_UserName.SetAnchorTop(5, 20);
            UI_UserName.SetAnchorLeftRight(10, 10);

            Text_About = new GUI_TextMultiEdit(true);
            Text_About.SetAnchorLeftRight(10, 10);
            // The text box starts at 225 + 45 = 270 px, below the image, which ends at 30 + 225 =
            // 255 px.
            Text_About.SetAnchorTopBottom(imgHeight + 45, 25);   // imageHeight defined above in assembly of panel
            panel.Controls_AddChild(Text_About);

            panel.Controls_AddChild(UI_UserName);
            panel.Controls_AddChild(UI_ImageBox);
            // Only the own profile accepts drops on the image; other profiles show the text
            // read-only.
            if (EditMode) UI_ImageBox.cDragType = GUI.Enum_DDType.Target;
            else Text_About.ReadOnly = true;
        }
        void CreatePanelControls_Interests(GUI_Panel panel)
        {

        }
        void CreatePanelControls_Skills(GUI_Panel panel)
        {

        }
        void CreatePanelControls_Groups(GUI_Panel panel)
        {

        }


        public override void OnWindowOpen()
        {
            Manager.Users.RequestUserInfo(UserID, OnUserInfoReady);
        }
        public override void Window_CloseRequest(IUIControl source)
        {
            Manager.GUI.Cursors.RemoveWaitCursorToken(WaitToken);
            Manager.GUI.Form_Close(this);
        }


        /// <summary>
        /// Acts only on inventory tree items dropped onto the image box that resolve to a texture
        /// item. The window is disabled until OnTextureReady shows the new image.
        /// </summary>
        public override void DragDrop_DropAction(IUIControl source, IUIControl target)
        {
            if (source is GUI_TreeViewItem && target.cIndex == UI_ImageBox.cIndex)
            {
                var src = source as GUI_TreeViewItem;
                var item = Manager.Inventory.GetInventoryEntity<InventoryItem>(src.GetItemRef);
                if (item != null)
                    if (item.InvType == Enum_AssetType.Texture)
                    {
                        cEnabled = false;
                        FinalImageID = item.AssetID;
                        TexProfile = Manager.Assets.GetAsset<Asset_Texture>(FinalImageID, OnTextureReady);
                    }
            }
        }


        /// <summary>
        /// Shows the user name, then asks for the profile, so profile handling always runs after
        /// the account data has arrived.
        /// </summary>
        void OnUserInfoReady(BaseTaskEventArgs e)
        {
            UserInfo = e.RequestObject as Net_UserData;
            UI_UserName.cText = "User Name: " + UserInfo.UserName;
            Manager.Users.RequestUserProfile(UserID, OnUserProfileReady);
        }
        void OnUserProfileReady(BaseTaskEventArgs e)
        {
            Profile = e.RequestObject as Net_UserProfile;

            // Extra processing if this is our profile
            if (EditMode)
                Text_About.SetText(Profile.AboutText, true);
            else Text_About.SetText(Profile.Empty ? "Profile Blank" : Profile.AboutText, true);

            // Without a stored image, the load ends here; otherwise OnTextureReady ends it after
            // the picture is shown.
            if (Profile.ImgAssetID != Guid.Empty)
            {
                FinalImageID = Profile.ImgAssetID;
                TexProfile = Manager.Assets.GetAsset<Asset_Texture>(FinalImageID, OnTextureReady);
            }
            else
            {
                Manager.GUI.Cursors.RemoveWaitCursorToken(WaitToken);
                cEnabled = true;
            }
        }
        void OnTextureReady(BaseTaskEventArgs e)
        {
            UI_ImageBox.SetTexture(TexProfile.GetTexture, false, false);

            Manager.GUI.Cursors.RemoveWaitCursorToken(WaitToken);
            cEnabled = true;
        }


        void ButtonEvent_Close(IUIControl source)
        {
            Window_CloseRequest(source);
        }
        /// <summary>
        /// Sends an update only when the image or the about text differs from the loaded profile;
        /// otherwise it just closes. imageChanged is passed along with the texture.
        /// </summary>
        void ButtonEvent_Save(IUIControl source)
        {
            bool imageChanged = FinalImageID != Profile.ImgAssetID;
            if (imageChanged || Profile.AboutText != Text_About.cText)
            {
                WaitToken = Manager.GUI.Cursors.AddWaitCursorToken();
                cEnabled = false;                 
                Manager.Users.UpdateProfile(Text_About.cText, FinalImageID, imageChanged, TexProfile, UpdateProfileResult);
            }
            else Window_CloseRequest(this);
        }
        /// <summary>
        /// On success the window closes; on failure the window is enabled again so the user can
        /// retry Save.
        /// </summary>
        void UpdateProfileResult(Guid callbackID, bool updateSuccess)
        {
            Manager.GUI.Cursors.RemoveWaitCursorToken(WaitToken);
            if (updateSuccess) Window_CloseRequest(this);   // Also Remove wait cursor...
            else cEnabled = true;
        }
    }
}
