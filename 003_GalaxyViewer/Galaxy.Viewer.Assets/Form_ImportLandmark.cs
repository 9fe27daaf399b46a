/*
 * Builds a landmark asset for the avatar's current spot on the current planet and uploads it to
 * inventory. The image is either a screenshot from Controller_ScreenShots, taken when the window
 * opens and on demand, or an inventory texture chosen by drag-and-drop or a picker form.
 * InventoryImageID records which one is used: Guid.Empty means the screenshot, which Create
 * uploads first so that its final asset ID can go into the landmark. Create disables itself and
 * holds a wait-cursor token until the landmark upload callback, which closes the window on success
 * and on failure. A failed screenshot upload instead releases the token and re-enables Create.
 */
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.GUI.Controls;
using Galaxy.Viewer.Scene;
using Galaxy.Viewer.Utils;
using Galaxy.Viewer.Inventory;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using Constants = Galaxy.Common.Utils.Constants;
using Galaxy.Common.Assets;
using Galaxy.Common.IO;
using Galaxy.Common.Utils;

namespace Galaxy.Viewer.Assets
{
    class Form_ImportLandmark : UIWindow
    {
        internal static string form_name = "ImpLmrk";

        private GUI_Button Button_Close;
        private GUI_Button Button_Create;

        private GUI_ImageBox UI_ImageBox;
        private GUI_TextBox Texbox_Name;
        private GUI_TextMultiEdit Texbox_Description;

        /// <summary>
        /// Wait-cursor token taken by Create and released either in OnScreenshotUploaded on failure
        /// or in OnLandmarkUploaded.
        /// </summary>
        private Guid LandmarkJobID;
        /// <summary>
        /// Kept so that OnLandmarkUploaded can read its upload state and error message.
        /// </summary>
        private AssetUploadJob LandmarkUploadJob;
        /// <summary>
        /// Size of the preview box and of the screenshot rectangle. It is also half the 800-pixel
        /// window width, so cLeft = screen half width - 400 centres the window.
        /// </summary>
        private const int ImageWidth = 400;
        private const int ImageHeight = 300;
        private Controller_ScreenShots ScreenshotCtrl;
        /// <summary>
        /// Asset ID of a chosen inventory texture; Guid.Empty means the screenshot is the landmark
        /// image.
        /// </summary>
        private Guid InventoryImageID;
        /// <summary>
        /// Held until OnInventoryReady copies its texture into the image box.
        /// </summary>
        private Asset_Texture InventoryAsset;

        internal Form_ImportLandmark() : base(true)
        {
            cName = form_name;
            cText = "Create Landmark";

            cWidth = 800;
            cHeight = 420;
            // With cHeight 420, the window top sits 210 pixels above the screen centre.
            cTop = UIGlobals.ScreenHalfHeight - (cHeight/2);
            cLeft = UIGlobals.ScreenHalfWidth - ImageWidth;
            WinCanResize = false;
            WinShowTitleBar = true;
            WinSingleInstance = true;

            Create_Controls();
            CalculateRenderArea(true);
            RenderTiles_Generate();
        }

        private void Create_Controls()
        {
            Button_Close = new GUI_Button("Close", ButtonType.standard, new Delegate_ControlEvent(ButtonEvent_Cancel));
            Button_Create = new GUI_Button("Create", ButtonType.standard, new Delegate_ControlEvent(ButtonEvent_Create));
            Button_Close.SetAnchorRight(120, 100);
            Button_Close.SetAnchorBottom(10, 32);
            Button_Create.SetAnchorRight(10, 100);
            Button_Create.SetAnchorBottom(10, 32);
            // Create is enabled only once a screenshot has arrived in OnScreenShot.
            Button_Create.cEnabled = false;

            var backdrop = Manager.Assets.GetAsset<Asset_Texture>(Manager.Assets.GetDefaultID.tex_bdrop_import, Manager_Assets.PathData);
            // Shows the import backdrop until an image arrives; its drag type lets drops land on
            // it, and DragDrop_DropAction handles those drops.
            UI_ImageBox = new GUI_ImageBox(backdrop.GetTexture, backdrop.GetTexture.Bounds, true, false)
            {
                cDragType = Enum_DDType.Both
            };
            UI_ImageBox.SetAnchorDefault(20, 20, ImageWidth, ImageHeight);

            // The name defaults to the current planet's name.
            Texbox_Name = new GUI_TextBox(Manager.Scene.CurrentPlanet.PlanetMeta.Name);
            Texbox_Name.SetAnchorDefault(440, 20, 340, 20);
            Texbox_Name.MaxLength = 100;

            Texbox_Description = new GUI_TextMultiEdit(true);
            Texbox_Description.SetAnchorTop(60, 100);
            Texbox_Description.SetAnchorLeftRight(440, 20);

            Controls_AddChild(UI_ImageBox);
            Controls_AddChild(Texbox_Name);
            Controls_AddChild(Texbox_Description);

            // Toolbars
            var ActionButtonBar = new GUI_ButtonBarImage(320, 5, 5);
            Controls_AddChild(ActionButtonBar);
            ActionButtonBar.AddButton("Screenshot", UIGlobals.UITheme.ClipManager.ico_screenshot, new Delegate_ControlEvent(ButtonEvent_Takescreenshot));
            ActionButtonBar.AddButton("Inventory", UIGlobals.UITheme.ClipManager.ico_inventory, new Delegate_ControlEvent(ButtonEvent_SelectInventory));
            foreach (var ctrl in ActionButtonBar.ButtonLabelLinks.Values)
            {
                Manager.GUI.HoverLabel_Add(ctrl);
            }

            Controls_AddChild(Button_Close);
            Controls_AddChild(Button_Create);
        }

        public override void OnWindowOpen()
        {
            // Created when the window opens and disposed in Window_CloseRequest; the first
            // snapshot is taken at once so that Create can become enabled.
            ScreenshotCtrl = new Controller_ScreenShots(new Rectangle(0, 0, ImageWidth, ImageHeight));
            ScreenshotCtrl.TakeSnapshot(OnScreenShot);
        }
        private void OnScreenShot(BaseTaskEventArgs e)
        {
            UI_ImageBox.SetTexture(e.RequestObject as Texture2D, false, true);
            // A new screenshot replaces any earlier inventory choice, so Create will upload the
            // screenshot.
            InventoryImageID = Guid.Empty;
            Button_Create.cEnabled = true;
        }
        public override void Window_CloseRequest(IUIControl source)
        {
            ScreenshotCtrl.Dispose();
            Manager.GUI.Form_Close(this);
        }
        public override void DragDrop_DropAction(IUIControl source, IUIControl target)
        {
            // Only a tree-view item dropped onto the image box is handled; items that are missing
            // or are not textures are ignored.
            if ((source is GUI_TreeViewItem) && target.cIndex == UI_ImageBox.cIndex)
            {
                var TreeItem = source as GUI_TreeViewItem;
                var InvItem = Manager.Inventory.GetInventoryEntity<InventoryItem>(TreeItem.GetItemRef);
                if (InvItem != null)
                {
                    if (InvItem.InvType == Enum_AssetType.Texture)
                    {
                        InventoryImageID = InvItem.AssetID;
                        // The texture is requested with a callback, and the box is updated from
                        // OnInventoryReady when it is ready.
                        InventoryAsset = Manager.Assets.GetAsset<Asset_Texture>(InventoryImageID, OnInventoryReady);
                    }
                }
            }
        }
        private void ButtonEvent_SelectInventory(IUIControl source)
        {
            Form_PickerTexMat imagePicker = new Form_PickerTexMat(true);
            imagePicker.Event_OnCloseRequest += new Delegate_ControlEvent(OnInventorySelected);
            Manager.GUI.Form_Open(imagePicker);
        }
        private void ButtonEvent_Takescreenshot(IUIControl source)
        {
            ScreenshotCtrl.TakeSnapshot(OnScreenShot);
        }
        private void ButtonEvent_Create(IUIControl source)
        {
            // Disabled so that a second submission can't start while uploads run.
            Button_Create.cEnabled = false;
            LandmarkJobID = Manager.GUI.Cursors.AddWaitCursorToken();
            // For a screenshot, the image is uploaded first, and OnScreenshotUploaded builds the
            // landmark from its final ID.
            if (InventoryImageID == Guid.Empty)
            {
                ScreenshotCtrl.UploadTextureAsset(OnScreenshotUploaded);
            }
            else
            {
                CreateLandmark(InventoryImageID);
            }
        }
        private void ButtonEvent_Cancel(IUIControl source)
        {
            Window_CloseRequest(this);
        }
        private void CreateLandmark(Guid imageID)
        {
            // A blank or whitespace-only name falls back to the planet name.
            string Newname = Texbox_Name.cText.Trim();
            if (string.IsNullOrEmpty(Newname))
            {
                Newname = Manager.Scene.CurrentPlanet.PlanetMeta.Name;
            }
            // PositionP is relative to the planet: the avatar's world position minus the planet's
            // position.
            var newLandmark = new Asset_Landmark(Guid.NewGuid())
            {
                Name = Newname,
                PlanetID = Manager.Scene.CurrentPlanetID,
                PositionP = Manager.Avatar.PlayerAvatar.AvatarPositionS - Manager.Scene.CurrentPlanet.PositionS,
                Rotation = Manager.Avatar.PlayerAvatar.FacingY,
                ImageID = imageID,
                Description = Texbox_Description.cText.Trim()
            };

            // The landmark is serialized by IO_Landmarks and uploaded under its own new asset ID
            // into the landmarks folder.
            var IOController = new IO_Landmarks();
            LandmarkUploadJob = new AssetUploadJob(newLandmark.GetAssetID, string.Empty, Enum_AssetType.Landmark, Asset_Landmark.CurrentFormat)
            {
                AssetByteData = IOController.GetByteData(newLandmark),
                InventoryName = Newname,
                TargetInventoryFolder = Constants.FolderLandmarks
            };
            Manager.Assets.Asset_Upload(LandmarkUploadJob, OnLandmarkUploaded);
        }

        private void OnInventorySelected(IUIControl source)
        {
            var imagePicker = source as Form_PickerTexMat;
            // Closing the picker without a selection leaves Guid.Empty and changes nothing.
            if (imagePicker.SelectedInventory != Guid.Empty)
            {
                var InvItem = Manager.Inventory.GetInventoryEntity<InventoryItem>(imagePicker.SelectedInventory);
                if (InvItem != null)
                {
                    if (InvItem.InvType == Enum_AssetType.Texture)
                    {
                        InventoryImageID = InvItem.AssetID;
                        InventoryAsset = Manager.Assets.GetAsset<Asset_Texture>(InventoryImageID, OnInventoryReady);
                    }
                }
            }
        }
        private void OnInventoryReady(BaseTaskEventArgs e)
        {
            // Shows whichever asset was requested last, by a drop or by the picker.
            UI_ImageBox.SetTexture(InventoryAsset.GetTexture, false, true);
        }

        private void OnScreenshotUploaded(BaseTaskEventArgs e)
        {
            var uploadJob = e.RequestObject as AssetUploadJob;
            if (uploadJob.UploadState == Enum_UploadState.upload_success)
            {
                CreateLandmark(uploadJob.FinalID);
            }
            else
            {
                // On failure the window stays open: the token is released and Create is re-enabled
                // so that the user can retry.
                Manager.GUI.Cursors.RemoveWaitCursorToken(LandmarkJobID);
                Button_Create.cEnabled = true;
                Form_MessageBox errorMsg = new Form_MessageBox("Create Landmark", "Upload of screenshot failed!", Enum_MsgBoxButtons.OkOnly, null);
                errorMsg.Show();
            }
        }
        private void OnLandmarkUploaded(BaseTaskEventArgs e)
        {
            // Reads the stored job, not the event arguments.
            if (LandmarkUploadJob.UploadState == Enum_UploadState.upload_success)
            {
                Manager.GUI.PopNotes.Create($"Landmark was added to inventory", UIGlobals.UITheme.ClipManager.ico_lrg_landmark);
                Manager.Inventory.RefreshFolder(Constants.FolderLandmarks);
            }
            else
            {
                Form_MessageBox errorMsg = new Form_MessageBox("Upload Error", LandmarkUploadJob.ErrorMsg, Enum_MsgBoxButtons.OkOnly, null);
                errorMsg.Show();
            }
            // Reached on success and on failure alike; the window closes in both cases, which also
            // disposes the screenshot controller.
            Manager.GUI.Cursors.RemoveWaitCursorToken(LandmarkJobID);
            Window_CloseRequest(this);
        }
    }
}
