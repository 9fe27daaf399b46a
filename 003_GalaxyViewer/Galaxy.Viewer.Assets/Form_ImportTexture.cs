/*
 * Runs a texture import window. The constructor builds the preview and info controls, keeps the
 * window hidden and opens a file dialog. Picking a file queues the import on a background task,
 * whose result returns through the loop-update queue to fill the preview and size labels. Upload
 * sends the first imported item to the asset manager, whose callback either reports success and
 * closes the window or shows the error. The enabled state of the Close button serves as the busy
 * flag, and WaitToken holds the wait cursor across each busy phase.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Galaxy.Common.Assets;
using Galaxy.Common.Assets.Imports;
using Galaxy.Common.Utils;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.GUI.Controls;

namespace Galaxy.Viewer.Assets
{
    class Form_ImportTexture : UIWindow
    {
        /// <summary>
        /// Assigned as the window's cName in the constructor.
        /// </summary>
        internal static string form_name = "ImpTex2D";

        /// <summary>
        /// Created once per window; it holds the imported texture (Texture_XNB) and ImportedItems,
        /// which OnUploadComplete reads by task ID.
        /// </summary>
        private readonly Galaxy.Common.Assets.Imports.ImportTexture AssetImporter;
        internal string SourceFilePath { get; set; }
        private GUI_ImageBox UI_ImageBox;
        private const int preview_width = 400;
        private const int preview_height = 400;

        private GUI_Button Button_Close;
        private GUI_Button Button_Upload;
        private GUI_Label lblWidth;
        private GUI_Label lblHeight;
        private GUI_Label lblHasAlpha;
        /// <summary>
        /// Guid.Empty until an import or upload starts; the token is removed when that work
        /// finishes or fails.
        /// </summary>
        private Guid WaitToken = Guid.Empty;

        internal Form_ImportTexture() : base(true)
        {
            cName = form_name;
            cText = @"Import Texture";
            cWidth = 800;
            cHeight = 500;
            // Centers the window; with a screen half height of 540, cTop is 540 - 250 = 290.
            cTop = UIGlobals.ScreenHalfHeight - (cHeight / 2);
            cLeft = UIGlobals.ScreenHalfWidth - (cWidth / 2);

            WinCanResize = false;
            WinShowTitleBar = true;
            WinSingleInstance = true;
            WinZType = GUI_WinZType.win_general;

            SourceFilePath = String.Empty;

            AssetImporter = new ImportTexture(Utils.BaseUtils.AssemblyPath, Program.GameCore.Content, true, true);

            Create_Controls();
            CalculateRenderArea(true);
            RenderTiles_Generate();

            // Stays hidden until OnFileSelected shows it, or until that method closes it when no
            // file was chosen.
            cVisible = false;

            //Open a file dialog so the user can pick a file off the disk.
            var fsDialog = new Form_FileDialog("Import Texture");
            fsDialog.SetFileTypeFilter(".jpg|.jpeg|.png|.tga|.bmp|.tif|.tiff");
            // An empty setting falls back to the process's current directory.
            string strStartPath = Manager.Settings.DebugConfig.GetString("Imports", "StartPath", string.Empty);
            if (strStartPath == String.Empty)
                strStartPath = System.IO.Directory.GetCurrentDirectory();
            fsDialog.List_PopulateFolder(strStartPath);

            // The dialog calls OnFileSelected when it closes, whether or not a file was picked.
            fsDialog.Event_OnCloseRequest = OnFileSelected;
            Manager.GUI.Form_Open(fsDialog);
        }

        private void Create_Controls()
        {
            Button_Close = new GUI_Button("Close", ButtonType.standard, Event_ButtonCancel);
            Button_Upload = new GUI_Button("Upload", ButtonType.standard, Event_ButtonUpload);
            // Close's right offset of 120 is Upload's offset of 10 plus its width of 100 plus a 10
            // gap, so the two buttons sit side by side.
            Button_Close.SetAnchorRight(120, 100);
            Button_Close.SetAnchorBottom(10, 32);
            Button_Upload.SetAnchorRight(10, 100);
            Button_Upload.SetAnchorBottom(10, 32);
            // Only OnImportComplete enables Upload, once there is a texture to send.
            Button_Upload.cEnabled = false;

            Controls_AddChild(Button_Close);
            Controls_AddChild(Button_Upload);


            //Center line for the width/height texts
            int textLeft = 100;
            // The center line is 500. Headers are right-aligned in the 400–500 span and values
            // start at 510.
            int centerLine = 400 + textLeft;
            int lineYOffset = 50;
            lblWidth = CreateLabelPair(@"Width:", textLeft, @"0", centerLine, ref lineYOffset);
            lblHeight = CreateLabelPair(@"Height:", textLeft, @"0", centerLine, ref lineYOffset);
            lblHasAlpha = CreateLabelPair(@"Has Alpha:", textLeft, @"0", centerLine, ref lineYOffset);


            Asset_Texture backTex = Manager.Assets.GetAsset<Asset_Texture>(Manager.Assets.GetDefaultID.tex_bdrop_import, Manager_Assets.PathData);

            UI_ImageBox = new GUI_ImageBox(backTex.GetTexture, backTex.GetTexture.Bounds, true, true);

            UI_ImageBox.SetAnchorDefault(10, 10, preview_width, preview_height);
            Controls_AddChild(UI_ImageBox);
        }

        /// <summary>
        /// Returns the value label so the caller can update it later. YOffset grows by 25 per call,
        /// so the three rows sit at 50, 75 and 100.
        /// </summary>
        private GUI_Label CreateLabelPair(string HeaderText, int HeaderWidth, string Value, int CenterLine, ref int YOffset)
        {
            var pnlHead = new GUI_Label(HeaderText);
            var pnlVal = new GUI_Label(Value);
            pnlHead.cTextHAlign = UICHorizontalAlign.Right;
            pnlHead.SetAnchorLeft(CenterLine - HeaderWidth, HeaderWidth);
            pnlHead.SetAnchorTop(YOffset, 20);

            pnlVal.SetAnchorLeftRight(CenterLine + 10, 20);
            pnlVal.SetAnchorTop(YOffset, 20);
            pnlVal.cFont = UIGlobals.UITheme.Font_Regular;

            YOffset += 25;

            Controls_AddChild(pnlHead);
            Controls_AddChild(pnlVal);

            return pnlVal;
        }

        public override void Window_CloseRequest(IUIControl source)
        {
            // Close is disabled during import and upload, so requests made then are ignored.
            // ClearTemp discards the importer's temporary data before the window closes.
            if (Button_Close.cEnabled)
            {
                AssetImporter.ClearTemp();
                Manager.GUI.Form_Close(this);
            }
        }

        private void Event_ButtonUpload(IUIControl source)
        {
            Button_Close.cEnabled = false;
            Button_Upload.cEnabled = false;
            WaitToken = Manager.GUI.Cursors.AddWaitCursorToken();

            // First throws if ImportedItems is empty. Upload becomes enabled only after
            // OnImportComplete runs.
            Manager.Assets.Asset_Upload(AssetImporter.ImportedItems.Values.First(), OnUploadComplete);
        }

        private void Event_ButtonCancel(IUIControl source)
        {
            Window_CloseRequest(source);
        }

        private void OnFileSelected(IUIControl source)
        {
            // The as-cast yields null if the source is not a Form_FileDialog.
            var control = source as Form_FileDialog;
            if (control.file_selected)
            {
                SourceFilePath = control.SelectedFileData.item_path;
                WaitToken = Manager.GUI.Cursors.AddWaitCursorToken();
                // The import runs as a background task. The window is shown at once with the
                // backdrop image while that task works.
                Manager.TaskQueue.QueueTask_Background(new TaskQueueWorkItem(Background_StartImport));
                cVisible = true;
            }
            else
                Window_CloseRequest(source);

            // The dialog is closed in both branches.
            Manager.GUI.Form_Close(control);
        }

        #region ImportMethods
        /// <summary>
        /// Queued onto the loop-update queue by Background_StartImport, so the control updates here
        /// run outside the background task.
        /// </summary>
        private void OnImportComplete(BaseTaskEventArgs e)
        {
            UI_ImageBox.SetTexture(AssetImporter.Texture_XNB, true, true);
            // The "#,###" format turns 2048 into "2,048"; a value of 0 formats as an empty string.
            lblWidth.cText = AssetImporter.Texture_XNB.Width.ToString(@"#,###");
            lblHeight.cText = AssetImporter.Texture_XNB.Height.ToString(@"#,###");
            // Alpha is not computed on this path.
            lblHasAlpha.cText = @"Unknown";

            Button_Close.cEnabled = true;
            Button_Upload.cEnabled = true;

            Manager.GUI.Cursors.RemoveWaitCursorToken(WaitToken);
        }

        private void OnUploadComplete(BaseTaskEventArgs e)
        {
            // The upload job is looked up by the completed task's ID.
            AssetUploadJob job = AssetImporter.ImportedItems[e.TaskID];
            if (job.UploadState == Enum_UploadState.upload_success)
            {
                Manager.GUI.PopNotes.Create(@"Texture '" + job.InventoryName + @"' was added to inventory",
                     UIGlobals.UITheme.ClipManager.ico_lrg_texture);

                Manager.Inventory.RefreshFolder(Constants.FolderTexture);
                Manager.GUI.Form_Close(this);
            }
            else
            {
                var msg = new Form_MessageBox(@"Upload Error", job.ErrorMsg, Enum_MsgBoxButtons.OkOnly, null);
                msg.Show();

                // Only Close is re-enabled after a failure; Upload stays disabled.
                Button_Close.cEnabled = true;
            }
            Manager.GUI.Cursors.RemoveWaitCursorToken(WaitToken);
        }

        private void Background_StartImport(BaseTaskEventArgs e)
        {
            // When no path is set, nothing happens.
            if (SourceFilePath != String.Empty)
            {
                try
                {
                    if (AssetImporter.Import(SourceFilePath))
                    {
                        // Completion is handed to the loop-update queue instead of running on this
                        // background task.
                        Manager.TaskQueue.QueueTask_LoopUpdate(new TaskQueueWorkItem(OnImportComplete));
                    }
                    else
                        Import_Error("Preview texture did not load correctly: Unknown Error", null);

                }
                catch (Exception e1) {
                    // Passing the exception makes Import_Error rethrow it after the message box,
                    // so it leaves the background task.
                    Import_Error("Import Failed, unhandled exception in importer: " + e1.Message, e1);
                }
            }
        }
        #endregion

        /// <summary>
        /// Shows the message and re-enables Close but not Upload. It then drops the wait cursor
        /// token and rethrows ThrowException when one is given.
        /// </summary>
        private void Import_Error(string strMessage, Exception ThrowException)
        {
            var msg = new Form_MessageBox(@"Import Error", strMessage, Enum_MsgBoxButtons.OkOnly, null);
            msg.Show();

            Button_Close.cEnabled = true;
            Manager.GUI.Cursors.RemoveWaitCursorToken(WaitToken);
            if (ThrowException != null)
                throw ThrowException;
        }

        /// <summary>
        /// Reads every pixel of mip level 0 as Color and returns true at the first alpha below 255.
        /// A 256×256 texture copies 65,536 colors into memory.
        /// </summary>
        private bool HasTransparency(Texture2D Tex2D)
        {
            var bounds = new Microsoft.Xna.Framework.Rectangle(0, 0, Tex2D.Width, Tex2D.Height);
            int size = bounds.Width * bounds.Height;
            var data = new Microsoft.Xna.Framework.Color[size];

            Tex2D.GetData(0, bounds, data, 0, size);
            for (int i = 0; i < size; i++)
            {
                if (data[i].A < 255)
                    return true;
            }
            return false;
        }
    }
}
