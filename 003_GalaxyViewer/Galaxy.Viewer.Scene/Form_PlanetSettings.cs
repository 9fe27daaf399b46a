/*
 * A window for viewing and editing a planet's terrain textures, preview image and welcome message.
 * The constructor copies the planet's current values into UpdateRequest, which then serves as the
 * working copy that the texture picker, drag-drop and Apply all write into. When the window opens,
 * it loads the previews. If a preview image id is set, it waits for that texture before calling
 * EnableForm, which allows editing only when the owner group holds the planet-settings admin
 * power. Apply compares the request with the planet's values and either closes, or shows a wait
 * cursor, disables the form and passes the request to the scene. ServerResponse then closes the
 * form or re-enables it.
 */
using System;
using Galaxy.Common.Assets;
using Galaxy.Common.Network.Packets;
using Galaxy.Common.Utils;
using Galaxy.Viewer.Assets;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.GUI.Controls;
using Galaxy.Viewer.Inventory;
using Galaxy.Viewer.SocialGroups;
using Galaxy.Viewer.Universe;
using Microsoft.Xna.Framework;

namespace Galaxy.Viewer.Scene
{
    internal class Form_PlanetSettings : UIWindow
    {
        /// <summary>
        /// Assigned to cName as this window's name in the constructor.
        /// </summary>
        internal static string form_name = "PlntSet";

        /// <summary>
        /// Baseline that SendUpdate compares the edited request against.
        /// </summary>
        private readonly Planet Planet;
        /// <summary>
        /// Can be null; EnableForm treats a null group as having no edit rights.
        /// </summary>
        private readonly SocialGroup OwnerGroup;
        /// <summary>
        /// The reference is readonly but its fields are changed by every editing path, so it always
        /// holds the pending values.
        /// </summary>
        private readonly NetRequest_UpdatePlanet UpdateRequest;
        /// <summary>
        /// Set in Button_Save and removed again in ServerResponse, so the wait cursor lasts for one
        /// outstanding update.
        /// </summary>
        private Guid WaitToken;

        /// <summary>
        /// Starts as the blank profile texture from PopulatePanel_General and is replaced whenever
        /// a preview image is requested; OnTextureReady matches finished tasks against its asset
        /// id.
        /// </summary>
        private Asset_Texture TexPlanet;

        private GUI_TabPanelGroup TabPanelGroup;

        private GUI_Button ButtonSave;
        private GUI_ImageBox UI_ImageBox;
        private GUI_TextBox UI_WelcomeMsg;
        private GUI_TextureSelect TexSelect_Grass;
        private GUI_TextureSelect TexSelect_Rock;
        private GUI_TextureSelect TexSelect_Sand;
        private GUI_TextureSelect TexSelect_Snow;
        private GUI_TextureSelect TexSelect_Water;
        private GUI_TextureSelect TexSelect_Detail;

        internal Form_PlanetSettings(Planet planet)
            : base(true)
        {
            //Get owner's association with the planet
            OwnerGroup = Manager.SocialGroups.GetMyGroup(planet.PlanetMeta.OwnerID);

            cName = form_name;
            cText = "Planet Settings";
            Planet = planet;

            cWidth = 700;
            cHeight = 500;
            // Centres the window: on a screen whose half height is 540, top = 540 - 500/2 = 290.
            cTop = UIGlobals.ScreenHalfHeight - cHeight / 2;
            cLeft = UIGlobals.ScreenHalfWidth - cWidth / 2;
            WinShowTitleBar = true;

            // Seeded from the planet's current values, so SendUpdate reports no change until a
            // control edits a field; TexDetail comes from planet.Settings, the other textures from
            // PlanetMeta, and the message from the gatekeeper.
            UpdateRequest = new NetRequest_UpdatePlanet()
            {
                PlanetID = planet.PlanetID,
                TexGrass = planet.PlanetMeta.TexGrass,
                TexRock = planet.PlanetMeta.TexRock,
                TexSand = planet.PlanetMeta.TexSand,
                TexSnow = planet.PlanetMeta.TexSnow,
                TexWater = planet.PlanetMeta.TexWater,
                TexDetail = planet.Settings.TexDetail,
                ImageID = planet.PlanetMeta.PreviewImgID,
                ThumbID = planet.PlanetMeta.ThumbImgID,
                WelcomeMsg = Manager.Gatekeeper.WelcomeMsg,
            };

            // The controls are built here because OnWindowOpen and EnableForm later dereference
            // these fields.
            Create_Controls();

            CalculateRenderArea(true);

            RenderTiles_Generate();
        }

        private void Create_Controls()
        {
            TabPanelGroup = new GUI_TabPanelGroup(75, 20, 20, 0);
            Controls_AddChild(TabPanelGroup);

            var panel_general = TabPanelGroup.CreateNewPanel("General", 0, UIGlobals.UITheme.ClipManager.ico_lrg_global);
            var panel_terrain = TabPanelGroup.CreateNewPanel("Terrain", 0, UIGlobals.UITheme.ClipManager.ico_lrg_debug);
            var panel_sky = TabPanelGroup.CreateNewPanel("Sky", 0, UIGlobals.UITheme.ClipManager.ico_lrg_debug);

            PopulatePanel_General(panel_general);
            PopulatePanel_Terrain(panel_terrain);
            PopulatePanel_Atmosphere(panel_sky);

            // The General tab is the one shown first.
            TabPanelGroup.SetPanelVisible(panel_general.cIndex);

            //BUTTONS
            ButtonSave = new GUI_Button("Apply", ButtonType.standard, Button_Save);
            // Apply is 100 wide and sits 10 from the right edge; Cancel at 120 from the right
            // leaves a 10-pixel gap (10 + 100 + 10).
            ButtonSave.SetAnchorRight(10, 100);
            ButtonSave.SetAnchorBottom(10, 32);

            var but_cancel = new GUI_Button("Cancel", ButtonType.standard, Button_Cancel);
            but_cancel.SetAnchorRight(120, 100);
            but_cancel.SetAnchorBottom(10, 32);

            Controls_AddChild(ButtonSave);
            Controls_AddChild(but_cancel);
        }

        private void PopulatePanel_Terrain(GUI_Panel panel)
        {
            //TERRAINS
            TexSelect_Snow = new GUI_TextureSelect("Snow");
            TexSelect_Rock = new GUI_TextureSelect("Rock");
            TexSelect_Grass = new GUI_TextureSelect("Grass");
            TexSelect_Sand = new GUI_TextureSelect("Sand");
            TexSelect_Water = new GUI_TextureSelect("Water");
            TexSelect_Detail = new GUI_TextureSelect("Detail");

            //Terrain layout
            int yoset = 30;
            // Selectors are stacked 95 apart from 30 down: 30, 125, 220, 315, 410, 505.
            TexSelect_Snow.SetSpecialAnchor(yoset, 10); yoset += 95;
            TexSelect_Rock.SetSpecialAnchor(yoset, 10); yoset += 95;
            TexSelect_Grass.SetSpecialAnchor(yoset, 10); yoset += 95;
            TexSelect_Sand.SetSpecialAnchor(yoset, 10); yoset += 95;
            TexSelect_Water.SetSpecialAnchor(yoset, 10); yoset += 95;
            TexSelect_Detail.SetSpecialAnchor(yoset, 10);

            panel.Controls_AddChild(TexSelect_Snow);
            panel.Controls_AddChild(TexSelect_Rock);
            panel.Controls_AddChild(TexSelect_Grass);
            panel.Controls_AddChild(TexSelect_Sand);
            panel.Controls_AddChild(TexSelect_Water);
            panel.Controls_AddChild(TexSelect_Detail);

            // All six edit buttons share one handler, which tells them apart by the parent
            // selector's HeaderText, so these captions are also the keys in both switch
            // statements.
            TexSelect_Snow.But_Edit.Event_OnClick = Button_TextureEdit;
            TexSelect_Rock.But_Edit.Event_OnClick = Button_TextureEdit;
            TexSelect_Grass.But_Edit.Event_OnClick = Button_TextureEdit;
            TexSelect_Sand.But_Edit.Event_OnClick = Button_TextureEdit;
            TexSelect_Water.But_Edit.Event_OnClick = Button_TextureEdit;
            TexSelect_Detail.But_Edit.Event_OnClick = Button_TextureEdit;
        }

        private void PopulatePanel_Atmosphere(GUI_Panel panel)
        {

        }

        private void PopulatePanel_General(GUI_Panel panel)
        {
            // Starts with the welcome message copied into the request; Button_Save reads the text
            // back only when Apply is pressed.
            UI_WelcomeMsg = new GUI_TextBox(UpdateRequest.WelcomeMsg);
            UI_WelcomeMsg.SetAnchorTop(0, 32);
            UI_WelcomeMsg.SetAnchorLeftRight(170, 20);
            UI_WelcomeMsg.MaxLength = 200;
            var lab_welcome = UI_WelcomeMsg.GenerateLabel("Welcome Message");

            //PLANET IMAGE
            int i_width = 300;
            // Integer division runs first, so 300 / 4 * 3 = 75 * 3 = 225, a 4:3 box; widths not
            // divisible by 4 are truncated.
            int i_height = i_width / 4 * 3;

            // Placeholder texture shown until a real preview image has loaded.
            TexPlanet = Manager.Assets.GetAsset<Asset_Texture>(Manager.Assets.GetDefaultID.tex_profile_blank, Manager_Assets.PathData);
            UI_ImageBox = new GUI_ImageBox(TexPlanet.GetTexture, new Rectangle(0, 0, 256, 256), false, false);
            UI_ImageBox.SetAnchorDefault(20, 50, i_width, i_height);

            panel.Controls_AddChild(UI_ImageBox);
            panel.Controls_AddChild(lab_welcome);
            panel.Controls_AddChild(UI_WelcomeMsg);

        }

        /// <summary>
        /// Terrain previews are set directly from GetAsset with no callback, whereas the preview
        /// image goes through OnTextureReady.
        /// </summary>
        public override void OnWindowOpen()
        {
            //Load Textures
            var tex_grass = Manager.Assets.GetAsset<Asset_Texture>(UpdateRequest.TexGrass);
            var tex_rock = Manager.Assets.GetAsset<Asset_Texture>(UpdateRequest.TexRock);
            var tex_sand = Manager.Assets.GetAsset<Asset_Texture>(UpdateRequest.TexSand);
            var tex_snow = Manager.Assets.GetAsset<Asset_Texture>(UpdateRequest.TexSnow);
            var tex_water = Manager.Assets.GetAsset<Asset_Texture>(UpdateRequest.TexWater);
            var tex_detail = Manager.Assets.GetAsset<Asset_Texture>(UpdateRequest.TexDetail);

            TexSelect_Snow.ImagePreview.SetTexture(tex_snow.GetTexture, true, true);
            TexSelect_Rock.ImagePreview.SetTexture(tex_rock.GetTexture, true, true);
            TexSelect_Grass.ImagePreview.SetTexture(tex_grass.GetTexture, true, true);
            TexSelect_Sand.ImagePreview.SetTexture(tex_sand.GetTexture, true, true);
            TexSelect_Water.ImagePreview.SetTexture(tex_water.GetTexture, true, true);
            TexSelect_Detail.ImagePreview.SetTexture(tex_detail.GetTexture, true, true);

            //Is a texture selected
            if (UpdateRequest.ImageID != Guid.Empty)
            {
                TexPlanet = Manager.Assets.GetAsset<Asset_Texture>(UpdateRequest.ImageID, OnTextureReady);
            }
            else
            {
                // With no preview image to wait for, editing is enabled at once; otherwise
                // OnTextureReady enables it when the image is loaded.
                EnableForm(true);
            }
        }

        private void OnTextureReady(BaseTaskEventArgs e)
        {
            // Only a task matching the current TexPlanet id enables the form, so a callback from
            // an image replaced by a later drop does not match; a task for the blank profile id
            // refreshes the box without enabling.
            if (e.TaskID == TexPlanet.GetAssetID && TexPlanet.GetState == Enum_AssetState.Loaded)
            {
                UI_ImageBox.SetTexture(TexPlanet.GetTexture, false, false);
                EnableForm(true);
            }
            else if (e.TaskID == Manager.Assets.GetDefaultID.tex_profile_blank && TexPlanet.GetState == Enum_AssetState.Loaded)
            {
                UI_ImageBox.SetTexture(TexPlanet.GetTexture, false, false);
            }
        }

        public override void Window_CloseRequest(IUIControl source)
        {
            // Reached from Cancel, from Apply with no changes, and from a successful server
            // response, which passes null as the source.
            Manager.GUI.Form_Close(this);
            return;
        }

        private void EnableForm(bool enable)
        {
            // enable false always disables; enable true yields true only when the owner group
            // exists and has the Admin_PlanetSettings power.
            bool isavail = enable;

            //Check ability to edit
            bool editor = OwnerGroup != null && OwnerGroup.CheckPowers(Enum_SocialGroupPowers.Admin_PlanetSettings);
            if (enable && !editor) isavail = false;

            TexSelect_Snow.But_Edit.cEnabled = isavail;
            TexSelect_Rock.But_Edit.cEnabled = isavail;
            TexSelect_Grass.But_Edit.cEnabled = isavail;
            TexSelect_Sand.But_Edit.cEnabled = isavail;
            TexSelect_Water.But_Edit.cEnabled = isavail;
            TexSelect_Detail.But_Edit.cEnabled = isavail;
            UI_WelcomeMsg.cEnabled = isavail;

            //Allow editing by drag-drop
            if (isavail)
                UI_ImageBox.cDragType = Enum_DDType.Both;
            else
                UI_ImageBox.cDragType = Enum_DDType.None;

            ButtonSave.cEnabled = isavail;
        }

        public override void DragDrop_DropAction(IUIControl source, IUIControl target)
        {
            // Only tree-view items dropped on the image box, compared by cIndex, are handled.
            if (source is GUI_TreeViewItem && target.cIndex == UI_ImageBox.cIndex)
            {
                var data = source as GUI_TreeViewItem;
                var item = Manager.Inventory.GetInventoryEntity<InventoryItem>(data.GetItemRef);

                // Missing items and non-texture items are ignored; a texture sets ImageID and
                // loads it, and OnTextureReady calls EnableForm(true) again once loaded.
                if (item != null && item.InvType == Enum_AssetType.Texture)
                {
                    UpdateRequest.ImageID = item.AssetID;
                    TexPlanet = Manager.Assets.GetAsset<Asset_Texture>(UpdateRequest.ImageID, OnTextureReady);
                }
            }
        }

        private void Button_TextureEdit(IUIControl source)
        {
            var form = new Form_PickerTexMat(true);

            // The source is the selector's edit button, so its parent is the GUI_TextureSelect
            // that was clicked.
            var texsel = source.cParent as GUI_TextureSelect;
            switch (texsel.HeaderText)
            {
                case "Snow":
                    form.DefaultAssetRef = Manager.Assets.GetDefaultID.tex_terrain_snow;
                    break;
                case "Rock":
                    form.DefaultAssetRef = Manager.Assets.GetDefaultID.tex_terrain_rock;
                    break;
                case "Grass":
                    form.DefaultAssetRef = Manager.Assets.GetDefaultID.tex_terrain_grass;
                    break;
                case "Sand":
                    form.DefaultAssetRef = Manager.Assets.GetDefaultID.tex_terrain_sand;
                    break;
                case "Water":
                    form.DefaultAssetRef = Manager.Assets.GetDefaultID.tex_terrain_water;
                    break;
                case "Detail":
                    form.DefaultAssetRef = Manager.Assets.GetDefaultID.tex_terrain_detail;
                    break;
            }
            // The caption travels with the picker so Event_InventorySelected can route the chosen
            // asset to the matching request field and preview.
            form.TagString = texsel.HeaderText;
            // A new picker is created per click, so the handler is attached once to each picker.
            form.Event_OnCloseRequest += Event_InventorySelected;
            Manager.GUI.Form_Open(form);
        }
        private void Event_InventorySelected(IUIControl source)
        {
            var form_tex = source as Form_PickerTexMat;

            Guid newtexref;
            // Three outcomes: default chosen uses the default ref, an inventory selection uses
            // that item's asset id, and neither leaves everything unchanged.
            if (form_tex.DefaultSelected)
            {
                newtexref = form_tex.DefaultAssetRef;
            }
            else if (form_tex.SelectedInventory != Guid.Empty)
            {
                //Asset reference
                newtexref = Manager.Inventory.GetInventoryEntity<InventoryItem>(form_tex.SelectedInventory).AssetID;
            }
            else
            {
                return;
            }

            //Load texture and display preview
            var tex = Manager.Assets.GetAsset<Asset_Texture>(newtexref);
            // Only the request field and preview for the tagged caption are updated; an unknown
            // tag changes nothing.
            switch (form_tex.TagString)
            {
                case "Snow":
                    UpdateRequest.TexSnow = newtexref;
                    TexSelect_Snow.ImagePreview.SetTexture(tex.GetTexture, true, true);
                    break;
                case "Rock":
                    UpdateRequest.TexRock = newtexref;
                    TexSelect_Rock.ImagePreview.SetTexture(tex.GetTexture, true, true);
                    break;
                case "Grass":
                    UpdateRequest.TexGrass = newtexref;
                    TexSelect_Grass.ImagePreview.SetTexture(tex.GetTexture, true, true);
                    break;
                case "Sand":
                    UpdateRequest.TexSand = newtexref;
                    TexSelect_Sand.ImagePreview.SetTexture(tex.GetTexture, true, true);
                    break;
                case "Water":
                    UpdateRequest.TexWater = newtexref;
                    TexSelect_Water.ImagePreview.SetTexture(tex.GetTexture, true, true);
                    break;
                case "Detail":
                    UpdateRequest.TexDetail = newtexref;
                    TexSelect_Detail.ImagePreview.SetTexture(tex.GetTexture, true, true);
                    break;
            }
        }

        private void Button_Cancel(IUIControl source)
        {
            Window_CloseRequest(source);
        }

        private void Button_Save(IUIControl source)
        {
            // The text box is the only source of the welcome message, copied into the request just
            // before the comparison.
            UpdateRequest.WelcomeMsg = UI_WelcomeMsg.cText;

            // SendUpdate only compares values; the actual send happens through Manager.Scene
            // below.
            bool hasupdate = SendUpdate();

            if (hasupdate)
            {
                // The form is disabled while the update is outstanding so the request cannot be
                // edited before ServerResponse arrives.
                WaitToken = Manager.GUI.Cursors.AddWaitCursorToken();
                EnableForm(false);
                Manager.Scene.UpdatePlanetSettings(UpdateRequest);
            }
            else
            {
                Window_CloseRequest(source);
            }
        }

        /// <summary>
        /// Checks whether any setting differs from the planet's current settings.
        /// </summary>
        /// <returns>TRUE if there was an update to send.</returns>
        private bool SendUpdate()
        {
            // Any single differing field returns true; for example, changing only the welcome
            // message still triggers an update.
            if (UpdateRequest.TexSnow != Planet.PlanetMeta.TexSnow ||
                UpdateRequest.TexRock != Planet.PlanetMeta.TexRock ||
                UpdateRequest.TexGrass != Planet.PlanetMeta.TexGrass ||
                UpdateRequest.TexSand != Planet.PlanetMeta.TexSand ||
                UpdateRequest.TexWater != Planet.PlanetMeta.TexWater ||
                UpdateRequest.TexDetail != Planet.Settings.TexDetail ||
                UpdateRequest.ImageID != Planet.PlanetMeta.PreviewImgID ||
                UpdateRequest.ThumbID != Planet.PlanetMeta.ThumbImgID ||
                UpdateRequest.WelcomeMsg != Manager.Gatekeeper.WelcomeMsg)
            {
                return true;
            }
            return false;
        }

        internal void ServerResponse(Enum_NetworkResponse resultCode)
        {
            // The wait cursor is removed whatever the result.
            Manager.GUI.Cursors.RemoveWaitCursorToken(WaitToken);
            
            if (resultCode == Enum_NetworkResponse.Success)
            {
                //Notify msgbox
                Manager.GUI.PopNotes.Create("Planet Settings Updated", UIGlobals.UITheme.ClipManager.ico_lrg_global);
                Window_CloseRequest(null);
            }
            else
            {
                // After a failure the form is re-enabled so the user can retry, and the message
                // box includes the result code.
                EnableForm(true);

                //Form Create ERROR
                var form = new Form_MessageBox("Planet Settings", "Unable to update settings for this planet! " + resultCode, Enum_MsgBoxButtons.OkOnly, null);
                form.Show();
            }
        }
    }
}
