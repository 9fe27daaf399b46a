/*
 * Imports a .bvh animation file, previews it on a copy of the player's avatar and uploads it to
 * inventory. The constructor hides the window and opens a file dialog. Choosing a file queues a
 * background import and shows the window. The background task waits for the avatar geometry, runs
 * the importer and builds an AnimationClip whose callback starts playback and enables Upload. One
 * wait-cursor token, kept in WaitToken, covers each load or upload, and the Close button's enabled
 * state is the guard that lets the window close.
 */
using System;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;

using Galaxy.Viewer.Scene;
using Galaxy.Viewer.Mesh;
using Galaxy.Viewer.Avatar;
using Galaxy.Viewer.Animation;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.GUI.Controls;
using Galaxy.Viewer.Utils;
using Galaxy.Common.Utils;
using Galaxy.Common.Assets;
using Galaxy.Common.Assets.Imports;


namespace Galaxy.Viewer.Assets
{
    internal class Form_ImportAnimation : UIWindow
    {
        internal static string form_name = "ImpAnim";

        // Import
        private ImportAnimation AssetImporter;
        /// <summary>
        /// Avatar built from the player's current scene appearance; the importer binds to its
        /// model, the preview shows it, and it is disposed when the window closes.
        /// </summary>
        private readonly AvatarDolly DisplayDolly;
        private bool IsPlaying;
        private AnimationClip AnimationClip;
        /// <summary>
        /// Guid from the wait-cursor manager, used for the import wait and passed back in for the
        /// upload wait, so one RemoveWaitCursorToken call ends either.
        /// </summary>
        private Guid WaitToken;

        // 3D display
        private RenderPreview ModelRenderPreview;
        private const int preview_width = 300;
        private const int preview_height = 440;

        // Controls
        private GUI_Button Button_Close;
        private GUI_Button Button_Upload;

        internal string SourceFilePath { get; set; }

        internal Form_ImportAnimation() : base(true)
        {
            cName = form_name;
            cText = "Import Animation";

            cWidth = 800;
            cHeight = 500;
            cTop = UIGlobals.ScreenHalfHeight - 250;
            cLeft = UIGlobals.ScreenHalfWidth - 400;
            WinCanResize = false;
            WinShowTitleBar = true;
            WinSingleInstance = true;
            WinZType = GUI_WinZType.win_modal;
            SourceFilePath = string.Empty;

            Create_Controls();
            CalculateRenderArea(true);
            RenderTiles_Generate();

            DisplayDolly = new AvatarDolly(Manager.Avatar.SceneAppearance, null);
            // Stays hidden while only the file dialog is up; OnFileSelected makes it visible once
            // a file is chosen.
            cVisible = false;

            Form_FileDialog formBrowser = new Form_FileDialog("Import Animation");
            formBrowser.SetFileTypeFilter(".bvh");
            // An empty StartPath setting falls back to the process working directory.
            string starting_path = Manager.Settings.DebugConfig.GetString("Imports", "StartPath", string.Empty);
            if (starting_path == string.Empty)
            {
                starting_path = System.IO.Directory.GetCurrentDirectory();
            }
            formBrowser.List_PopulateFolder(starting_path);
            formBrowser.Event_OnCloseRequest = OnFileSelected;
            Manager.GUI.Form_Open(formBrowser);
        }
        private void Create_Controls()
        {
            Button_Close = new GUI_Button("Close", ButtonType.standard, new Delegate_ControlEvent(Event_ButtonCancel));
            Button_Upload = new GUI_Button("Upload", ButtonType.standard, new Delegate_ControlEvent(Event_ButtonUpload));
            
            Button_Close.SetAnchorRight(120, 100);
            Button_Close.SetAnchorBottom(10, 32);
            Button_Upload.SetAnchorRight(10, 100);
            Button_Upload.SetAnchorBottom(10, 32);
            // Upload is enabled only by OnAnimationLoaded, after playback has started.
            Button_Upload.cEnabled = false;
            Controls_AddChild(Button_Close);
            Controls_AddChild(Button_Upload);

            ModelRenderPreview = new RenderPreview(preview_width, preview_height, 20, 10);
            Controls_AddChild(ModelRenderPreview.ImageBox);
        }

        /// <summary>
        /// Runs as a background task queued from OnFileSelected, which is why it may block.
        /// </summary>
        private void Background_StartImport(BaseTaskEventArgs e)
        {
            // Polls every 100 ms until the dolly's geometry is loaded, because the importer needs
            // DisplayDolly.Asset_Model; there is no timeout.
            while (!DisplayDolly.GeometryLoaded)
            {
                Thread.Sleep(100);
            }
            AssetImporter = new ImportAnimation(BaseUtils.AssemblyPath, Program.GameCore.Content, DisplayDolly.Asset_Model);

            ModelRenderPreview.Model_Rotate = true;
            DisplayDolly.ShowSkeleton = true;
            ModelRenderPreview.SetModel(DisplayDolly, true);

            if (SourceFilePath != string.Empty)
            {
                if (AssetImporter.Import(SourceFilePath))
                {
                    // Loading finishes asynchronously in OnAnimationLoaded, which also releases
                    // the wait cursor.
                    AnimationClip = new AnimationClip(AssetImporter.JobRef, DisplayDolly, AssetImporter.Path_WorkingDir, OnAnimationLoaded);
                }
                else
                {
                    // OnAnimationLoaded will not run after a failed import, so the wait cursor is
                    // released here; Upload stays disabled.
                    Manager.GUI.Cursors.RemoveWaitCursorToken(WaitToken);
                    Form_MessageBox errorMsg = new Form_MessageBox("Import Error", "The selected animation file could not be imported.", Enum_MsgBoxButtons.OkOnly, null);
                    errorMsg.Show();
                }
            }
        }
        public override void Update(GameTime gTime)
        {
            ModelRenderPreview.Update(gTime);
            DisplayDolly.Update(gTime);
            base.Update(gTime);
        }
        public override void DrawRenderTargets()
        {
            ModelRenderPreview.Draw();
            base.DrawRenderTargets();
        }
        public override void Window_CloseRequest(IUIControl source)
        {
            // Close is disabled while an upload is in flight, so close requests are ignored until
            // OnUploadComplete re-enables it.
            if (Button_Close.cEnabled)
            {
                // The importer is still null if the window closes before an import started, as
                // when the file dialog is cancelled.
                AssetImporter?.ClearTemp();
                Manager.GUI.Form_Close(this);
                DisplayDolly?.Dispose();
            }
        }

        private void Event_ButtonUpload(IUIControl source)
        {
            // Disabling Close blocks Window_CloseRequest until the upload finishes.
            Button_Close.cEnabled = false;
            Button_Upload.cEnabled = false;
            Manager.GUI.Cursors.AddWaitCursorToken(WaitToken);
            // Only the first imported item is uploaded; OnUploadComplete finds it again by task
            // ID, so that ID has to match its key in ImportedItems.
            var uploadJob = AssetImporter.ImportedItems.Values.First();
            Manager.Assets.Asset_Upload(uploadJob, OnUploadComplete);
        }
        private void Event_ButtonCancel(IUIControl source)
        {
            Window_CloseRequest(source);
        }

        private void OnFileSelected(IUIControl source)
        {
            Form_FileDialog formBrowser = (Form_FileDialog)source;
            if (formBrowser.file_selected)
            {
                // Released by OnAnimationLoaded or by the import-failure branch.
                WaitToken = Manager.GUI.Cursors.AddWaitCursorToken();
                SourceFilePath = formBrowser.SelectedFileData.item_path;
                Manager.TaskQueue.QueueTask_Background(new TaskQueueWorkItem(Background_StartImport));
                cVisible = true;
            }
            else
            {
                // Cancelling the dialog closes this still-hidden form as well.
                Window_CloseRequest(source);
            }
            Manager.GUI.Form_Close(formBrowser);
        }
        private void OnAnimationLoaded(AnimationClip NewClip)
        {
            IsPlaying = DisplayDolly.mAnimation.PlayAnimation(NewClip);
            // If playback could not start, Upload stays disabled.
            Button_Upload.cEnabled = IsPlaying;
            Manager.GUI.Cursors.RemoveWaitCursorToken(WaitToken);
        }
        private void OnUploadComplete(BaseTaskEventArgs e)
        {
            AssetUploadJob JobData = AssetImporter.ImportedItems[e.TaskID];
            if (JobData.UploadState == Enum_UploadState.upload_success)
            {
                Manager.GUI.PopNotes.Create($"Animation '{JobData.InventoryName}' was added to inventory", UIGlobals.UITheme.ClipManager.ico_lrg_animation);
            }
            else
            {
                Form_MessageBox errorMsg = new Form_MessageBox("Upload Error", JobData.ErrorMsg, Enum_MsgBoxButtons.OkOnly, null);
                errorMsg.Show();
            }
            Manager.Inventory.RefreshFolder(Constants.FolderAnimation);
            Manager.GUI.Cursors.RemoveWaitCursorToken(WaitToken);
            // Close comes back, but Upload stays off, because only a new clip loading can enable
            // it again.
            Button_Close.cEnabled = true;
            Button_Upload.cEnabled = false;
        }
    }
}
