/*
 * Provides a window that builds a material from three texture slots: the base texture, the normal
 * map and the specular map. It starts either from the default blank material or from an inventory
 * item's material. The constructor requests the source material; OnMaterialLoaded clones it into
 * an editable copy with a new asset ID and requests each referenced texture. OnTextureReady then
 * fills the image boxes and counts down the outstanding loads in TexLoadWaiting. The window stays
 * disabled, holding a wait cursor token, until that count reaches zero. Dropping a full-permission
 * inventory texture on a slot swaps that reference and repeats the wait, and Upload serialises the
 * copy for OnUploadComplete to finish.
 */
using System;
using Microsoft.Xna.Framework;
using Galaxy.Common;
using Galaxy.Common.Utils;
using Galaxy.Common.Assets;
using Galaxy.Common.IO;
using Galaxy.Viewer.Inventory;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.GUI.Controls;

namespace Galaxy.Viewer.Assets
{
    /// <summary>
    /// A main edit window for editing or creating a material asset.
    /// </summary>
	class Form_EditMaterial : UIWindow
	{
		/// <summary>
		/// Prefix of the window name; JobRef is appended to it so that each material gets its own
		/// window name.
		/// </summary>
		internal static string form_name = "EditMat";

		readonly int ImageSize;
		GUI_ImageBox UI_ImageTexture;
		GUI_ImageBox UI_ImageNormal;
		GUI_ImageBox UI_ImageSpecular;
		GUI_Button Button_Close;
		GUI_Button Button_Upload;

		/// <summary>
		/// WaitToken holds the current wait-cursor token and is replaced whenever a new wait
		/// starts. JobRef is a fresh ID for a new material, or the inventory ID of the edited item.
		/// </summary>
		Guid WaitToken, JobRef;
		readonly IO_Material AssetWriter;
		AssetUploadJob UploadJob;
		readonly bool CreatingNew;
		readonly InventoryItem InvItem;



		/// <summary>
		/// The loaded source material is never edited; Material_Edit is a clone that receives all
		/// changes, and the two are compared to decide whether an upload is needed.
		/// </summary>
		Asset_Material Material_Original;
		Asset_Material Material_Edit;
		Asset_Texture AssetTexture;
		Asset_Texture AssetNormal;
		Asset_Texture AssetSpecular;
		/// <summary>
		/// Number of texture callbacks still expected before the window is re-enabled.
		/// </summary>
		int TexLoadWaiting = 0;


		internal Form_EditMaterial()
		    : this(null)
		{
		}


		internal Form_EditMaterial(InventoryItem invItem)
			: base(true)
		{
			ImageSize = 200;
			InvItem = invItem;
			CreatingNew = invItem == null;
			JobRef = (CreatingNew) ? Guid.NewGuid() : invItem.InvID;

			cName = form_name + JobRef.ToString("N");
			cText = (CreatingNew) ? "Create Material" : "Edit Material";
			// Three 200-pixel slots plus 80 pixels of gaps and margin give a window 680 pixels
			// wide.
			cWidth = ImageSize * 3 + 80;
			cHeight = 450;
			cTop = UIGlobals.ScreenHalfHeight - 200;
			cLeft = UIGlobals.ScreenHalfWidth - cWidth / 2;

			WinCanResize = false;
			WinShowTitleBar = true;
			WinSingleInstance = true;

			// Input stays blocked until the material and all its textures have loaded;
			// OnTextureReady turns it back on.
			cEnabled = false;

			Create_Controls();
			CalculateRenderArea(true);
			RenderTiles_Generate();

			WaitToken = Manager.GUI.Cursors.AddWaitCursorToken();
			AssetWriter = new IO_Material();

			if (CreatingNew)
			{
				// A new material starts as a copy of the default blank material.
				Material_Original = Manager.Assets.GetAsset<Asset_Material>(Manager.Assets.GetDefaultID.mat_blank, OnMaterialLoaded);
			}
			else
			{
				Material_Original = Manager.Assets.GetAsset<Asset_Material>(invItem.AssetID, OnMaterialLoaded);
			}
		}


		void Create_Controls()
		{
			Button_Close = new GUI_Button("Close", ButtonType.standard, Event_ButtonCancel);
			Button_Upload = new GUI_Button("Upload", ButtonType.standard, Event_ButtonUpload);
			Button_Close.SetAnchorRight(120, 100);
			Button_Close.SetAnchorBottom(10, 32);
			Button_Upload.SetAnchorRight(10, 100);
			Button_Upload.SetAnchorBottom(10, 32);
			Button_Upload.cEnabled = false;

			Controls_AddChild(Button_Close);
			Controls_AddChild(Button_Upload);


			// Every slot first shows the same placeholder import backdrop until its own texture
			// arrives.
			var tex = Manager.Assets.GetAsset<Asset_Texture>(Manager.Assets.GetDefaultID.tex_bdrop_import, Manager_Assets.PathData);

			UI_ImageTexture = new GUI_ImageBox(tex.GetTexture, tex.GetTexture.Bounds, true, true);
			UI_ImageTexture.cDragType = Enum_DDType.Target;

			UI_ImageNormal = new GUI_ImageBox(tex.GetTexture, tex.GetTexture.Bounds, true, true);
			UI_ImageNormal.cDragType = Enum_DDType.Target;

			UI_ImageSpecular = new GUI_ImageBox(tex.GetTexture, tex.GetTexture.Bounds, true, true);
			UI_ImageSpecular.cDragType = Enum_DDType.Target;


			// Slots run left to right with 20-pixel gaps, giving x positions of 20, 240 and 460.
			int n = 20;
			UI_ImageTexture.SetAnchorDefault(n, 30, ImageSize, ImageSize);
			n += 20 + ImageSize;
			UI_ImageNormal.SetAnchorDefault(n, 30, ImageSize, ImageSize);
			n += 20 + ImageSize;
			UI_ImageSpecular.SetAnchorDefault(n, 30, ImageSize, ImageSize);

			Controls_AddChild(UI_ImageTexture);
			Controls_AddChild(UI_ImageNormal);
			Controls_AddChild(UI_ImageSpecular);

			var label_tex = new GUI_Label("Texture");
			label_tex.cTextHAlign = UICHorizontalAlign.Centre;
			var label_normal = new GUI_Label("Normal Map");
			label_normal.cTextHAlign = UICHorizontalAlign.Centre;
			var label_spec = new GUI_Label("Specular Map");
			label_spec.cTextHAlign = UICHorizontalAlign.Centre;

			// Labels sit in the 20-pixel band above the images, which start at y = 30.
			label_tex.SetAnchorDefault(UI_ImageTexture.cLeft, 10, ImageSize, 20);
			label_normal.SetAnchorDefault(UI_ImageNormal.cLeft, 10, ImageSize, 20);
			label_spec.SetAnchorDefault(UI_ImageSpecular.cLeft, 10, ImageSize, 20);
			Controls_AddChild(label_tex);
			Controls_AddChild(label_normal);
			Controls_AddChild(label_spec);
		}



		public override void Window_CloseRequest(IUIControl source)
		{
			// Closing is tied to the Close button's enabled state, so close requests do nothing
			// while that button is disabled.
			if (Button_Close.cEnabled)
			{
				Manager.GUI.Form_Close(this);
			}
		}



		public override void DragDrop_DropAction(IUIControl source, IUIControl target)
		{
			// Drops are ignored while the window is disabled, so no second texture can be dropped
			// while one is still loading.
			if (cEnabled && source is GUI_TreeViewItem)
			{
				GUI_TreeViewItem item = source as GUI_TreeViewItem;
				InventoryItem invItem = Manager.Inventory.GetInventoryEntity<InventoryItem>(item.GetItemRef);
				if (invItem != null && invItem.InvType == Enum_AssetType.Texture)
				{
					if (invItem.Perms.IsFullPerm)
					{
						// The slot is found by comparing control indices. Dropping the texture a
						// slot already uses falls through to the early return, so no reload and no
						// wait starts.
						if (target.cIndex == UI_ImageTexture.cIndex && Material_Edit.TextureRef != invItem.AssetID)
						{
							Material_Edit.TextureRef = invItem.AssetID;
							AssetTexture = Manager.Assets.GetAsset<Asset_Texture>(invItem.AssetID, OnTextureReady);
						}
						else if (target.cIndex == UI_ImageNormal.cIndex && Material_Edit.NormalMapRef != invItem.AssetID)
						{
							Material_Edit.NormalMapRef = invItem.AssetID;
							AssetNormal = Manager.Assets.GetAsset<Asset_Texture>(invItem.AssetID, OnTextureReady);
						}
						else if (target.cIndex == UI_ImageSpecular.cIndex && Material_Edit.SpecularMapRef != invItem.AssetID)
						{
							Material_Edit.SpecularMapRef = invItem.AssetID;
							AssetSpecular = Manager.Assets.GetAsset<Asset_Texture>(invItem.AssetID, OnTextureReady);
						}
						else
						{
							return;
						}

						// Exactly one texture load is now outstanding, and the form stays disabled
						// until OnTextureReady receives it.
						cEnabled = false;
						TexLoadWaiting = 1;
						WaitToken = Manager.GUI.Cursors.AddWaitCursorToken();
					}
					else
					{
						Form_MessageBox tmp_msg = new Form_MessageBox("Material Edit", "Inventory textures must have full permissions to be used to create a material", Enum_MsgBoxButtons.OkOnly, null);
						tmp_msg.Show();
					}
				}
			}
		}


        private void OnMaterialLoaded(BaseTaskEventArgs e)
        {
			if (Material_Original.GetState == Enum_AssetState.Loaded)
			{
				// The edit copy gets a new asset ID, which the upload job later sends as the
				// asset's ID.
				Material_Edit = Asset_Material.Clone(Material_Original, Guid.NewGuid());

				// The base texture is always requested, so the count starts at 1, and each
				// non-empty normal or specular reference adds one. For example, a material with a
				// normal map but no specular map waits for 2 callbacks.
				TexLoadWaiting = 1;
				AssetTexture = Manager.Assets.GetAsset<Asset_Texture>(Material_Edit.TextureRef, OnTextureReady);
				if (Material_Edit.NormalMapRef != Guid.Empty)
				{
					TexLoadWaiting++;
					AssetNormal = Manager.Assets.GetAsset<Asset_Texture>(Material_Edit.NormalMapRef, OnTextureReady);
				}
				if (Material_Edit.SpecularMapRef != Guid.Empty)
				{
					TexLoadWaiting++;
					AssetSpecular = Manager.Assets.GetAsset<Asset_Texture>(Material_Edit.SpecularMapRef, OnTextureReady);
				}
			}
			else
			{
				Form_MessageBox t = new Form_MessageBox("Material Load Error", "The material asset could not be loaded. Viewer cache maybe corrupt", Enum_MsgBoxButtons.OkOnly, null);
				t.Show();
				Manager.GUI.Cursors.RemoveWaitCursorToken(WaitToken);
				// This goes through Window_CloseRequest, which closes only while the Close button
				// is enabled.
				Window_CloseRequest(this);
			}
		}



		void OnTextureReady(BaseTaskEventArgs e)
		{
			//It is possible that a request would work for something that has been updated since,
			//so we need to check to see if what we got is what we asked for
			if ((e.RequestObject as Asset_Texture).GetState == Enum_AssetState.Loaded)
			{
				// A callback fills a slot only if its task ID equals that slot's current reference
				// and the slot's OptionalTag does not already hold that ID. A callback for a
				// reference that has since been replaced matches no slot and returns without
				// changing the count.
				if (e.TaskID == Material_Edit.TextureRef && UI_ImageTexture.OptionalTag != e.TaskID)
				{
					UI_ImageTexture.SetTexture(AssetTexture.GetTexture, AssetTexture.GetTexture.Bounds, true, true);
					UI_ImageTexture.OptionalTag = e.TaskID;
				}
				else if (e.TaskID == Material_Edit.NormalMapRef && UI_ImageNormal.OptionalTag != e.TaskID)
				{
					UI_ImageNormal.SetTexture(AssetNormal.GetTexture, AssetNormal.GetTexture.Bounds, true, true);
					UI_ImageNormal.OptionalTag = e.TaskID;
				}
				else if (e.TaskID == Material_Edit.SpecularMapRef && UI_ImageSpecular.OptionalTag != e.TaskID)
				{
					UI_ImageSpecular.SetTexture(AssetSpecular.GetTexture, AssetSpecular.GetTexture.Bounds, true, true);
					UI_ImageSpecular.OptionalTag = e.TaskID;
				}
				else
				{
					return;
				}

				// When the last expected texture arrives, the wait cursor is released and the form
				// is enabled.
				TexLoadWaiting--;
				if (TexLoadWaiting < 1)
				{
					Manager.GUI.Cursors.RemoveWaitCursorToken(WaitToken);
					cEnabled = true;
					// Upload is offered for any new material. For an existing one it is offered
					// only when the item allows modify and Asset_Material's != reports the edit
					// copy as different from the original.
					Button_Upload.cEnabled = CreatingNew || (InvItem.Perms.Modify && Material_Edit != Material_Original);
				}
			}
			else
			{
				Form_MessageBox t = new Form_MessageBox("Texture Load Error", "A texture asset referenced in this material could not be loaded. Viewer cache maybe corrupt", Enum_MsgBoxButtons.OkOnly, null);
				t.Show();
				Manager.GUI.Cursors.RemoveWaitCursorToken(WaitToken);
				Window_CloseRequest(this);
			}
		}



		void OnUploadComplete(BaseTaskEventArgs e)
		{
            if (UploadJob.UploadState == Enum_UploadState.upload_success)
            {
				string msg;
				if (CreatingNew)
				{
					msg = "Material was added to inventory";
					// A new material appears in the materials folder once it is refreshed; an
					// existing item is instead pointed at the ID the upload produced.
					Manager.Inventory.RefreshFolder(Constants.FolderMaterials);
				}
				else
				{
					msg = "Material was saved";
					Manager.Inventory.ChangeAssetRef(InvItem, UploadJob.FinalID);
				}
				Manager.GUI.PopNotes.Create(msg, UIGlobals.UITheme.ClipManager.ico_lrg_material);
				Manager.GUI.Cursors.RemoveWaitCursorToken(WaitToken);
				Window_CloseRequest(this);
			}
			else
			{
				// On failure the window stays open and enabled, so the user can retry the upload
				// or close the window.
				Button_Close.cEnabled = true;
				Manager.GUI.Cursors.RemoveWaitCursorToken(WaitToken);
				cEnabled = true;
				Form_MessageBox tmp_msg = new Form_MessageBox("Upload Error", UploadJob.ErrorMsg, Enum_MsgBoxButtons.OkOnly, null);
				tmp_msg.Show();
			}
		}



		void Event_ButtonUpload(IUIControl source)
		{
			// An unchanged existing material needs no upload, so Upload then simply closes the
			// window.
			if (CreatingNew || Material_Edit != Material_Original)
			{
				cEnabled = false;
				WaitToken = Manager.GUI.Cursors.AddWaitCursorToken();

				string asset_name = (CreatingNew ? "New Material" : InvItem.Name);
				// New materials are targeted at the materials folder. An existing item gets
				// Guid.Empty as its target, and its asset reference is changed after a successful
				// upload instead.
				UploadJob = new AssetUploadJob(Material_Edit.GetAssetID, string.Empty, Enum_AssetType.Material, Asset_Material.CurrentFormat)
				{
					AssetByteData = AssetWriter.GetByteData(Material_Edit),
					InventoryName = asset_name,
					TargetInventoryFolder = (CreatingNew) ? Constants.FolderMaterials : Guid.Empty
				};

				Manager.Assets.Asset_Upload(UploadJob, OnUploadComplete);
			}
			else
			{
				Window_CloseRequest(source);
			}
		}


		void Event_ButtonCancel(IUIControl source)
		{
			Window_CloseRequest(source);
		}
	}
}
