/*
 * Shows a fixed-size window that captures the scene into a 400×300 image and uploads it as a
 * texture asset, named from a text box that starts with the current planet's name. OnWindowOpen
 * creates the capture controller and takes the first snapshot. Each snapshot callback shows the
 * image and enables Create, and the Refresh Image button takes a new one. Create holds a wait
 * cursor token while the upload runs. Success posts a note, refreshes the texture folder and
 * closes the window; failure releases the token and shows a message so Create can be retried.
 * Closing disposes the controller.
 */
using Galaxy.Common.Assets;
using Galaxy.Common.Utils;
using Galaxy.Viewer.Assets;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.GUI.Controls;
using Galaxy.Viewer.Scene;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace Galaxy.Viewer.Inventory
{

    internal class Form_Screenshot : UIWindow
    {
        internal static string form_name = "Screenshot";

        private GUI_Button Button_Close, Button_Create;
        private GUI_ImageBox UI_ImageBox;
        private GUI_TextBox Texbox_Name;

        /// <summary>
        /// Holds the wait cursor token of a running upload; while it is non-empty, further Create
        /// presses are ignored.
        /// </summary>
        private System.Guid ScreenshotJobID;

        private const int ImageWidth = 400, ImageHeight = 300;

        private Controller_ScreenShots ScreenshotCtrl;
        internal Form_Screenshot() : base(true)
        {
            cName = form_name;
            cText = "Create Screenshot";

            // 440 = the 400-pixel image plus a 20-pixel margin on each side.
            cWidth = ImageWidth + 40;
            cHeight = 500;
            cTop = UIGlobals.ScreenHalfHeight - (cHeight / 2);
            cLeft = UIGlobals.ScreenHalfWidth - (cWidth / 2);

            WinCanResize = false;
            WinShowTitleBar = true;
            WinSingleInstance = true;
            Create_Controls();
            CalculateRenderArea(true);
            RenderTiles_Generate();
        }

        private void Create_Controls()
        {
            Button_Close = new GUI_Button("Close", ButtonType.standard, ButtonEvent_Cancel);
            Button_Create = new GUI_Button("Create", ButtonType.standard, ButtonEvent_Create);


            Button_Close.SetAnchorRight(120, 100);
            Button_Close.SetAnchorBottom(10, 32);
            Button_Create.SetAnchorRight(10, 100);
            Button_Create.SetAnchorBottom(10, 32);
            // Disabled until the first snapshot arrives in OnScreenShot.
            Button_Create.cEnabled = false;

            Asset_Texture tex = Manager.Assets.GetAsset<Asset_Texture>(Manager.Assets.GetDefaultID.tex_bdrop_import, Manager_Assets.PathData);
            UI_ImageBox = new GUI_ImageBox(tex.GetTexture, tex.GetTexture.Bounds, true, false);
            UI_ImageBox.cDragType = Enum_DDType.Target;
            UI_ImageBox.SetAnchorDefault(20, 20, ImageWidth, ImageHeight);

            Texbox_Name = new GUI_TextBox(Manager.Scene.CurrentPlanet.PlanetMeta.Name);
            // Placed at y 380, below the image, which spans y 20 to 320.
            Texbox_Name.SetAnchorDefault(20, 380, ImageWidth, 20);
            Texbox_Name.MaxLength = 100;

            Controls_AddChild(Button_Close);
            Controls_AddChild(Button_Create);
            Controls_AddChild(UI_ImageBox);
            Controls_AddChild(Texbox_Name);

            GUI_ButtonBarImage BB_TopPick = new GUI_ButtonBarImage(320, 5, 5);
            Controls_AddChild(BB_TopPick);
            BB_TopPick.AddButton("Refresh Image", UIGlobals.UITheme.ClipManager.ico_screenshot, ButtonEvent_Takescreenshot);

            // Registers the button bar's labels as hover labels for its image buttons.
            foreach (GUI_Label hTag in BB_TopPick.ButtonLabelLinks.Values)
                Manager.GUI.HoverLabel_Add(hTag);
        }

        public override void OnWindowOpen()
        {
            // The controller gets the name text as it stands when the window opens; the upload
            // passes the text box's current text again at Create time.
            ScreenshotCtrl = new Controller_ScreenShots(new Rectangle(0, 0, ImageWidth, ImageHeight), Texbox_Name.cText, true);
            ScreenshotCtrl.TakeSnapshot(OnScreenShot);
        }

        private void OnScreenShot(BaseTaskEventArgs e)
        {
            UI_ImageBox.SetTexture(e.RequestObject as Texture2D, false, true);
            Button_Create.cEnabled = true;
        }

        public override void Window_CloseRequest(IUIControl source)
        {
            // Disposes the controller that OnWindowOpen created.
            ScreenshotCtrl.Dispose();
            Manager.GUI.Form_Close(this);
        }

        private void ButtonEvent_Takescreenshot(IUIControl source)
        {
            ScreenshotCtrl.TakeSnapshot(OnScreenShot);
        }

        private void ButtonEvent_Create(IUIControl source)
        {
            if (ScreenshotJobID != System.Guid.Empty) return;
            ScreenshotJobID = Manager.GUI.Cursors.AddWaitCursorToken();
            ScreenshotCtrl.UploadTextureAsset(OnScreenshotUploaded, Texbox_Name.cText);
        }

        private void ButtonEvent_Cancel(IUIControl source)
        {
            Window_CloseRequest(this);
        }

        private void OnScreenshotUploaded(BaseTaskEventArgs e)
        {
            AssetUploadJob job = e.RequestObject as AssetUploadJob;
            if (job.UploadState == Enum_UploadState.upload_success)
            {
                Manager.GUI.PopNotes.Create("Screenshot was added to inventory", UIGlobals.UITheme.ClipManager.ico_lrg_texture);
                // Refreshes the texture folder so the new asset shows up in inventory views.
                Manager.Inventory.RefreshFolder(Constants.FolderTexture);
                Manager.GUI.Cursors.RemoveWaitCursorToken(ScreenshotJobID);
                Window_CloseRequest(this);
            }
            else
            {
                Manager.GUI.Cursors.RemoveWaitCursorToken(ScreenshotJobID);
                // Clearing the token ID lets Create start a new upload.
                ScreenshotJobID = System.Guid.Empty;
                Form_MessageBox uimb = new Form_MessageBox("Create Landmark", "Upload of screenshot failed!", Enum_MsgBoxButtons.OkOnly, null);
                uimb.Show();
            }
        }
    }
}
