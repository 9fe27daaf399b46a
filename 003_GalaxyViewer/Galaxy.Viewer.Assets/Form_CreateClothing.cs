using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

using Galaxy.Common.Assets;
using Galaxy.Common.IO;
using Galaxy.Common.Utils;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.GUI.Controls;
using Galaxy.Viewer.Mesh;
using Galaxy.Viewer.Avatar;
using Galaxy.Viewer.Inventory;

namespace Galaxy.Viewer.Assets
{
	/// <summary>
	/// Preview window that builds a skin or a single clothing layer from inventory textures, then
	/// uploads it as an asset into the clothes folder.
	/// </summary>
	class Form_CreateClothing : UIWindow
    {
		internal static string							form_name = "ImpCloth";

		private RenderPreview							ModelRenderPreview;
		private const int								RT_Width = 400;
		private const int								RT_Height = 400;

		private readonly AvatarDolly					DisplayDolly;

		private GUI_CheckBox							chkPreview_Rotate;
		private bool									DragRot;
		private float									DragOffsetPercentX;
		private float									DragAngle;

		private GUI_Button								Button_Close;
		private GUI_Button								Button_Create;

		private Guid									WaitToken;

		//Mesh resources to be applied to display model
		private InventoryItem							Inv_Eye = null;
        private InventoryItem							Inv_Head = null;
        private InventoryItem							Inv_Upper = null;
        private InventoryItem							Inv_Lower = null;
        private Enum_AssetType                          ClothingTarget;
		private string									InventoryName;

		//Clothing creation variables
		private Guid									JobRef;
		private AssetUploadJob							UploadJob;

		//Texture baker class
		private readonly Controller_TextureBakes		TextureBaker;

		internal Form_CreateClothing() : base(true)
		{
			cName = form_name;
            cText = "Create Clothing Layer";
			cWidth = 440;
			cHeight = 600;
			// Centres the 440 by 600 window by taking half of each size, 300 and 220, off the
			// screen centre.
			cTop = UIGlobals.ScreenHalfHeight - 300;
			cLeft = UIGlobals.ScreenHalfWidth - 220;

			WinCanResize = false;
			WinShowTitleBar = true;
			WinSingleInstance = true;
			
			Create_Controls();
			CalculateRenderArea(true);
			RenderTiles_Generate();

			//Initialize texture baker
            TextureBaker = new Controller_TextureBakes(RefreshTextures, null);

			//Create display dolly for preview
			WaitToken = Manager.GUI.Cursors.AddWaitCursorToken();
			// Made once per window, so every create or retry from this window uses the same asset
			// ID.
			JobRef = Guid.NewGuid();

			//Create viewing dolly based on current avatars clothing layers
			DisplayDolly = new AvatarDolly(Manager.Avatar.SceneAppearance, OnDollyLoaded);
		}

		private void Create_Controls()
		{
			//Create window action buttons
			Button_Close = new GUI_Button("Close", ButtonType.standard, Event_ButtonCancel);
			Button_Create = new GUI_Button("Create", ButtonType.standard, Event_ButtonCreate);

			// Close sits 120 from the right edge and is 100 wide, which leaves a 10 pixel gap
			// beside Create.
			Button_Close.SetAnchorRight(120, 100);
			Button_Close.SetAnchorBottom(10, 32);
			Button_Create.SetAnchorRight(10, 100);
			Button_Create.SetAnchorBottom(10, 32);
			// Stays off until OnDollyLoaded, so nothing can be created before the preview avatar
			// exists.
			Button_Create.cEnabled = false;

			//Texture layer select combo
			GUI_ComboSelect HeadTextureLayers = new GUI_ComboSelect();
			HeadTextureLayers.SetAnchorDefault(20, 10, 400, 32);

			//Add to GUI manager to control popup container
			Manager.GUI.ComboMenu_Add(HeadTextureLayers);

			//Create preview render target control
			ModelRenderPreview = new RenderPreview(RT_Width, RT_Height, 20, 50);				//Account for title bar, combo select + gap
			ModelRenderPreview.ImageBox.cDragType = Enum_DDType.Target;

			//Add the model target label
			GUI_Label PreviewLabel = new GUI_Label("Drop textures from inventory on the avatar");

			// 455 puts the label 5 pixels under the preview, which ends at 50 + 400.
			PreviewLabel.SetAnchorDefault(0, 455, cWidth, 20);
			PreviewLabel.cTextHAlign = UICHorizontalAlign.Centre;

			//Add preview avatar rotate control
			chkPreview_Rotate = new GUI_CheckBox("Rotate", false, OnRotateDollyChecked);
			chkPreview_Rotate.SetAnchorDefault(10, 500, -1, -1);
			chkPreview_Rotate.cSelected = true;

			Controls_AddChild(Button_Close);
			Controls_AddChild(Button_Create);
			Controls_AddChild(ModelRenderPreview.ImageBox);
			Controls_AddChild(PreviewLabel);
			Controls_AddChild(chkPreview_Rotate);
            Controls_AddChild(HeadTextureLayers);

            //Menu items
            GUI_MenuItem miHeadSkinLayer = new GUI_MenuItem("Create Skin", UIGlobals.UITheme.ClipManager.ico_skin);
            GUI_MenuItem miEyesSkinLayer = new GUI_MenuItem("Create Eyes", UIGlobals.UITheme.ClipManager.ico_eye);
            GUI_MenuItem miHeadClothingLayer = new GUI_MenuItem("Create Makeup", UIGlobals.UITheme.ClipManager.ico_cloth_head);
            GUI_MenuItem miUpperClothingLayer = new GUI_MenuItem("Create Shirt", UIGlobals.UITheme.ClipManager.ico_cloth_upper);
            GUI_MenuItem miLowerClothingLayer = new GUI_MenuItem("Create Pants", UIGlobals.UITheme.ClipManager.ico_cloth_lower);

            HeadTextureLayers.AddComboOption(miHeadSkinLayer, ComboChanged_ClothingType, false);
            HeadTextureLayers.AddComboOption(miEyesSkinLayer, ComboChanged_ClothingType, false);
            HeadTextureLayers.AddComboOption(miHeadClothingLayer, ComboChanged_ClothingType, false);
            // Only the shirt option passes true. OnDollyLoaded also starts with ClothingUpper, so
            // keep the two in step.
            HeadTextureLayers.AddComboOption(miUpperClothingLayer, ComboChanged_ClothingType, true);
            HeadTextureLayers.AddComboOption(miLowerClothingLayer, ComboChanged_ClothingType, false);

            // OptionEnum holds the asset type as an int. ComboChanged_ClothingType casts it back
            // through byte, so these types must fit in one byte.
            miHeadSkinLayer.OptionEnum = Convert.ToInt32(Enum_AssetType.AvatarSkin);
            miEyesSkinLayer.OptionEnum = Convert.ToInt32(Enum_AssetType.ClothingEye);
            miHeadClothingLayer.OptionEnum = Convert.ToInt32(Enum_AssetType.ClothingHead);
            miUpperClothingLayer.OptionEnum = Convert.ToInt32(Enum_AssetType.ClothingUpper);
            miLowerClothingLayer.OptionEnum = Convert.ToInt32(Enum_AssetType.ClothingLower);
        }

        private void OnDollyLoaded()
        {
			//Now that dolly has been generated set run first bake
            ClothingTarget = Enum_AssetType.ClothingUpper;
            // ClothingTarget is set first because RefreshTextures, the baker's callback, reads it
            // to choose the camera and the inventory name.
            TextureBaker.RebakeRequiredAll(true);

            //Set model to render and enable capturing
            ModelRenderPreview.SetModel(DisplayDolly, true);
            ModelRenderPreview.Model_Rotate = true;
            Button_Create.cEnabled = true;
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
			//Clean up any temporary texture files created during avatar editing
			TextureBaker.ClearTmpFiles();

			Manager.GUI.Form_Close(this);
		}

		public override void DragDrop_DropAction(IUIControl source, IUIControl target)
		{
			// Only inventory tree items dropped onto the preview image are handled. Controls are
			// matched by cIndex.
			if (source is GUI_TreeViewItem && target.cIndex == ModelRenderPreview.ImageBox.cIndex)
			{
				//Check if we have the correct inventory type
				GUI_TreeViewItem gItem = source as GUI_TreeViewItem;
				InventoryItem mItem = Manager.Inventory.GetInventoryEntity<InventoryItem>(gItem.GetItemRef);

                if (mItem != null && mItem.InvType == Enum_AssetType.Texture)
				{
					//Now baked on off screen render targets. Select the correct target to bake onto and pass clothing item to bake state machine
					switch(ClothingTarget)
					{
						case Enum_AssetType.ClothingEye:
							Inv_Eye = mItem;
							TextureBaker.Baker_Eye.SetTextureDirect(Inv_Eye);
							break;

						case Enum_AssetType.ClothingHead:
							Inv_Head = mItem;
							TextureBaker.Baker_Head.SetTextureDirect(Inv_Head);
							break;

						case Enum_AssetType.ClothingUpper:
							Inv_Upper = mItem;
							TextureBaker.Baker_Upper.SetTextureDirect(Inv_Upper);
							break;

						case Enum_AssetType.ClothingLower:
							Inv_Lower = mItem;
							TextureBaker.Baker_Lower.SetTextureDirect(Inv_Lower);
							break;
					}

					//Now start baking
					TextureBaker.StartBaking();
				}
			}
		}

		public override bool InputTest_Click(Point MousePos, bool ButtonLeft, bool ButtonUp)
		{
			//Rotation on preview click
			if (ModelRenderPreview.ImageBox.cHover && ButtonLeft && !ButtonUp)
			{
				DragRot = true;
			}
			else if (DragRot)
			{
				DragRot = false;
			}

			return base.InputTest_Click(MousePos, ButtonLeft, ButtonUp);
		}
		
		public override bool InputTest_Hover(Point MousePos)
		{
			if (DragRot)
			{
				// Maps the cursor offset across the 400 pixel preview to -180..+180 degrees.
				// Example: 100 pixels in is 25%, and 3.6 * 25 - 180 = -90 degrees, or -π/2
				// radians.
				DragOffsetPercentX = ((MousePos.X - ModelRenderPreview.ImageBox.cAbsLeft) / (float)RT_Width) * 100f;
				DragAngle = MathHelper.ToRadians((3.6f * DragOffsetPercentX) - 180f);

				//Set rotation direction
				ModelRenderPreview.SetRotation(DragAngle);

				//Cancel rotate drag if hover is false
				if (!cHover)
				{
					DragRot = false;
				}
			}

			return base.InputTest_Hover(MousePos);
		}

		/// <summary>
		/// Bake all textures onto single texture, construct asset creation JOB, pass to upload handler
		/// </summary>
		private void Event_ButtonCreate(IUIControl source)
		{
			// The window stays disabled while an asset is built and uploaded. Each early return
			// below and a failed upload turn it back on.
			cEnabled = false;

            switch (ClothingTarget)
            {
                case Enum_AssetType.AvatarSkin:
                    //Connect all textures together and create bake
                    Guid HeadMeshTexture = GetTargetAssetID(Enum_AssetType.ClothingHead);
                    Guid UpperMeshTexture = GetTargetAssetID(Enum_AssetType.ClothingUpper);
                    Guid LowerMeshTexture = GetTargetAssetID(Enum_AssetType.ClothingLower);

                    // A skin needs head, upper and lower textures. The eye texture is not part of
                    // it.
                    if (HeadMeshTexture == Guid.Empty || UpperMeshTexture == Guid.Empty || LowerMeshTexture == Guid.Empty)
                    {
                        cEnabled = true;
                        Form_MessageBox fMsg = new Form_MessageBox("Create Skin", "Unable to create skin. Textures must be applied to the head, upper and lower body meshes.", Enum_MsgBoxButtons.OkOnly, null);
                        fMsg.Show();
                        return;
                    }

                    //Create asset skin image and generate
                    Asset_AvatarSkin gSkinAsset = new Asset_AvatarSkin(JobRef)
                    {
                        GetFlags = 0,
                        TextureRef_Head = HeadMeshTexture,
                        TextureRef_Upper = UpperMeshTexture,
                        TextureRef_Lower = LowerMeshTexture
                    };

                    //Create result asset and pass off to create job section
                    FinishAssetCreation(gSkinAsset, Enum_AssetType.AvatarSkin, Asset_AvatarSkin.CurrentFormat);
                    break;

                default:
                    //Get target texture
                    Guid TargetMeshTexture = GetTargetAssetID(ClothingTarget);

                    if (TargetMeshTexture == Guid.Empty)
                    {
                        cEnabled = true;
                        string ClothingMsg = ReturnAssetName(ClothingTarget);
                        string MeshName = ReturnMeshName(ClothingTarget);
                        Form_MessageBox fMsg = new Form_MessageBox("Create " + ClothingMsg, "Unable to create " + ClothingMsg + ". Textures must be applied to the " + MeshName + " mesh.", Enum_MsgBoxButtons.OkOnly, null);
                        fMsg.Show();
                        return;
                    }

                    //Now create output asset and pass off to asset uploader
                    Asset_Clothing gAssetCloth = new Asset_Clothing(JobRef, ClothingTarget)
                    {
                        GetFlags = 0,
                        TextureRef = TargetMeshTexture
                    };

                    FinishAssetCreation(gAssetCloth, ClothingTarget, Asset_Clothing.CurrentFormat);
                    break;
            }
		}

		private void Event_ButtonCancel(IUIControl source)
		{
			//Close window
			Window_CloseRequest(this);
		}

		private void OnRotateDollyChecked(IUIControl source)
		{
			//Attempt to toggle control
			source.cSelected = !source.cSelected;
			ModelRenderPreview.Model_Rotate = source.cSelected;
		}

		private void ComboChanged_ClothingType(IUIControl source)
		{
			GUI_MenuItem ComboSource = source as GUI_MenuItem;
            ClothingTarget = (Enum_AssetType)(byte)ComboSource.OptionEnum;

			//Refresh texture targets
			RefreshTextures();
		}

		/// <summary>
		/// Takes a new wait cursor token, which OnAssetUploadResponse removes whichever way the
		/// upload ends.
		/// </summary>
		private void FinishAssetCreation(Asset_Base baseAsset, Enum_AssetType enType, ushort formatVer)
		{
			//Show wait cursor while the asset is uploaded
			WaitToken = Manager.GUI.Cursors.AddWaitCursorToken();

			//Create byte[] for asset upload
			IO_Clothing ClothingIO = new IO_Clothing();
            byte[] AssetData;

            if (enType == Enum_AssetType.AvatarSkin)
            {
                AssetData = ClothingIO.GetSkinByteData(baseAsset as Asset_AvatarSkin);
            }
            else
            {
                AssetData = ClothingIO.GetClothByteData(baseAsset as Asset_Clothing);
            }

			//Create asset creation job, kick off job
			UploadJob = new AssetUploadJob(baseAsset.GetAssetID, string.Empty, ClothingTarget, formatVer);
			UploadJob.AssetByteData = AssetData;
			UploadJob.InventoryName = InventoryName;
			UploadJob.TargetInventoryFolder = Constants.FolderClothes;
			
			//Launch up process for uploading asset
			Manager.Assets.Asset_Upload(UploadJob, OnAssetUploadResponse);
		}

		private void OnAssetUploadResponse(BaseTaskEventArgs e)
		{
			//Examine upload status and ensure job is completed
			//or an error occurred. Once complete, remove wait
			//indictor and close this avatar editing window
			if (UploadJob.UploadState == Enum_UploadState.upload_success)
			{
				//Show task complete message
				Rectangle gSource = Manager.Avatar.GetLargeIconClip(UploadJob.AssetType);
				Manager.GUI.PopNotes.Create("Clothing \'" + UploadJob.InventoryName + "\'"  +" was added to inventory", gSource);

				//Refresh inventory folder containing new clothing
				Manager.Inventory.RefreshFolder(Constants.FolderClothes);

				//Close the editor window
				Window_CloseRequest(this);
			}
			else
			{
				//Display message box that operation failed but does not remove dialog
				Form_MessageBox fMsg = new Form_MessageBox("Upload Error", UploadJob.ErrorMsg, Enum_MsgBoxButtons.OkOnly, null);
				fMsg.Show();

				//Enable control and retry
				cEnabled = true;
			}

			//Close wait cursor
			Manager.GUI.Cursors.RemoveWaitCursorToken(WaitToken);
		}

		/// <summary>
		/// Points each dolly mesh at the baked render target for its layer, then frames the camera
		/// on the selected layer. Also sets InventoryName, the name the upload uses.
		/// </summary>
		private void RefreshTextures()
		{
			//Get the current baked texture and apply to all child meshes
			Texture2D RenderImage = null;
			// -1 means frame the whole model. Other values go to FocusOnModelMesh and equal a mesh
			// index below: head 2 (also used for eyes), lower 3, upper 4.
			int CamRange = -1;
			float ViewNear = 0.8f;

			foreach(BaseMesh mDraw in DisplayDolly.GetMeshList)
			{
				// Mesh indices 0 and 1 take the eye bake, 2 the head, 3 the lower body and 4 the
				// upper body. Any other mesh is skipped and keeps its textures.
				switch(mDraw.AssetMesh.MeshIndex)
				{
					case 0:
					case 1:				//Set eye drawing target
						RenderImage = TextureBaker.Baker_Eye.RT_BakedImage;

						//Check if target mesh matches
						if (ClothingTarget == Enum_AssetType.ClothingEye)
						{
							InventoryName = Inv_Eye == null ? "New Eye" : Inv_Eye.Name;
							ViewNear = 1f;
							CamRange = 2;
						}
						break;

					case 2:                //Set head drawing target
						RenderImage = TextureBaker.Baker_Head.RT_BakedImage;
                        //Set makeup viewport camera to eyes if match exists
                        if (ClothingTarget == Enum_AssetType.ClothingHead)
                        {
                            InventoryName = Inv_Head == null ? "New Makeup" : Inv_Head.Name;
                            ViewNear = 1f;
                            CamRange = 2;
                        }
						break;

					case 4:                     //Switch textures for upper body
						RenderImage = TextureBaker.Baker_Upper.RT_BakedImage;

                        //Check if target mesh
                        if (ClothingTarget == Enum_AssetType.ClothingUpper)
                        {
							InventoryName = Inv_Upper == null ? "New Shirt" : Inv_Upper.Name;
							ViewNear = 0.6f;
							CamRange = 4;
						}
						break;

					case 3:                     //Switch texture for lower body
						RenderImage = TextureBaker.Baker_Lower.RT_BakedImage;

                        //Check if target mesh
                        if (ClothingTarget == Enum_AssetType.ClothingLower)
                        {
							InventoryName = Inv_Lower == null ? "New Pants" : Inv_Lower.Name;
							ViewNear = 1.1f;
							CamRange = 3;
						}
						break;

					default:
						continue;
				}

				//Create placeholder textures for each model mesh part
				foreach(BaseMeshPart GamePart in mDraw.GetParts)
				{
					// Each part gets a fresh Asset_Texture with a new ID, wrapping the render
					// target and marked Loaded without going through an asset load.
					Asset_Texture gBakedTexture = new Asset_Texture(Guid.NewGuid())
					{
                        GetTexture = RenderImage,
                        GetState = Enum_AssetState.Loaded
                    };
						
					//Inject new texture into game part
					GamePart.AssetTexture = gBakedTexture;
					GamePart.ResetShader();
				}
			}

			//Override model view if set by skin selector
			if (ClothingTarget == Enum_AssetType.AvatarSkin)
			{
				InventoryName = Inv_Upper == null ? "New Skin" : Inv_Upper.Name;
				CamRange = -1;
				ViewNear = 0.8f;
			}

			ModelRenderPreview.ZoomLevel = ViewNear;
			
			if (CamRange > -1)
			{
				ModelRenderPreview.FocusOnModelMesh(CamRange);
			}
			else
			{
				ModelRenderPreview.FocusOnModel();
			}

			//Close wait cursor
			Manager.GUI.Cursors.RemoveWaitCursorToken(WaitToken);
		}

		private string ReturnAssetName(Enum_AssetType enClothing)
		{
            switch (enClothing)
            {
                case Enum_AssetType.ClothingEye:
                    return "Eye";
                case Enum_AssetType.ClothingHead:
                    return "Makeup";
                case Enum_AssetType.ClothingUpper:
                    return "Shirt";
                case Enum_AssetType.ClothingLower:
                    return "Pants";
            }

			// Any type other than the four clothing layers reads as Skin.
			return "Skin";
		}

        private string ReturnMeshName(Enum_AssetType enClothing)
		{
            switch (enClothing)
            {
                case Enum_AssetType.ClothingEye:
                    return "Eye";
                case Enum_AssetType.ClothingHead:
                    return "Head";
                case Enum_AssetType.ClothingUpper:
                    return "Upper Body";
                case Enum_AssetType.ClothingLower:
                    return "Lower Body";
            }

			return "NA";
		}

		private Guid GetTargetAssetID(Enum_AssetType targetPart)
		{
            // An empty slot, or any type other than the four clothing layers, gives Guid.Empty,
            // which Event_ButtonCreate treats as a missing texture.
            switch (targetPart)
            {
                case Enum_AssetType.ClothingEye:
                    if(Inv_Eye != null)
					{
						return Inv_Eye.AssetID;
					}
					break;

                case Enum_AssetType.ClothingHead:
                    if (Inv_Head != null)
					{
						return Inv_Head.AssetID;
					}
					break;

                case Enum_AssetType.ClothingUpper:
                    if (Inv_Upper != null)
					{
						return Inv_Upper.AssetID;
					}
					break;

                case Enum_AssetType.ClothingLower:
                    if (Inv_Lower != null)
					{
						return Inv_Lower.AssetID;
					}
					break;

                default:
                    return Guid.Empty;
            }

            return Guid.Empty;
		}
	}
}
