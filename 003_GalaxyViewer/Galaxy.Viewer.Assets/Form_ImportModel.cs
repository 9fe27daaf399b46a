/*
 * Runs a model import window: the constructor keeps the form hidden and opens a file dialog, and
 * picking a file starts Background_Import on the task queue. That background task imports through
 * ImportModel, waits for the preview geometry to load, then queues LoadDisplayModel on the update
 * loop to fill the preview and the statistics. Upload is a chain of callbacks: create an inventory
 * folder, upload the first pass of items, then the materials, then the rebuilt final model, using
 * the shared pending and error counters under a lock on AssetImporter. Button_Close stays disabled
 * while work runs, and every close request checks it. PrintMessage queues report lines onto the
 * update loop rather than writing to the text box directly.
 */
using System;
using System.IO;
using System.Threading;

using Microsoft.Xna.Framework;
using Galaxy.Common.Utils;
using Galaxy.Common.Assets;
using Galaxy.Common.Network.Packets;
using Galaxy.Common.Assets.Imports;
using Galaxy.Viewer.Mesh;
using Galaxy.Viewer.Utils;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.GUI.Controls;

namespace Galaxy.Viewer.Assets
{
	/// <summary>
	/// Import Model Form, Main Import Dialog
	/// </summary>
	internal class Form_ImportModel : UIWindow
	{
		/// <summary>
		/// Assigned to cName in the constructor; together with WinSingleInstance it identifies this
		/// window to the GUI manager.
		/// </summary>
		internal static string form_name = "ImpModel";

		/// <summary>
		/// Owns the import job (JobRef, JobName, working directory and the ImportedItems dictionary
		/// keyed by task Guid); the upload callbacks also lock on this object.
		/// </summary>
		private readonly ImportModel AssetImporter;
		/// <summary>
		/// Built from the importer's working directory after each successful import and disposed
		/// when the window closes.
		/// </summary>
		private BaseModel DisplayModel;
		/// <summary>
		/// Pixel size of the preview render target; the layout math in Create_Controls also uses it
		/// to place the panels below and beside the preview.
		/// </summary>
		private const int preview_width = 300;
		private const int preview_height = 300;

        //Form Controls
        GUI_Button      Button_Close;
        GUI_Button      Button_Reload;
        GUI_Button      Button_Upload;
        GUI_CheckBox    chkPreview_Rotate, chkPreview_BBox, chkPreview_Skele, chkPreview_Textures;
		GUI_CheckBox    chkUpload_InventoryTextures, chkUpload_InventoryMaterials, chkUpload_AsRigged, chkUpload_ReCenter, chkUpload_FlatMeshNodes;
		GUI_Label		lab_Vert, lab_Tris, lab_TexCount, lab_MeshCount, lab_MeshNodes, lab_BoneCount;
		GUI_Label		lab_DiskSize_ModGeo, lab_DiskSize_Textures, lab_RenderTime;

		GUI_TextMulti	TextReportBox;
		GUI_ProgressBar	ProgBar;

		//Upload Data
		int 				UploadsPending1;
		/// <summary>
		/// Counts material uploads that Asset_Upload accepted in the second pass;
		/// OnSecondaryUploadComplete counts it down. UploadsPending1 plays the same role for the
		/// first pass.
		/// </summary>
		int 				UploadsPending2;
		/// <summary>
		/// Sums failed uploads across all three upload stages; OnUploadModelComplete reads it to
		/// choose the final message.
		/// </summary>
		int 				UploadErrors;

		/// <summary>
		/// Draws the preview into an offscreen image whose ImageBox is added as a control.
		/// </summary>
		RenderPreview		ModelRenderPreview;

		private readonly DebugLogger Logger;
		/// <summary>
		/// Only LoadDisplayModel writes this, setting it false and mirroring it into the Refresh
		/// button.
		/// </summary>
		private bool ReloadRequired;

		/// <summary>
		/// An empty string means no file has been chosen, and Background_Import does nothing in
		/// that case.
		/// </summary>
		internal string SourceModelPath { get; set; }
		/// <summary>
		/// Set from the folder-creation task ID, which OnInventoryFolderReady has already checked
		/// equals AssetImporter.JobRef.
		/// </summary>
		private Guid ParentFolderID;
		/// <summary>
		/// Times only the preview draw in DrawRenderTargets; Update shows the result in the Render
		/// Time label.
		/// </summary>
		private readonly DebugTimer FrameTimer;
		/// <summary>
		/// Assigned when a file is picked, re-added by Refresh and Upload, and removed when an
		/// import or upload ends or fails.
		/// </summary>
		private Guid WaitToken;
		//--------------------------------------------------------------
		//	Form Constructor
		//--------------------------------------------------------------
		/// <summary>
		/// </summary>
		internal Form_ImportModel() : base(true)
		{
			//Instance Variables
			cName = form_name;
			cText = "Import Model";
			cWidth = 800;
			cHeight = 500;
			// Centres the window, e.g. a half height of 540 gives a top of 540 - 250 = 290.
			cTop = UIGlobals.ScreenHalfHeight - (cHeight/2);
			cLeft = UIGlobals.ScreenHalfWidth - (cWidth/2);

			WinCanResize = false;
			WinShowTitleBar = true;
			WinSingleInstance = true;
			WinZType = GUI_WinZType.win_pop_note;

			// Empty marks "no file yet" for Background_Import.
			SourceModelPath = String.Empty;
			FrameTimer = new DebugTimer(20);

			//logging
			if (Manager.Settings.DebugConfig.GetBool("Logging", "ModelImport", false))
			{
				// The logger exists only when the debug config enables import logging; otherwise
				// it stays null, which is why each use goes through ?.
				Logger = new DebugLogger(BaseUtils.AssemblyPath, "Model_Import");
			}
			//handler
			AssetImporter = new ImportModel(Manager.Assets.GetDefaultID.mat_blank, BaseUtils.AssemblyPath, Program.GameCore.Content, Logger);

			//Controls
            Create_Controls();

            CalculateRenderArea(true);
            RenderTiles_Generate();
			// OnModelFileSelected shows the form only after a file is picked.
			cVisible = false;//hide form until we have the scaffold import file first
			Form_FileDialog FileDialog = new Form_FileDialog("Import Model");
			// The filter lists the accepted extensions separated by '|'.
			FileDialog.SetFileTypeFilter(".dae|.x|.fbx|.obj");
			string ImportFolder = Manager.Settings.DebugConfig.GetString("Imports", "StartPath", String.Empty);
			// An empty StartPath setting falls back to the process working directory.
			if(ImportFolder == string.Empty)
			{
				ImportFolder = Directory.GetCurrentDirectory();
			}

			FileDialog.List_PopulateFolder(ImportFolder);
			// The dialog's close handler decides between starting the import and closing this
			// hidden form.
			FileDialog.Event_OnCloseRequest = OnModelFileSelected;
			Manager.GUI.Form_Open(FileDialog);
		}

		/// <summary>
		/// Create and Add Form Controls
		/// </summary>
		private void Create_Controls()
		{
			Button_Close = new GUI_Button("Close", ButtonType.standard, Event_ButtonCancel);
			Button_Upload = new GUI_Button("Upload", ButtonType.standard, Event_ButtonUpload);
			Button_Reload = new GUI_Button("Refresh", ButtonType.standard, Event_ButtonReload);

			Button_Close.SetAnchorRight(10, 100);
			Button_Close.SetAnchorBottom(10, 32);

			// Buttons are right-anchored relative to the width left of the preview: Upload sits
			// 800 - 300 - 230 = 270 px from the right and Refresh 380 px, so left to right the
			// order is Refresh, Upload, Close.
			Button_Upload.SetAnchorRight((cWidth - 300) - 230, 100);
			Button_Upload.SetAnchorBottom(10, 32);

			Button_Reload.SetAnchorRight((cWidth - 300) - 120, 100);
			Button_Reload.SetAnchorBottom(10, 32);

			// LoadDisplayModel enables Upload after a good import, and CheckChange_Upload enables
			// Refresh.
			Button_Upload.cEnabled = false;
			Button_Reload.cEnabled = false;

			Controls_AddChild(Button_Close);
			Controls_AddChild(Button_Reload);
			Controls_AddChild(Button_Upload);

			//render preview
			ModelRenderPreview = new RenderPreview(preview_width, preview_height, 10, 10);
			// Only the preview's image box is a child control; Update and DrawRenderTargets drive
			// the preview itself.
			Controls_AddChild(ModelRenderPreview.ImageBox);

			//Controls Panel 1 - Preview Options CheckBox
			GUI_Panel Panel_PreviewOptions = new GUI_Panel(string.Empty, false);
			Controls_AddChild(Panel_PreviewOptions);
			Panel_PreviewOptions.SetAnchorLeft(10, 300);
			// The options panel starts just below the preview, 15 + 300 = 315 px from the top, and
			// stretches to 5 px from the bottom.
			Panel_PreviewOptions.SetAnchorTopBottom(15 + preview_height, 5);
			PopulatePanel_PreviewOptions(Panel_PreviewOptions);


			//Controls Panel 2 - Model Stats
			GUI_Panel Panel_ModelStats = new GUI_Panel(string.Empty, false);
			Controls_AddChild(Panel_ModelStats);
			GUI_Panel Panel_UploadOptions = new GUI_Panel(string.Empty, false);
			Controls_AddChild(Panel_UploadOptions);

			//2nd Panel X Offset
			int X_Off2 = (cWidth - (300 + 20)) / 2;
			Panel_ModelStats.SetAnchorDefault(preview_width + 20, 10, X_Off2, preview_height);
			Panel_UploadOptions.SetAnchorDefault(300 + X_Off2, 10, X_Off2, preview_height);

			PopulatePanel_ModelStats(Panel_ModelStats);
			PopulatePanel_UploadOptions(Panel_UploadOptions);

            // This must follow PopulatePanel_PreviewOptions, which checks Rotate, so the preview
            // starts out rotating.
            ModelRenderPreview.Model_Rotate = chkPreview_Rotate.cSelected;

			//Import Report
			TextReportBox = new GUI_TextMulti(true, 0);
			// The report box is 800 - 300 - 30 = 470 px wide and sits 60 px from the bottom,
			// leaving room for the progress bar and buttons below it.
			TextReportBox.SetAnchorRight(10, (cWidth - 300) - 30);
			TextReportBox.SetAnchorBottom(10 + 50, 110);
			TextReportBox.cFont = UIGlobals.UITheme.Font_Small;
			Controls_AddChild(TextReportBox);

            //report progress
            ProgBar = new GUI_ProgressBar(String.Empty);
			ProgBar.SetAnchorRight(10, (cWidth - 300) - 30);
			// The bar sits 45 px from the bottom, under the report box. A maximum of 100 suits the
			// percentage steps of an import; upload changes it to the item count.
			ProgBar.SetAnchorBottom(35+10, 10);
			ProgBar.SetProgressMax(100f);
			Controls_AddChild(ProgBar);
		}

		/// <summary>
		/// Add Controls  to the Preview Options Panel
		/// </summary>
		private void PopulatePanel_PreviewOptions(GUI_Panel obPanel)
		{
			//Options controls
			int offset_y = 0;

			// Rows are spaced 25 px apart; each check box reports toggles to CheckChange_Preview.
			chkPreview_Rotate = new GUI_CheckBox("Rotate", false, CheckChange_Preview);
			chkPreview_Rotate.SetAnchorDefault(10, offset_y, -1, -1);
			offset_y += 25;

			chkPreview_BBox = new GUI_CheckBox("Show Bounding Box", false, CheckChange_Preview);
			chkPreview_BBox.SetAnchorDefault(10,offset_y, -1, -1);
			offset_y += 25;

			chkPreview_Skele = new GUI_CheckBox("Show Skeleton", false, CheckChange_Preview);
			chkPreview_Skele.SetAnchorDefault(10, offset_y, -1, -1);
			offset_y += 25;

			chkPreview_Textures = new GUI_CheckBox("Textures", false, CheckChange_Preview);
			chkPreview_Textures.SetAnchorDefault(10, offset_y, -1, -1);

			// Rotate and Textures start checked, while bounding box and skeleton start off.
			chkPreview_Rotate.cSelected = true;
			chkPreview_Textures.cSelected = true;

			obPanel.Controls_AddChild(chkPreview_Rotate);
			obPanel.Controls_AddChild(chkPreview_BBox);
			obPanel.Controls_AddChild(chkPreview_Skele);
			obPanel.Controls_AddChild(chkPreview_Textures);
		}

		/// <summary>
		/// Add Controls to the Model Statisctics Panel
		/// </summary>
		private void PopulatePanel_ModelStats(GUI_Panel obPanel)
		{
			// Lays out two columns of nine 30 px rows (270 px, within the 300 px panel):
			// right-aligned headers 85 px wide at x 10, and values at x 105.
			int OffsetY = 0;
			int OffsetX = 10;
			int LeftColW = 85;
			int rowH = 30;

			GUI_Label lab_MeshCountHeader = new GUI_Label("Mesh Count:");
			lab_MeshCountHeader.SetAnchorDefault(OffsetX, OffsetY, LeftColW, rowH);
			OffsetY += rowH;

			GUI_Label lab_VertHeader = new GUI_Label("Vertex:");
			lab_VertHeader.SetAnchorDefault(OffsetX, OffsetY, LeftColW, rowH);
			OffsetY += rowH;

			GUI_Label lab_TrisHeader = new GUI_Label("Triangles:");
			lab_TrisHeader.SetAnchorDefault(OffsetX, OffsetY, LeftColW, rowH);
			OffsetY += rowH;

			GUI_Label lab_TexCountHeader = new GUI_Label("Texture Count:");
			lab_TexCountHeader.SetAnchorDefault(OffsetX, OffsetY, LeftColW, rowH);
			OffsetY += rowH;

			GUI_Label lab_MeshNodesHeader = new GUI_Label("Mesh Nodes:");
			lab_MeshNodesHeader.SetAnchorDefault(OffsetX, OffsetY, LeftColW, rowH);
			OffsetY += rowH;

			GUI_Label lab_BoneCountHeader = new GUI_Label("Rig Bones:");
			lab_BoneCountHeader.SetAnchorDefault(OffsetX, OffsetY, LeftColW, rowH);
			OffsetY += rowH;

			GUI_Label lab_DiskSize_ModGeoHeader = new GUI_Label("Model Size:");
			lab_DiskSize_ModGeoHeader.SetAnchorDefault(OffsetX, OffsetY, LeftColW, rowH);
			OffsetY += rowH;

			GUI_Label lab_DiskSize_TexturesHeader = new GUI_Label("Texture Size:");
			lab_DiskSize_TexturesHeader.SetAnchorDefault(OffsetX, OffsetY, LeftColW, rowH);
			OffsetY += rowH;

			GUI_Label lab_RenderTimeHeader = new GUI_Label("Render Time:");
			lab_RenderTimeHeader.SetAnchorDefault(OffsetX, OffsetY, LeftColW, rowH);


			lab_VertHeader.cTextHAlign = UICHorizontalAlign.Right;
			lab_TrisHeader.cTextHAlign = UICHorizontalAlign.Right;
			lab_TexCountHeader.cTextHAlign = UICHorizontalAlign.Right;
			lab_MeshCountHeader.cTextHAlign = UICHorizontalAlign.Right;
			lab_MeshNodesHeader.cTextHAlign = UICHorizontalAlign.Right;
			lab_BoneCountHeader.cTextHAlign = UICHorizontalAlign.Right;
			lab_DiskSize_ModGeoHeader.cTextHAlign = UICHorizontalAlign.Right;
			lab_DiskSize_TexturesHeader.cTextHAlign = UICHorizontalAlign.Right;
			lab_RenderTimeHeader.cTextHAlign = UICHorizontalAlign.Right;

			obPanel.Controls_AddChild(lab_VertHeader);
			obPanel.Controls_AddChild(lab_TrisHeader);
			obPanel.Controls_AddChild(lab_TexCountHeader);
			obPanel.Controls_AddChild(lab_MeshCountHeader);
			obPanel.Controls_AddChild(lab_MeshNodesHeader);
			obPanel.Controls_AddChild(lab_BoneCountHeader);
			obPanel.Controls_AddChild(lab_DiskSize_ModGeoHeader);
			obPanel.Controls_AddChild(lab_DiskSize_TexturesHeader);
			obPanel.Controls_AddChild(lab_RenderTimeHeader);

			OffsetY = 0;
			OffsetX += LeftColW + 10;
			LeftColW = 100;

			// Values show "-" until LoadDisplayModel fills them in.
			lab_MeshCount = new GUI_Label("-");
			lab_MeshCount.SetAnchorDefault(OffsetX, OffsetY, LeftColW, rowH);
			OffsetY += rowH;

			lab_Vert = new GUI_Label("-");
			lab_Vert.SetAnchorDefault(OffsetX, OffsetY, LeftColW, rowH);
			OffsetY += rowH;

			lab_Tris = new GUI_Label("-");
			lab_Tris.SetAnchorDefault(OffsetX, OffsetY, LeftColW, rowH);
			OffsetY += rowH;

			lab_TexCount = new GUI_Label("-");
			lab_TexCount.SetAnchorDefault(OffsetX, OffsetY, LeftColW, rowH);
			OffsetY += rowH;

			lab_MeshNodes = new GUI_Label("-");
			lab_MeshNodes.SetAnchorDefault(OffsetX, OffsetY, LeftColW, rowH);
			OffsetY += rowH;

			lab_BoneCount = new GUI_Label("-");
			lab_BoneCount.SetAnchorDefault(OffsetX, OffsetY, LeftColW, rowH);
			OffsetY += rowH;

			lab_DiskSize_ModGeo = new GUI_Label("-");
			lab_DiskSize_ModGeo.SetAnchorDefault(OffsetX, OffsetY, LeftColW, rowH);
			OffsetY += rowH;

			lab_DiskSize_Textures = new GUI_Label("-");
			lab_DiskSize_Textures.SetAnchorDefault(OffsetX, OffsetY, LeftColW, rowH);
			OffsetY += rowH;

			lab_RenderTime = new GUI_Label("-");
			lab_RenderTime.SetAnchorDefault(OffsetX, OffsetY, LeftColW, rowH);

			lab_Vert.cFont = UIGlobals.UITheme.Font_Regular;
			lab_Tris.cFont = UIGlobals.UITheme.Font_Regular;
			lab_MeshCount.cFont = UIGlobals.UITheme.Font_Regular;
			lab_TexCount.cFont = UIGlobals.UITheme.Font_Regular;
			lab_MeshNodes.cFont = UIGlobals.UITheme.Font_Regular;
			lab_BoneCount.cFont = UIGlobals.UITheme.Font_Regular;
			lab_DiskSize_ModGeo.cFont = UIGlobals.UITheme.Font_Regular;
			lab_DiskSize_Textures.cFont = UIGlobals.UITheme.Font_Regular;
			lab_RenderTime.cFont = UIGlobals.UITheme.Font_Regular;

			obPanel.Controls_AddChild(lab_Vert);
			obPanel.Controls_AddChild(lab_Tris);
			obPanel.Controls_AddChild(lab_MeshCount);
			obPanel.Controls_AddChild(lab_TexCount);
			obPanel.Controls_AddChild(lab_MeshNodes);
			obPanel.Controls_AddChild(lab_BoneCount);
			obPanel.Controls_AddChild(lab_DiskSize_ModGeo);
			obPanel.Controls_AddChild(lab_DiskSize_Textures);
			obPanel.Controls_AddChild(lab_RenderTime);
		}

		/// <summary>
		/// Add Controls to the Upload Options Panel
		/// </summary>
		private void PopulatePanel_UploadOptions(GUI_Panel obPanel)
		{
			//Options controls
			int offset_y = 0;


			// Toggles go to CheckChange_Upload, which treats the two inventory options differently
			// from the rest.
			chkUpload_InventoryTextures = new GUI_CheckBox("Add textures to inventory", false, CheckChange_Upload);
			chkUpload_InventoryTextures.SetAnchorDefault(0, offset_y, -1, -1);
			offset_y += 25;

			chkUpload_InventoryMaterials = new GUI_CheckBox("Add materials to inventory", false, CheckChange_Upload);
			chkUpload_InventoryMaterials.SetAnchorDefault(0, offset_y, -1, -1);
			offset_y += 25;

			chkUpload_AsRigged = new GUI_CheckBox("Include animation rig", false, CheckChange_Upload); 
			chkUpload_AsRigged.SetAnchorDefault(0, offset_y, -1, -1);
			offset_y += 25;

			chkUpload_ReCenter = new GUI_CheckBox("Centre model", false, CheckChange_Upload);
			chkUpload_ReCenter.SetAnchorDefault(0, offset_y, -1, -1);
			offset_y += 25;

			chkUpload_FlatMeshNodes = new GUI_CheckBox("Flatten mesh nodes", false, CheckChange_Upload);
			chkUpload_FlatMeshNodes.SetAnchorDefault(0, offset_y, -1, -1);

			obPanel.Controls_AddChild(chkUpload_InventoryTextures);
			obPanel.Controls_AddChild(chkUpload_InventoryMaterials);
			obPanel.Controls_AddChild(chkUpload_AsRigged);
			obPanel.Controls_AddChild(chkUpload_ReCenter);
			obPanel.Controls_AddChild(chkUpload_FlatMeshNodes);

			// Rig and flatten start on; Background_Import copies them into the importer options on
			// each run.
			chkUpload_AsRigged.cSelected = true;
			chkUpload_FlatMeshNodes.cSelected = true;
		}

		//--------------------------------------------------------------
		//	Updates + Draws
		//--------------------------------------------------------------

		/// <summary>
		/// Update Frame Logic
		/// </summary>
		public override void Update(GameTime gTime)
		{
			// Shows the time measured by the previous DrawRenderTargets call.
			lab_RenderTime.cText = FrameTimer.ToString();
			ModelRenderPreview.Update(gTime);

			base.Update(gTime);
		}

		/// <summary>
		/// Render offline textures
		/// </summary>
		public override void DrawRenderTargets()
		{
			// The timer brackets only the preview draw, not the base form's render targets.
			FrameTimer.Timer_Start();
			ModelRenderPreview.Draw();
			FrameTimer.Timer_Stop();

			base.DrawRenderTargets();
		}

		//--------------------------------------------------------------
		//	Events
		//--------------------------------------------------------------
        /// <summary>
        /// Window CLose Requested Event
        /// </summary>
		public override void Window_CloseRequest(IUIControl source)
        {
			// Close is disabled while an import or upload runs, so title-bar and Close requests
			// are ignored until the work ends. When allowed, the importer's temp data is cleared,
			// the log is flushed, the form is closed and any display model is disposed.
			if (Button_Close.cEnabled == true)
			{
				AssetImporter.ClearTemp();
				Logger?.WriteToFile();

				Manager.GUI.Form_Close(this);
				DisplayModel?.Dispose();
			}			
        }

		/// <summary>
		/// Cancel Button Event
		/// </summary>
		private void Event_ButtonCancel(IUIControl source)
		{
			Window_CloseRequest(source);
		}

		/// <summary>
		/// Upload Button Event
		/// </summary>
		private void Event_ButtonUpload(IUIControl source)
		{
			// Close and Upload stay disabled until the upload chain ends or folder creation fails.
			Button_Close.cEnabled = false;
			Button_Upload.cEnabled = false;
            Manager.GUI.Cursors.AddWaitCursorToken(WaitToken);
            ProgBar.SetProgress(0f);
            ProgBar.cVisible = true;

			PrintMessage("Uploading imported assets...", Color.Silver);
			// OnInventoryFolderReady receives the result and continues the chain only if the
			// response task ID matches JobRef.
			Manager.Inventory.CreateNewFolder(Constants.FolderModels, AssetImporter.JobRef, AssetImporter.JobName, OnInventoryFolderReady);
		}

		/// <summary>
		/// Reload Button Event
		/// </summary>
		private void Event_ButtonReload(IUIControl source)
		{
            Manager.GUI.Cursors.AddWaitCursorToken(WaitToken);
			// Resets the importer before re-running the import on the same SourceModelPath with
			// the current option check boxes.
			AssetImporter.ResetImporter();
			Manager.TaskQueue.QueueTask_Background(new TaskQueueWorkItem(Background_Import));
		}

		/// <summary>
		/// Background thread to process the imported file
		/// </summary>
		private void Background_Import(BaseTaskEventArgs e)
		{
			// This runs on a background task but sets control state directly. Only the preview
			// hookup and statistics go through LoadDisplayModel on the update loop, and report
			// lines go through PrintMessage. Progress steps are 0, 20, 80 and 100.
			if (SourceModelPath != String.Empty)
			{
				Button_Reload.cEnabled = false;
				Button_Upload.cEnabled = false;
				ProgBar.SetProgressMax(100f);
				ProgBar.SetProgress(0f);
				ProgBar.cVisible = true;

				PrintMessage("Importing model...", Color.Silver);   
				AssetImporter.Option_IncludeRig = chkUpload_AsRigged.cSelected;
				AssetImporter.Option_FlattenMeshNodes = chkUpload_FlatMeshNodes.cSelected;

				ModelRenderPreview.UnloadModel();
				ProgBar.SetProgress(20f);
				if (AssetImporter.Import(SourceModelPath) == true)
				{
					ProgBar.SetProgress(80f);

					#region UI Flags
					// A model without skin data has the rig option cleared and locked, so later
					// refreshes also import without a rig.
					if (AssetImporter.SkinDataFound == false)
					{
						chkUpload_AsRigged.cEnabled = false;
						chkUpload_AsRigged.cSelected = false;
					}

					// The skeleton preview can be toggled only when skin data exists and the rig
					// option is still on.
					if (AssetImporter.SkinDataFound == false || chkUpload_AsRigged.cSelected == false)
					{
						chkPreview_Skele.cEnabled = false;
						chkPreview_Skele.cSelected = false;
					}
					else
					{
						chkPreview_Skele.cEnabled = true;
					}
					#endregion UI Flags

					AssetImporter.BuildPreviewModel();
					// Polls every 100 ms until GeometryLoaded is true; this background thread
					// stays in the loop until then.
					DisplayModel = new BaseModel(AssetImporter.JobRef, AssetImporter.Path_WorkingDir);
					Logger?.AddLine("Background Thread Waiting For Asset Load...");
					while (DisplayModel.GeometryLoaded == false)
					{
						System.Threading.Thread.Sleep(100);
					}
					Logger?.AddLine("Background Thread Ending... OK!");
					ProgBar.SetProgress(100f); //finish!

					// Queued on the update loop so the preview and labels are set there, not from
					// this thread.
					Manager.TaskQueue.QueueTask_LoopUpdate(new TaskQueueWorkItem(LoadDisplayModel));
				}
				else
				{
					// On failure Close is re-enabled and the wait cursor removed, while Upload and
					// Refresh stay disabled.
					PrintMessage("Import Failed: " + AssetImporter.ErrorMsg, Color.Red);
					Button_Close.cEnabled = true;
                    Manager.GUI.Cursors.RemoveWaitCursorToken(WaitToken);
                }
			}
		}

		private void OnModelFileSelected(IUIControl source)
		{
			Form_FileDialog dialog = (Form_FileDialog)source;
			// The wait-cursor token is created here and later reused by Refresh and Upload.
			if (dialog.file_selected == true)
			{
				SourceModelPath = dialog.SelectedFileData.item_path;
                WaitToken = Manager.GUI.Cursors.AddWaitCursorToken();
                Manager.TaskQueue.QueueTask_Background(new TaskQueueWorkItem(Background_Import));
				cVisible = true;
			}
			else
			{
				// Dismissing the dialog without a file routes to Window_CloseRequest, which closes
				// this still-hidden form if Close is enabled.
				Window_CloseRequest(source);
			}
			// The dialog is closed in both cases.
			Manager.GUI.Form_Close(dialog);
		}

		private void OnInventoryFolderReady(BaseTaskEventArgs e)
		{
			NetResponse_Generic response = (NetResponse_Generic)e.RequestObject;
			// The folder reply must belong to this import job and report success; otherwise the
			// upload is abandoned and the form unlocked.
			if (AssetImporter.JobRef == e.TaskID && response.ResultCode == Enum_NetworkResponse.Success)
			{
				ParentFolderID = e.TaskID;
				//loop the export file, assign the inventory folder
				foreach (Guid key in AssetImporter.ImportedItems.Keys)
				{
					// Models always go into the new folder, while textures and materials go there
					// only if their check box is set. Items not matched keep their existing
					// TargetInventoryFolder.
					if (AssetImporter.ImportedItems[key].AssetType == Enum_AssetType.Model)
					{
						AssetImporter.ImportedItems[key].TargetInventoryFolder = ParentFolderID;
					}
					if (AssetImporter.ImportedItems[key].AssetType == Enum_AssetType.Texture && chkUpload_InventoryTextures.cSelected == true)
					{
						AssetImporter.ImportedItems[key].TargetInventoryFolder = ParentFolderID;
					}
					if (AssetImporter.ImportedItems[key].AssetType == Enum_AssetType.Material && chkUpload_InventoryMaterials.cSelected == true)
					{
						AssetImporter.ImportedItems[key].TargetInventoryFolder = ParentFolderID;
					}
				}

				//loop the export file twice, 1st, upload the base textures & mesh, and change override data
				ProgBar.SetProgressMax(AssetImporter.ImportedItems.Count);
				foreach (AssetUploadJob assetUpload in AssetImporter.ImportedItems.Values)
				{
					// The first pass uploads everything except models and materials. The pending
					// count rises only when Asset_Upload returns true, so it can be lower than
					// ImportedItems.Count, as the two log lines report.
					if (assetUpload.AssetType != Enum_AssetType.Model && assetUpload.AssetType != Enum_AssetType.Material)
					{
						if (Manager.Assets.Asset_Upload(assetUpload, OnPrimaryUploadComplete) == true)
						{
							UploadsPending1++;
						}
					}
				}

				Logger?.AddLine($"Total Upload Jobs (Including Duplicates) {AssetImporter.ImportedItems.Count}...");
				Logger?.AddLine($"Uploading {UploadsPending1} unique textures and geometries...");

			}
			else
			{
				PrintMessage("Upload Failed: inventory folder could not be created", Color.Red);
				Manager.GUI.Cursors.RemoveWaitCursorToken(WaitToken);
				ProgBar.cVisible = false;
				Button_Close.cEnabled = true;
			}
		}

		private void OnPrimaryUploadComplete(BaseTaskEventArgs e)
		{
			//single thread access lock
			lock (AssetImporter)
			{
				// The lock serialises the counter updates from concurrent completions. An unknown
				// task ID skips the bookkeeping but still reaches the pending check.
				if (AssetImporter.ImportedItems.ContainsKey(e.TaskID) == true)
				{
					AssetUploadJob job = AssetImporter.ImportedItems[e.TaskID];
					if (job.UploadState == Enum_UploadState.upload_success)
					{
						if (job.AssetType != Enum_AssetType.Animation)
						{
							//avoiding the gesture success messages
							PrintMessage("Uploaded " + job.InventoryName, Color.Silver);
						}

						// Applying a job's override before the second pass lets materials pick up
						// the uploaded asset IDs.
						if (job.OverrideID != Guid.Empty)
						{
							AssetImporter.ApplyOverride(job);
						}
					}
					else
					{
						PrintMessage(job.ErrorMsg, Color.Red);
						UploadErrors++;
					}

					UploadsPending1--;
					ProgBar.SetProgress(1f, true);
				}
				// Only the callback that brings the count to zero continues; e.g. with three
				// uploads, the third takes it from 1 to 0 and starts the material pass.
				if (UploadsPending1 > 0) return;
			}

			//loop the export file twice, 2nd, upload the materials with the primary override data
			foreach (AssetUploadJob assetUpload in AssetImporter.ImportedItems.Values)
			{
				if (assetUpload.AssetType == Enum_AssetType.Material)
				{
					// Materials go up only after every first-pass override has been applied, and
					// OnSecondaryUploadComplete finishes them.
					if (Manager.Assets.Asset_Upload(assetUpload, OnSecondaryUploadComplete) == true)
					{
						UploadsPending2++;
					}
				}
			}
			Logger?.AddLine($"Uploading {UploadsPending2} unique materials...");
			// a model without materials of its own goes up now, as the last material upload would send it
			if (UploadsPending2 == 0)
			{
				Manager.Assets.Asset_Upload(AssetImporter.ReBuildFinalModel(), OnUploadModelComplete);
			}
		}

		private void OnSecondaryUploadComplete(BaseTaskEventArgs e)
		{
			//single thread access lock
			lock (AssetImporter)
			{
				if (AssetImporter.ImportedItems.ContainsKey(e.TaskID) == true)
				{
					AssetUploadJob job = AssetImporter.ImportedItems[e.TaskID];
					if (job.UploadState == Enum_UploadState.upload_success)
					{
						PrintMessage("Uploaded " + job.InventoryName, Color.Silver);

						// Material overrides are applied before ReBuildFinalModel so the final
						// model can reference the uploaded materials.
						if (job.OverrideID != Guid.Empty)
						{
							AssetImporter.ApplyOverride(job);
						}
					}
					else
					{
						PrintMessage(job.ErrorMsg, Color.Red);
						UploadErrors++;
					}

					UploadsPending2--;
					ProgBar.SetProgress(1f, true);
				}
				// As in the first pass, only the last completing material upload goes on to upload
				// the model.
				if (UploadsPending2 > 0) return;
			}

			//all base assets uploaded, upload the final model lod
			AssetUploadJob modelUpload = AssetImporter.ReBuildFinalModel();
			Manager.Assets.Asset_Upload(modelUpload, OnUploadModelComplete);
		}

		private void OnUploadModelComplete(BaseTaskEventArgs e)
		{
			//single thread access lock
			lock (AssetImporter)
			{
				// A task ID not found in ImportedItems prints nothing, but the wrap-up below still
				// runs.
				if (AssetImporter.ImportedItems.ContainsKey(e.TaskID) == true)
				{
					AssetUploadJob job = AssetImporter.ImportedItems[e.TaskID];

					if (job.UploadState == Enum_UploadState.upload_success)
					{
						PrintMessage("Uploaded " + job.InventoryName, Color.Silver);
					}
					else
					{
						PrintMessage(job.ErrorMsg, Color.Red);
						UploadErrors++;
					}
				}
			}
			ProgBar.SetProgress(1f, true);

			// UploadErrors holds failures from all three stages, so one failed texture is enough
			// to give the orange summary.
			if (UploadErrors == 0)
			{
				PrintMessage("Model upload complete!", Color.LimeGreen);
				Manager.GUI.PopNotes.Create("Model was added to inventory", UIGlobals.UITheme.ClipManager.ico_lrg_model);
			}
			else
			{
				PrintMessage($"Upload finished with {UploadErrors} errors!", Color.Orange);
			}
			// Refreshes the target folder and unlocks the form. Upload stays disabled after an
			// upload.
			Manager.Inventory.RefreshFolder(ParentFolderID);
            Manager.GUI.Cursors.RemoveWaitCursorToken(WaitToken);
            ProgBar.cVisible = false;
			Button_Close.cEnabled = true;
		}

		//--------------------------------------------------------------
		//	Control events
		//--------------------------------------------------------------

        /// <summary>
        /// Check Box State Change Events - Preview Options
        /// </summary>
        private void CheckChange_Preview(IUIControl source)
        {
			//instantly update the UI value
			source.cSelected = !source.cSelected;

            // Check boxes are matched by cIndex, not by reference.
            if (source.cIndex == chkPreview_Rotate.cIndex)
            {
                ModelRenderPreview.Model_Rotate = source.cSelected;
            }
            else if (source.cIndex == chkPreview_BBox.cIndex)
            {
				// Before the first successful import there is no display model, so the toggle only
				// updates the check box.
				if (ModelRenderPreview.DisplayModel != null)
				{
					ModelRenderPreview.DisplayModel.ShowBounding = source.cSelected;
				}
            }
            else if (source.cIndex == chkPreview_Skele.cIndex)
            {
				if (ModelRenderPreview.DisplayModel != null)
				{
					ModelRenderPreview.DisplayModel.ShowSkeleton = source.cSelected;
				}
            }
        }

		/// <summary>
		/// Check Box State Change Events - Upoload Options
		/// </summary>
		private void CheckChange_Upload(IUIControl source)
		{
			source.cSelected = !source.cSelected;
			// The inventory placement options are read only at upload time. Any other option
			// changes the imported data, so Upload is locked until Refresh re-imports.
			if (source.cIndex != chkUpload_InventoryTextures.cIndex && source.cIndex != chkUpload_InventoryMaterials.cIndex)
			{
				Button_Upload.cEnabled = false;
				Button_Reload.cEnabled = true;
			}
		}

		private void LoadDisplayModel(BaseTaskEventArgs e)
		{
			Logger?.AddSectionHeader("Loading Display Model");

			//Show Geometry
			if (DisplayModel.GroupBounding.BoundingDiagonal < 0.01f)
			{
				// A bounding diagonal under 0.01 is treated as empty geometry: the error is
				// reported and logged, and Close is enabled while Upload stays disabled.
				string strError = "Error: Zero Bounding Volume!";
				PrintMessage(strError, Color.Red);
				Logger?.AddLine(strError);
				Logger?.WriteToFile();
				Button_Close.cEnabled = true;
			}
			else
			{
				#region Disaplay Stats 
				// Totals cover every part of every mesh, e.g. two parts with 100 and 50 vertices
				// give 150.
				int vertNum = 0;
				int primNum = 0;

				foreach (BaseMesh mesh in DisplayModel.GetMeshList)
				{
					foreach (BaseMeshPart part in mesh.GetParts)
					{
						vertNum += part.AssetGeometry.NumVertices;
						primNum += part.AssetGeometry.PrimCount;
					}
				}

				DisplayModel.ShowBounding = chkPreview_BBox.cSelected;
				ModelRenderPreview.SetModel(DisplayModel, true);
				// The bone count label is greyed out when there is no skin data or the rig option
				// is off.
				lab_BoneCount.cEnabled = (AssetImporter.SkinDataFound == false || chkUpload_AsRigged.cSelected == false) ? false : true;

				// "#,##0" adds group separators, e.g. 12345 shows as 12,345 under a comma-grouping
				// culture.
				lab_Vert.cText			= vertNum.ToString("#,##0");
				lab_Tris.cText			= primNum.ToString("#,##0");
				lab_MeshCount.cText		= DisplayModel.GetMeshList.Count.ToString();
				// The texture count label shows the model's unique material count.
				lab_TexCount.cText		= DisplayModel.Asset_Model.UniqueMaterials.Count.ToString();
				lab_BoneCount.cText		= AssetImporter.NodeCount_Rig.ToString();
				lab_MeshNodes.cText		= AssetImporter.NodeCount_Mesh.ToString();
				lab_DiskSize_ModGeo.cText	= GalaxyMathHelper.StringFormatBytes(AssetImporter.AssetDiskSpace_ModelGeo);
				lab_DiskSize_Textures.cText = GalaxyMathHelper.StringFormatBytes(AssetImporter.AssetDiskSpace_TexMat);

				Logger?.AddLine("Total Verts", vertNum.ToString("#,##0"));
				Logger?.AddLine("Total Tris", primNum.ToString("#,##0"));
				Logger?.AddLine("Total Textures", DisplayModel.Asset_Model.UniqueMaterials.Count.ToString());
				Logger?.AddSectionHeader("Import Complete");

				PrintMessage("Model import complete!", Color.LimeGreen);
				// After a good import Refresh is disabled until an upload option changes, and
				// Upload is enabled.
				ReloadRequired = false;
				Button_Reload.cEnabled = ReloadRequired;
				Button_Upload.cEnabled = true;
				#endregion Disaplay States 
			}

			// Both outcomes hide the bar and remove the wait cursor added for this import.
			ProgBar.cVisible = false;
            Manager.GUI.Cursors.RemoveWaitCursorToken(WaitToken);
        }

        //--------------------------------------------------------------
        //	Helper Functions
        //--------------------------------------------------------------
		/// <summary>
		/// Text Log Update 
		/// </summary>
		private void PrintMessage(string strMessage, Color TxtColor)
		{
			// Lines in any colour other than Silver pass true for the third argument. The add is
			// queued on the update loop, so background threads and upload callbacks can call this
			// without touching the text box directly.
			var data = GUI_TextMulti.CreateTextLine(string.Empty, strMessage, TxtColor != Color.Silver, TxtColor);
			Manager.TaskQueue.QueueTask_LoopUpdate(new TaskQueueWorkItem(TextReportBox.Data_AddLine, data));
		}
	}
}
