/*
 * Runs an edit session on one world model by working on a clone that is swapped into the build
 * zone in place of the original. Transform, material, UV, physics and modifier edits are applied
 * straight to the clone. Structural edits (merge, delete, invert, split) first change the asset
 * records and AssetEditMap, then write the map back into the asset and re-clone from it. Saving
 * uploads referenced new geometry, then the model asset once GeometryUploadsWaiting reaches zero,
 * then stores the properties. Each geometry generated in the session is kept in NewGeometryAssets
 * until save. EditFormClosing uses the three change flags to choose between restoring the original
 * and keeping the clone.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;

using Galaxy.Common.Assets;
using Galaxy.Common.IO;
using Galaxy.Common.Assets.Modifiers;
using Galaxy.Common.Network.Packets;
using Galaxy.Common.Utils;
using Galaxy.Viewer.Assets;
using Galaxy.Viewer.Cameras;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.Inventory;
using Galaxy.Viewer.Mesh;

namespace Galaxy.Viewer.Building
{
    /// <summary>
    /// One instance per edit job. ModelEdited is null until the first clone is requested, and is
    /// replaced on every re-clone, so callers should read it fresh rather than keep a reference.
    /// </summary>
    internal class Controller_ModelEdit
    {
        #region Member Objects
        /// <summary>
        /// Form that this controller drives back: FormEnabler brackets every asynchronous re-clone,
        /// Populate_BoneTree and SetSelectionMode refresh it afterwards, Perms.Modify gates the
        /// upload, and Window_CloseRequest ends a save with no property changes.
        /// </summary>
        private readonly Form_ModelEdit ParentWindow;

        /// <summary>
        /// Only its PropExtra and IsSelected are written here; its asset and props are the baseline
        /// that the save path compares against to decide what changed.
        /// </summary>
        internal WorldModel ModelOriginal;
        /// <summary>
        /// Working clone that all edits target. UpdatedModelCloneReady disposes it and replaces it,
        /// and closing without changes disposes it and sets it to null.
        /// </summary>
        internal WorldModel ModelEdited;
        /// <summary>
        /// Handles returned by DrawGroup.Subscribe in InitialModelCloneReady; EditFormClosing
        /// passes them back to Unsubscribe and keeps the value it returns.
        /// </summary>
        private int DrawIndex_Standard;
        private int DrawIndex_OnTop;
        /// <summary>
        /// Models folded into the edited asset. Their own standard drawing is detached at merge
        /// time. On close they are reattached if nothing was saved, or deleted from the scene if
        /// the edit was kept.
        /// </summary>
        private readonly List<WorldModel> ModelsMerged;

        internal Controller_EditSelection Selection;

        /// <summary>
        /// Pending model asset upload; OnModelUploadResponse ignores any response whose TaskID is
        /// not this job's RequestID.
        /// </summary>
        private AssetUploadJob UploadJob;
        /// <summary>
        /// Passed to every GetEditClone call and used as the temp folder name, and also as the file
        /// name of the model's own temp file.
        /// </summary>
        private Guid EditJobID;
        private readonly DebugLogger Logger;

        /// <summary>
        /// Reference-counted link between geometry or material slots and the mesh parts using them.
        /// It is rebuilt from each new clone, and RebuildModelAsset writes its state back into the
        /// asset before every re-clone and upload.
        /// </summary>
        internal ModelAssetReferenceMap AssetEditMap;
        private Enum_CoordSystem coord_system;

        /// <summary>
        /// Set during save (asset in Event_EditSave, props in AssetUpdateComplete) and read by
        /// EditFormClosing; while all three are false, closing restores the original model.
        /// </summary>
        private bool ChangedPropsBasic, ChangedPropsExtra, ChangedAsset;

        /// <summary>
        /// Geometry upload jobs keyed by their requested asset id, so a response can be matched by
        /// its TaskID; it is recreated on each save.
        /// </summary>
        private Dictionary<Guid, AssetUploadJob> GeometryUploads;
        /// <summary>
        /// Number of geometry uploads still awaiting a response; the model upload starts when it
        /// reaches zero.
        /// </summary>
        private int GeometryUploadsWaiting;
        /// <summary>
        /// Every geometry generated in this session (edit, break, invert, split), keyed by its
        /// asset id. Entries are never removed, so save uploads only those still referenced by a
        /// part.
        /// </summary>
        private readonly Dictionary<Guid, Asset_Geometry> NewGeometryAssets;
        internal Matrix CurrentWorldMatrix
        {
            // Scale, then rotation, then base rotation in row-vector order, with no translation;
            // position is kept separately in PropBasic.
            get
            {
                return ModelEdited.WorldScale * ModelEdited.WorldRotation * ModelEdited.RotationBaseMatrix;
            }
        }

        internal Enum_ModelEditMode SelectMode { get; set; }
        internal Enum_ModelDragAction DragMode { get; set; }

        internal Vector3 SelectionPosZS
        {
            // For model selection this is the model's own position. Otherwise the selection's
            // model-space offset is turned by WorldRotation and added. Example: with the model at
            // (10,0,0), offset (1,0,0) and a 90° turn about Y, the offset becomes (0,0,-1) and the
            // result is (10,0,-1).
            get
            {
                if (SelectMode == Enum_ModelEditMode.SelectModel)
                    return ModelEdited.PropBasic.WorldPosition;
                else
                    return ModelEdited.PropBasic.WorldPosition + Vector3.Transform(Selection.PrimaryOffset, ModelEdited.WorldRotation);
            }
        }
        internal Enum_CoordSystem CoordinateSystem
        {
            get { return coord_system; }
            // Only a real change touches the selection. IsModelRelative then decides in Draw_Ontop
            // whether the overlay turns with the model's rotation.
            set {
                if (value != coord_system) {
                    coord_system = value;
                    Selection.IsModelRelative = CoordinateSystem == Enum_CoordSystem.Model;
                }
            }
        }
        #endregion Member Objects

        #region Setup Methods
        /// <summary>
        /// Creates the selection and collections but no clone; ModelEdited stays null until
        /// WindowOpen is called.
        /// </summary>
        internal Controller_ModelEdit(Guid editJobID, WorldModel modelOriginal, Form_ModelEdit parentForm, DebugLogger logger)
        {
            ModelOriginal = modelOriginal;
            EditJobID = editJobID;
            ParentWindow = parentForm;
            Logger = logger;

            Selection = new Controller_EditSelection(this);
            
            ModelsMerged = new List<WorldModel>();
            NewGeometryAssets = new Dictionary<Guid, Asset_Geometry>();

            SelectMode = Enum_ModelEditMode.SelectModel;
            DragMode = Enum_ModelDragAction.DragPosition;

            Logger?.AddLine("Created Model Edit Controller");
        }
        /// <summary>
        /// The field is assigned from the return value. InitialModelCloneReady reads this field
        /// rather than its argument, so it must already hold the clone when the callback runs.
        /// </summary>
        internal void WindowOpen()
        {
            ModelEdited = WorldModel.GetEditClone(EditJobID, ModelOriginal, InitialModelCloneReady);
        }
        /// <summary>
        /// Builds the reference map from the clone and links the clone back to this controller. It
        /// clears the clone's ready callback and swaps it into the build zone in place of the
        /// original. It then hooks both draw passes and asks the building service for ModelEditInfo
        /// on the original model's id.
        /// </summary>
        private void InitialModelCloneReady(WorldModel modelClone)
        {
            AssetEditMap = new ModelAssetReferenceMap(Logger, ModelEdited);

            ModelEdited.ConEditRef = this;
            ModelEdited.IsSelected = true;
            ModelEdited.Event_ModelReady = null;

            ModelEdited.mBuildZone.Model_SwapInstance(ModelEdited);
            
            DrawIndex_Standard = ModelEdited.mBuildZone.DrawGroup.Subscribe(Draw_Standard, Enum_DrawMode.Standard);
            DrawIndex_OnTop = ModelEdited.mBuildZone.DrawGroup.Subscribe(Draw_Ontop, Enum_DrawMode.OnTop);

            NetRequest_Generic request = new NetRequest_Generic(ModelOriginal.PropBasic.ModelID);
            Manager.Network.Planet_Send(Manager.Build.PacketEncoder.BuildRequest_Generic(Galaxy.Common.Network.Enum_Service.Building, (byte)Enum_PackBuilding.ModelEditInfo, request));
        }
        /// <summary>
        /// The selection is cleared first because it points at meshes and parts of the clone that
        /// is about to be disposed. The next clone is made from ModelEdited, not the original, so
        /// earlier edits carry forward.
        /// </summary>
        private void UpdateClonedModel()
        {
            Selection.DeselectAll();

            AssetEditMap.RebuildModelAsset(ModelEdited.Asset_Model);
            WorldModel.GetEditClone(EditJobID, ModelEdited, UpdatedModelCloneReady);
        }
        /// <summary>
        /// Order matters here. The new clone is swapped into the zone before the old one is
        /// disposed, and the reference map is rebuilt from the new clone because part objects
        /// differ. The form is re-enabled last, ending the FormEnabler(false) set by merge, delete,
        /// invert or split.
        /// </summary>
        private void UpdatedModelCloneReady(WorldModel editedModel)
        {
            ModelEdited.IsSelected = false;
            editedModel.IsSelected = true;
            editedModel.Event_ModelReady = null;

            ModelEdited.mBuildZone.Model_SwapInstance(editedModel);

            ModelEdited.Dispose();
            ModelEdited = editedModel;
            
            ModelEdited.ConEditRef = this;
            AssetEditMap = new ModelAssetReferenceMap(Logger, ModelEdited);

            ParentWindow.Populate_BoneTree();
            ParentWindow.SetSelectionMode(SelectMode, true);
            ParentWindow.FormEnabler(true);
        }
        #endregion Setup Methods

        #region Network Response
        /// <summary>
        /// The original keeps the received object. The edited model gets its own clone, so edits to
        /// it leave the original's values unchanged for comparison in AssetUpdateComplete.
        /// </summary>
        internal void Event_ModelPropsExtra(Net_ModelInfoExtra propsExtra)
        {
            ModelOriginal.PropExtra = propsExtra;
            ModelEdited.PropExtra = Net_ModelInfoExtra.CloneModelInfoExtra(propsExtra);
        }
        #endregion Network Response

        #region Editing Methods
        /// <summary>
        /// The map is written into the asset first so the comparison sees every structural edit.
        /// With no change or no modify permission, the edited asset is reset to the original's and
        /// the flow goes straight to storing props. Otherwise each referenced new geometry is
        /// written to a temp file, read back as bytes and uploaded.
        /// </summary>
        internal void Event_EditSave(BaseTaskEventArgs e)
        {
            AssetEditMap.RebuildModelAsset(ModelEdited.Asset_Model);

            // Check for any actual changes, don't upload a new asset if there are none
            ChangedAsset = ModelOriginal.Asset_Model != ModelEdited.Asset_Model;

            if (!ChangedAsset || !ParentWindow.Perms.Modify) {
                ModelEdited.Asset_Model = ModelOriginal.Asset_Model;
                AssetUpdateComplete();
                return;
            }

            GeometryUploadsWaiting = 0;
            IO_Model editWriter = new IO_Model();

            // Upload geometry assets that were changed
            GeometryUploads = new Dictionary<Guid, AssetUploadJob>(NewGeometryAssets.Count);
            foreach (AssetEditRef geomRef in AssetEditMap.GeometryMap.Values) {
                // RefCount > 0 skips geometries that were generated and later replaced or deleted,
                // and the NewGeometryAssets check skips geometries that already existed before
                // this session.
                if (geomRef.RefCount > 0 && NewGeometryAssets.ContainsKey(geomRef.AssetRef)) {
                    GeometryUploadsWaiting++;

                    Asset_Geometry uploadGeom = NewGeometryAssets[geomRef.AssetRef];

                    string path = GetTempPath(geomRef.AssetRef);
                    // The path ends in the file name, so the substring up to the last separator is
                    // the job folder. For example, base+temp+job/asset.gxa yields base+temp+job.
                    if (!System.IO.Directory.Exists(path)) {
                        System.IO.Directory.CreateDirectory(path.Substring(0, path.LastIndexOf(System.IO.Path.DirectorySeparatorChar)));
                    }

                    editWriter.Write_Geometry(path, uploadGeom);
                    AssetUploadJob geometryUpload = new AssetUploadJob(geomRef.AssetRef, path, Enum_AssetType.Geometry, Asset_Geometry.CurrentFormat) {
                        AssetByteData = System.IO.File.ReadAllBytes(path)
                    };

                    GeometryUploads.Add(geomRef.AssetRef, geometryUpload);
                    Manager.Assets.Asset_Upload(geometryUpload, OnGeometryUploadResponse);
                }
            }

            // With no geometry to upload there will be no responses to count down, so the model
            // upload starts here.
            if (GeometryUploadsWaiting == 0)
                StartModelUpload();
        }
        /// <summary>
        /// Responses for ids not in GeometryUploads are ignored. When the service returns a
        /// different final id, the map is repointed so the next RebuildModelAsset writes that id.
        /// Example: three uploads move the counter 3→2→1→0, and only the last one starts the model
        /// upload.
        /// </summary>
        private void OnGeometryUploadResponse(BaseTaskEventArgs e)
        {
            if (!GeometryUploads.ContainsKey(e.TaskID))
                return;

            AssetUploadJob upload = GeometryUploads[e.TaskID];

            if (upload.FinalID != upload.RequestID) // Geometry id changed, update cache to maintain refcounts
                AssetEditMap.OverrideGeometryAssetID(upload.RequestID, upload.FinalID);

            GeometryUploadsWaiting--;
            if (GeometryUploadsWaiting == 0)
                StartModelUpload();
        }
        /// <summary>
        /// The map is rebuilt again so any geometry ids replaced during upload reach the model
        /// asset. The temp file is named by EditJobID, and the upload requests the asset's current
        /// id.
        /// </summary>
        private void StartModelUpload()
        {
            // Update mesh part refs that are still default (hasn't been included in other changes yet)
            AssetEditMap.RebuildModelAsset(ModelEdited.Asset_Model);

            // Write new asset file
            string path = GetTempPath(EditJobID);
            if (!System.IO.Directory.Exists(path)) {
                System.IO.Directory.CreateDirectory(path.Substring(0, path.LastIndexOf(System.IO.Path.DirectorySeparatorChar)));
            }
            new IO_Model().Write_Model(path, ModelEdited.Asset_Model);
            UploadJob = new AssetUploadJob(ModelEdited.Asset_Model.GetAssetID, path, Enum_AssetType.Model, Asset_Model.CurrentFormat) {
                AssetByteData = System.IO.File.ReadAllBytes(path)
            };
            
            Manager.Assets.Asset_Upload(UploadJob, OnModelUploadResponse);
        }
        /// <summary>
        /// Three outcomes follow. A final id equal to the edited asset's id means a new asset, and
        /// one different from both ids means an existing asset matched. In both cases the asset is
        /// re-registered under the final id and ModelAssetID is updated. A final id equal to the
        /// original's changes nothing.
        /// </summary>
        private void OnModelUploadResponse(BaseTaskEventArgs e)
        {
            if (e.TaskID != UploadJob.RequestID)
                return;

            bool reset = false;
            if (UploadJob.FinalID == ModelEdited.Asset_Model.GetAssetID) { // if original id = renewed asset id, it's the first change - a new model is always uploaded on first 'save'
                Manager.GUI.PopNotes.Create("DEBUG: Creating New Model Asset...", UIGlobals.UITheme.ClipManager.ico_lrg_model);
                reset = true;
            } else if (UploadJob.FinalID != ModelOriginal.Asset_Model.GetAssetID) { // if the final id is different than the original, they exist from previous changes, but edit still matches
                Manager.GUI.PopNotes.Create("DEBUG: Changes match existing Model Asset...", UIGlobals.UITheme.ClipManager.ico_lrg_model);
                reset = true;
            }

            if (reset) {
                ModelEdited.Asset_Model = Manager.Assets.AddLocalEditedModelAsset(UploadJob.FinalID, ModelEdited.Asset_Model);
                ModelEdited.PropBasic.ModelAssetID = UploadJob.FinalID; // assetid is stored on props, too
            }

            AssetUpdateComplete();
        }
        /// <summary>
        /// Reached from both the skipped and the uploaded save paths. If either property block
        /// differs from the original, the props are handed to ModelEdit_StoreProps and the window
        /// stays open here. Otherwise a close is requested directly.
        /// </summary>
        internal void AssetUpdateComplete()
        {
            Logger?.WriteToFile();

            ChangedPropsBasic = ModelEdited.PropBasic != ModelOriginal.PropBasic;
            ChangedPropsExtra = ModelEdited.PropExtra != ModelOriginal.PropExtra;

            if (ChangedPropsBasic || ChangedPropsExtra) {
                Manager.Build.ModelEdit_StoreProps(ModelEdited, ChangedPropsExtra);
                return;
            } else {
                ParentWindow.Window_CloseRequest(null);
            }
        }

        /// <summary>
        /// The draw hooks are removed in both branches. With nothing saved, the original goes back
        /// into the zone, the clone is disposed and merged models draw again. With saved changes,
        /// the clone stays as a normal model and merged models are deleted, since their content now
        /// lives in the edited asset.
        /// </summary>
        internal void EditFormClosing(bool openAccepted)
        {
            Selection.DeselectAll();

            DrawIndex_Standard = ModelEdited.mBuildZone.DrawGroup.Unsubscribe(DrawIndex_Standard);
            DrawIndex_OnTop = ModelEdited.mBuildZone.DrawGroup.Unsubscribe(DrawIndex_OnTop);

            if (!ChangedPropsBasic && !ChangedPropsExtra && !ChangedAsset) { // if closing without saving or uploading WorldModel changes, clean up references
                ModelEdited.IsSelected = false;
                ModelOriginal.IsSelected = false;

                ModelOriginal.mBuildZone.Model_SwapInstance(ModelOriginal);
                ModelEdited.Dispose();
                ModelEdited = null;

                foreach (WorldModel model in ModelsMerged) {
                    model.mBuildZone.StandardModelDrawAttach(model);
                }

                if (openAccepted) // If window was closed due to 'no changes' message box, abort rest of cleanup
                    Manager.Build.ModelEdit_CloseWindow(ModelOriginal.PropBasic);
            } else {
                ModelEdited.IsSelected = false;
                ModelEdited.IsEditClone = false;

                foreach (WorldModel model in ModelsMerged)
                    Manager.Build.Scene_DeleteModel(model);
            }
        }
        #endregion Editing Methods

        #region Update Mesh Detail
        /// <summary>
        /// The poly editor's changed vertices become a new local geometry that is registered in the
        /// map and in NewGeometryAssets for upload on save. The part is repointed, its reference
        /// moves from the old slot to the new one, and its render buffer is rebuilt. Invert, delete
        /// and split use the same repointing steps.
        /// </summary>
        internal void PartDeselectUpdateGeometry(SelectedPart selPart)
        {
            Asset_Geometry updatedGeometry = selPart.PolyEditor.Generate_ChangedVerts();

            Manager.Assets.AddLocalEditedGeometry(updatedGeometry);
            int newGeometryMapID = AssetEditMap.IncludeGeometryRef(updatedGeometry.GetAssetID);
            int oldGeometryMapID = selPart.Part.AssetMeshPart.GeometryIndex;

            NewGeometryAssets.Add(updatedGeometry.GetAssetID, updatedGeometry);
            selPart.Part.AssetMeshPart.GeometryIndex = newGeometryMapID;
            selPart.Part.AssetGeometry = updatedGeometry;

            MeshPartIndex partIndexForUpdate = selPart.Part.CalculatePartIndex;

            // The old slot may be missing from the map, in which case only the new reference is
            // added.
            if (AssetEditMap.GeometryMap.ContainsKey(oldGeometryMapID)) {
                AssetEditMap.GeometryMap[oldGeometryMapID].PartList.Remove(partIndexForUpdate); // Remove the reference from previous item
            }
            AssetEditMap.GeometryMap[newGeometryMapID].ReferenceAdd(partIndexForUpdate);

            Manager.Scene.ReplaceBuffer(selPart.Part); // Reset buffers to account for modified face
        }
        #endregion Update Mesh Detail

        #region Update Position
        /// <summary>
        /// Routes the move by selection mode and returns false when nothing applies. Part mode is
        /// never moved here, and triangle mode moves only on drags with at least one selected
        /// triangle; the flag passed to Selection_ValidCount is not read in triangle mode.
        /// </summary>
        internal bool Selection_UpdatePosition(Vector3 vUpdate, bool addition, bool dragAction, out Vector3 vFinal)
        {
            if (SelectMode == Enum_ModelEditMode.SelectModel) { // models position is Entity-space
                vFinal = Model_UpdatePosition(vUpdate, addition);
                return true;
            } else if (SelectMode == Enum_ModelEditMode.SelectMesh && Selection.Meshes.Count > 0) { // meshes position is Model-space
                vFinal = Mesh_UpdatePosition(vUpdate, addition, dragAction);
                return true;
            } else if (SelectMode == Enum_ModelEditMode.SelectTriangle && Selection.Parts.Count > 0 && dragAction) {
                if (Selection_ValidCount(out _, false) > 0) { // Is triangle moving - Object-space
                    vFinal = Triangles_UpdatePosition(vUpdate);
                    return true;
                }
            }
            vFinal = Vector3.Zero;
            return false;
        }
        /// <summary>
        /// With addition the value is a delta, otherwise an absolute position. A zero delta or an
        /// unchanged position returns early without rebuilding. The result is rounded with
        /// GalaxyMathHelper.Round to 2, and the world transform is refreshed from the props.
        /// </summary>
        private Vector3 Model_UpdatePosition(Vector3 vUpdate, bool Addition)
        {
            if (Addition) {
                if (vUpdate == Vector3.Zero)
                    return ModelEdited.PropBasic.WorldPosition;

                ModelEdited.PropBasic.WorldPosition += vUpdate;
            } else {
                if (ModelEdited.PropBasic.WorldPosition == vUpdate)
                    return ModelEdited.PropBasic.WorldPosition;

                ModelEdited.PropBasic.WorldPosition = vUpdate;
            }
            ModelEdited.PropBasic.WorldPosition = GalaxyMathHelper.Round(ModelEdited.PropBasic.WorldPosition, 2);
            ModelEdited.UpdateFromProps(ModelEdited.mBuildZone.AnchorPos, ModelEdited.PropBasic, false);

            return ModelEdited.PropBasic.WorldPosition;
        }
        private Vector3 Mesh_UpdatePosition(Vector3 vUpdate, bool addition, bool dragAction)
        {
            // Example: model at (10,0,0) and drag payload (12,0,0) leave a mesh-relative (2,0,0).
            if (dragAction) // If being called for dragging, not ui change
                vUpdate -= ModelEdited.PropBasic.WorldPosition; // vUpdate is what is passed by Payload and includes Model offset when dragging
                                                                // remove offset since it's not relevant to mesh offset
            Vector3 vCur = Vector3.Zero;

            Selection.CentreFinder.Reset();
            // Each mesh keeps its own scale and rotation from the decomposed MeshOffset; only the
            // translation is replaced. An absolute drag is turned back into model space by the
            // inverse world rotation, while a typed absolute value is used as is.
            foreach (SelectedMesh selMesh in Selection.Meshes) {
                selMesh.Mesh.MeshOffset.Decompose(out Vector3 scale, out Quaternion rotation, out vCur);

                if (addition) {
                    vCur = vCur + vUpdate;
                } else if (dragAction) {
                    vCur = Vector3.Transform(vUpdate, Matrix.Invert(ModelEdited.WorldRotation));
                } else {
                    vCur = vUpdate;
                }

                // Enforce Bone-Relative Mesh Offset
                vCur -= selMesh.SelectionOffset;

                Helper_SetMeshUpdate(selMesh, vCur, rotation, scale);
                selMesh.EntityOffset = vCur;
                Selection.CentreFinder.IncludeVector(selMesh.EntityOffset);
            }

            // The centre finder has collected every mesh's new offset, so the selection's group
            // offset can be recomputed from it.
            Selection.UpdateOffset();
            return vCur;
        }
        /// <summary>
        /// normOffset is the target in model space. renormOffset is only the change since the last
        /// call (normOffset minus EntityOffset), moved into the geometry's own space through the
        /// inverse of the mesh's scale and rotation.
        /// </summary>
        private Vector3 Triangles_UpdatePosition(Vector3 vUpdate) // Must be dragAction if called
        {
            vUpdate -= ModelEdited.PropBasic.WorldPosition; // vUpdate is what is passed by Payload and includes Model offset when dragging
                                                                // remove offset since it's not relevant to mesh offset

            Vector3 normOffset = Vector3.Zero;
            Selection.CentreFinder.Reset();

            foreach (SelectedPart selPart in Selection.Parts)
            {
                selPart.Part.ParentMesh.MeshOffset.Decompose(out Vector3 s, out Quaternion r, out _);

                normOffset = Vector3.Transform(vUpdate, Matrix.Invert(ModelEdited.WorldRotation)) - selPart.SelectionOffset;
                // Example: with mesh scale 2 and no rotation, target (4,0,0) and previous offset
                // (2,0,0) give a model-space step of (2,0,0), which becomes (1,0,0) in vertex
                // space.
                Vector3 renormOffset = Vector3.Transform((normOffset - selPart.EntityOffset), Matrix.Invert(Matrix.CreateScale(s) * Matrix.CreateFromQuaternion(r)));

                selPart.PolyEditor.UpdateSelectedVertices(renormOffset); // add to original geom and update buffers to reflect move
                // Storing the target here makes the next drag apply only its increment instead of
                // the whole offset again.
                selPart.EntityOffset = normOffset;

                Selection.CentreFinder.IncludeVector(selPart.EntityOffset);

                selPart.GeometryChanged = true; // flag for changes and flush when confirmed
            }

            Selection.UpdateOffset();
            return normOffset;
        }
        #endregion Update Position

        #region Update Scale
        /// <summary>
        /// Only model and mesh selections can be scaled; part and triangle modes return false with
        /// a zero result.
        /// </summary>
        internal bool Selection_UpdateScale(Vector3 vUpdate, bool addition, out Vector3 vFinal)
        {
            if (SelectMode == Enum_ModelEditMode.SelectModel) {
                vFinal = Model_UpdateScale(vUpdate, addition);
                return true;
            } else if (SelectMode == Enum_ModelEditMode.SelectMesh && Selection.Meshes.Count > 0) {
                vFinal = Mesh_UpdateScale(vUpdate, addition);
                return true;
            }
            vFinal = Vector3.Zero;
            return false;
        }
        /// <summary>
        /// The result is rounded, then clamped per axis to 0.1–100. Example: scale (1,1,1) plus a
        /// delta of (-0.95,0,0) gives 0.05 on X, which becomes 0.1. Selection offsets depend on the
        /// model's scale, so they are recalculated afterwards.
        /// </summary>
        private Vector3 Model_UpdateScale(Vector3 vUpdate, bool Addition)
        {
            if (Addition) {
                if (vUpdate == Vector3.Zero)
                    return ModelEdited.PropBasic.WorldScale;

                ModelEdited.PropBasic.WorldScale = ModelEdited.PropBasic.WorldScale + vUpdate;
            } else {
                if (ModelEdited.PropBasic.WorldScale == vUpdate)
                    return vUpdate;

                ModelEdited.PropBasic.WorldScale = vUpdate;
            }

            ModelEdited.PropBasic.WorldScale = EnforceScaleLimits(GalaxyMathHelper.Round(ModelEdited.PropBasic.WorldScale, 2));
            ModelEdited.UpdateFromProps(ModelEdited.mBuildZone.AnchorPos, ModelEdited.PropBasic, false);

            Selection.RecalculateOffset();
            return ModelEdited.PropBasic.WorldScale;
        }
        /// <summary>
        /// Each mesh keeps its position and rotation and gets the clamped scale; unlike the model
        /// path there is no rounding. The returned value is the last mesh's scale.
        /// </summary>
        private Vector3 Mesh_UpdateScale(Vector3 vUpdate, bool addition)
        {
            Vector3 pos, scale, normScale = Vector3.Zero;
            Quaternion rot;

            foreach (SelectedMesh selMesh in Selection.Meshes)
            {
                selMesh.Mesh.MeshOffset.Decompose(out scale, out rot, out pos);

                if (addition) {
                    normScale = EnforceScaleLimits(scale + vUpdate);
                } else {
                    normScale = EnforceScaleLimits(vUpdate);
                }

                Helper_SetMeshUpdate(selMesh, pos, rot, normScale);
            }

            Selection.RecalculateOffset();
            return normScale;
        }
        #endregion Update Scale

        #region Update Rotation
        /// <summary>
        /// Both branches pass their result through ToWrappedDegree before returning it. Part and
        /// triangle modes return false.
        /// </summary>
        internal bool Selection_UpdateRotation(Vector3 vUpdate, bool addition, out Vector3 vFinal)
        {
            if (SelectMode == Enum_ModelEditMode.SelectModel) {
                vFinal = GalaxyMathHelper.ToWrappedDegree(Model_UpdateRotation(vUpdate, addition));
                return true;
            } else if (SelectMode == Enum_ModelEditMode.SelectMesh && Selection.Meshes.Count > 0) {
                vFinal = GalaxyMathHelper.ToWrappedDegree(Mesh_UpdateRotation(vUpdate, addition));
                return true;
            }
            vFinal = Vector3.Zero;
            return false;
        }
        /// <summary>
        /// Unlike position and scale, the rotation is neither rounded nor clamped before the
        /// transform is rebuilt from the props.
        /// </summary>
        private Vector3 Model_UpdateRotation(Vector3 vUpdate, bool Addition)
        {
            if (Addition) {
                if (vUpdate == Vector3.Zero)
                    return ModelEdited.PropBasic.WorldRotation;

                ModelEdited.PropBasic.WorldRotation += vUpdate;
            } else {
                if (ModelEdited.PropBasic.WorldRotation == vUpdate)
                    return ModelEdited.PropBasic.WorldRotation;

                ModelEdited.PropBasic.WorldRotation = vUpdate;
            }

            ModelEdited.UpdateFromProps(ModelEdited.mBuildZone.AnchorPos, ModelEdited.PropBasic, false);
            return ModelEdited.PropBasic.WorldRotation;
        }
        /// <summary>
        /// Each mesh's rotation goes through Euler angles, is updated, then is rebuilt with Y as
        /// yaw, X as pitch and Z as roll. CreateFromYawPitchRoll takes radians, so vUpdate must be
        /// in radians here. The last mesh's angles are returned.
        /// </summary>
        private Vector3 Mesh_UpdateRotation(Vector3 vUpdate, bool addition)
        {
            Vector3 pos, scale;
            Vector3 cur = Vector3.Zero;

            foreach (SelectedMesh selMesh in Selection.Meshes)
            {
                selMesh.Mesh.MeshOffset.Decompose(out scale, out Quaternion rot, out pos);
                cur = GalaxyMathHelper.ToEulerAngle(rot);

                if (addition) {
                    cur += vUpdate;
                } else {
                    cur = vUpdate;
                }

                rot = Quaternion.CreateFromYawPitchRoll(cur.Y, cur.X, cur.Z);
                Helper_SetMeshUpdate(selMesh, pos, rot, scale);
            }
            return cur;
        }
        #endregion Update Rotation

        #region Update Mesh Helpers
        /// <summary>
        /// Builds scale, then rotation, then translation as the mesh offset and stores it on the
        /// mesh. It then writes the matching bone bind and refreshes bounds.
        /// </summary>
        private void Helper_SetMeshUpdate(SelectedMesh selMesh, Vector3 vPosition, Quaternion qRotation, Vector3 vScale)
        {
            Matrix normMatrix = Matrix.CreateScale(vScale) * Matrix.CreateFromQuaternion(qRotation) * Matrix.CreateTranslation(vPosition);
            selMesh.Mesh.MeshOffset = normMatrix;

            Matrix boneMatrix;
            // A child bone's bind must be relative to its parent. Example: a parent at absolute
            // (0,5,0) and a mesh target of (1,5,0) give a bind translation of (1,0,0).
            if (ModelEdited.GetBones[selMesh.Mesh.AssetMesh.MeshBone].ParentBone != null) {
                // Set Bone_Bind relative to Bone Transform
                Matrix boneParentMat = ModelEdited.GetBones[selMesh.Mesh.AssetMesh.MeshBone].ParentBone.Transform_Abs;
                boneMatrix = normMatrix * Matrix.Invert(boneParentMat); // modifies bone bind to include relative position
            } else {
                boneMatrix = normMatrix;
            }

            ModelEdited.Asset_Model.GetBones[selMesh.Mesh.AssetMesh.MeshBone].bone_bind = boneMatrix;
            ModelEdited.Update_AxisBounding(true);
        }
        #endregion Update Mesh Helpers

        #region Update Material
        /// <summary>
        /// Uses the inventory item's AssetID as the material asset reference.
        /// </summary>
        internal void Change_Material(int originalIndex, InventoryItem inventory)
        {
            Change_Material(originalIndex, inventory.AssetID);
        }
        /// <summary>
        /// Registers the material in the map and gets its slot, then applies it by mode. Model mode
        /// covers all meshes, mesh mode the selected meshes, and part mode only selected parts
        /// whose current slot equals oldMatIndex. Triangle mode falls to the default branch and
        /// changes nothing.
        /// </summary>
        internal void Change_Material(int oldMatIndex, Guid assetRef)
        {
            Logger?.AddLine("Change Material Method Called");

            int newMatIndex = AssetEditMap.IncludeMaterialRef(assetRef);
            switch (SelectMode)
            {
                default:
                    return;
                case Enum_ModelEditMode.SelectModel:
                    Logger?.AddLine("Change Material - Model Selected");
                    Model_SetMaterial(oldMatIndex, newMatIndex);
                    break;
                case Enum_ModelEditMode.SelectMesh:
                    foreach (SelectedMesh item in Selection.Meshes) {
                        Logger?.AddLine("Change Material - Mesh Selected");
                        Mesh_SetMaterial(item.Mesh, oldMatIndex, newMatIndex);
                    }
                    break;
                case Enum_ModelEditMode.SelectPart:
                    foreach(SelectedPart item in Selection.Parts) {
                        if (AssetEditMap.GetActiveMaterialIndex(item.Part.CalculatePartIndex) == oldMatIndex) {
                            Logger?.AddLine("Change Material - Part Selected");
                            Part_SetMaterial(item.Part, oldMatIndex, newMatIndex);
                        }
                    }
                    break;
            }
        }
        private void Model_SetMaterial(int oldMatIndex, int newMatIndex)
        {
            foreach (BaseMesh mesh in ModelEdited.GetMeshList) {
                Mesh_SetMaterial(mesh, oldMatIndex, newMatIndex);
            }
        }
        /// <summary>
        /// Only parts currently on oldMatIndex are changed; the count is logged for each mesh.
        /// </summary>
        private void Mesh_SetMaterial(BaseMesh mesh, int oldMatIndex, int newMatIndex)
        {
            int countSet = 0;
            foreach (BaseMeshPart part in mesh.GetParts) {
                if (AssetEditMap.GetActiveMaterialIndex(part.CalculatePartIndex) == oldMatIndex) {
                    Part_SetMaterial(part, oldMatIndex, newMatIndex);
                    countSet++;
                }
            }
            Logger?.AddLine(countSet.ToString() + " MeshParts had material set called on them for Mesh " + mesh.AssetMesh.MeshIndex.ToString());
        }
        /// <summary>
        /// Moves the part's reference from the old material slot to the new one, then copies that
        /// slot's material and texture onto the part and resets its shader so it draws with them.
        /// </summary>
        private void Part_SetMaterial(BaseMeshPart part, int oldMatIndex, int newMatIndex)
        {
            MeshPartIndex partIndex = part.CalculatePartIndex;

            if (AssetEditMap.MaterialMap.ContainsKey(oldMatIndex)) {
                AssetEditMap.MaterialMap[oldMatIndex].PartList.Remove(partIndex);
            }
            AssetEditMap.MaterialMap[newMatIndex].ReferenceAdd(partIndex);

            part.AssetMaterial = AssetEditMap.MaterialMap[newMatIndex].Material;
            part.AssetTexture = AssetEditMap.MaterialMap[newMatIndex].Texture;
            part.ResetShader();
        }
        #endregion Update Material

        #region Update UV
        /// <summary>
        /// Unlike the transform routes, part mode is supported here; triangle mode returns false.
        /// </summary>
        internal bool Selection_UVOffset(Vector2 vUpdate, bool addition, out Vector2 vFinal)
        {
            if (SelectMode == Enum_ModelEditMode.SelectModel) {
                vFinal = Model_UVOffset(vUpdate, addition);
                return true;
            } else if (SelectMode == Enum_ModelEditMode.SelectMesh && Selection.Meshes.Count > 0) {
                vFinal = Mesh_UVOffset(vUpdate, addition);
                return true;
            } else if (SelectMode == Enum_ModelEditMode.SelectPart && Selection.Parts.Count > 0) {
                vFinal = Part_UVOffset(vUpdate, addition);
                return true;
            }
            vFinal = Vector2.Zero;
            return false;
        }
        /// <summary>
        /// Applies to every part of every mesh and returns the last part's value, or zero if there
        /// are no parts.
        /// </summary>
        private Vector2 Model_UVOffset(Vector2 vUpdate, bool addition)
        {
            Vector2 vNorm = Vector2.Zero;

            foreach (BaseMesh mesh in ModelEdited.GetMeshList) {
                foreach (BaseMeshPart part in mesh.GetParts) {
                    vNorm = Helper_SetPartUVOffset(part, vUpdate, addition);
                }
            }
            return vNorm;
        }
        private Vector2 Mesh_UVOffset(Vector2 vUpdate, bool addition)
        {
            Vector2 vNorm = Vector2.Zero;

            foreach (SelectedMesh selMesh in Selection.Meshes) {
                foreach (BaseMeshPart part in selMesh.Mesh.GetParts) {
                    vNorm = Helper_SetPartUVOffset(part, vUpdate, addition);
                }
            }
            return vNorm;
        }
        private Vector2 Part_UVOffset(Vector2 vUpdate, bool addition)
        {
            Vector2 vNorm = Vector2.Zero;

            foreach (SelectedPart selPart in Selection.Parts) {
                vNorm = Helper_SetPartUVOffset(selPart.Part, vUpdate, addition);
            }
            return vNorm;
        }
        /// <summary>
        /// The result is wrapped with GalaxyMathHelper.WrapUVOffset(…, 2). The render buffer is
        /// rebuilt only when the stored offset actually changes.
        /// </summary>
        private Vector2 Helper_SetPartUVOffset(BaseMeshPart part, Vector2 vUpdate, bool addition)
        {
            Vector2 normUV;
            if (addition) {
                normUV = GalaxyMathHelper.WrapUVOffset(part.AssetMeshPart.UV_Offset + vUpdate, 2);
            } else {
                normUV = GalaxyMathHelper.WrapUVOffset(vUpdate, 2);
            }

            if (part.AssetMeshPart.UV_Offset != normUV) {
                part.AssetMeshPart.UV_Offset = normUV;
                Manager.Scene.ReplaceBuffer(part);
            }
            return normUV;
        }
        /// <summary>
        /// Same routing as Selection_UVOffset: model, selected meshes or selected parts; any other
        /// case returns false.
        /// </summary>
        internal bool Selection_UVScale(Vector2 vUpdate, bool addition, out Vector2 vFinal)
        {
            if (SelectMode == Enum_ModelEditMode.SelectModel) {
                vFinal = Model_UVScale(vUpdate, addition);
                return true;
            } else if (SelectMode == Enum_ModelEditMode.SelectMesh && Selection.Meshes.Count > 0) {
                vFinal = Mesh_UVScale(vUpdate, addition);
                return true;
            } else if (SelectMode == Enum_ModelEditMode.SelectPart && Selection.Parts.Count > 0) {
                vFinal = Part_UVScale(vUpdate, addition);
                return true;
            }
            vFinal = Vector2.Zero;
            return false;
        }
        /// <summary>
        /// Starts from Vector2.One, so a model without parts returns one, not zero.
        /// </summary>
        private Vector2 Model_UVScale(Vector2 vUpdate, bool addition)
        {
            Vector2 vNorm = Vector2.One;

            foreach (BaseMesh mesh in ModelEdited.GetMeshList) {
                foreach (BaseMeshPart part in mesh.GetParts) {
                    vNorm = Helper_SetPartUVScale(part, vUpdate, addition);
                }
            }
            return vNorm;
        }
        private Vector2 Mesh_UVScale(Vector2 vUpdate, bool addition)
        {
            Vector2 vNorm = Vector2.One;

            foreach (SelectedMesh selMesh in Selection.Meshes) {
                foreach (BaseMeshPart part in selMesh.Mesh.GetParts) {
                    vNorm = Helper_SetPartUVScale(part, vUpdate, addition);
                }
            }
            return vNorm;
        }
        private Vector2 Part_UVScale(Vector2 vUpdate, bool addition)
        {
            Vector2 vNorm = Vector2.One;

            foreach (SelectedPart selPart in Selection.Parts) {
                vNorm = Helper_SetPartUVScale(selPart.Part, vUpdate, addition);
            }
            return vNorm;
        }
        /// <summary>
        /// Truncated with GalaxyMathHelper.Truncate(…, 2), then raised to at least 0.1 per axis
        /// with no upper limit. Example: 0.5 plus a delta of -0.45 falls below 0.1 and becomes 0.1.
        /// The buffer is rebuilt only on change.
        /// </summary>
        private Vector2 Helper_SetPartUVScale(BaseMeshPart part, Vector2 vUpdate, bool addition)
        {
            Vector2 normUV;
            if (addition) {
                normUV = GalaxyMathHelper.Truncate(part.AssetMeshPart.UV_Scale + vUpdate, 2);
            } else {
                normUV = GalaxyMathHelper.Truncate(vUpdate, 2);
            }

            if (normUV.X < 0.1f)
                normUV.X = 0.1f;
            if (normUV.Y < 0.1f)
                normUV.Y = 0.1f;

            if (part.AssetMeshPart.UV_Scale != normUV) {
                part.AssetMeshPart.UV_Scale = normUV;
                Manager.Scene.ReplaceBuffer(part);
            }
            return normUV;
        }
        #endregion Update UV

        #region Merge Models
        /// <summary>
        /// Appends the merge model's bones and meshes onto the edited asset, then re-clones. The
        /// form is disabled until UpdatedModelCloneReady re-enables it. The merged model's standard
        /// drawing is detached so it is not drawn twice.
        /// </summary>
        internal void Model_Merge(WorldModel mergeModel)
        {
            ParentWindow.FormEnabler(false);
            ModelsMerged.Add(mergeModel);
            mergeModel.mBuildZone.StandardModelDrawDetach(mergeModel);

            // New indices are offset by the current bone count; Convert.ToInt16 throws
            // OverflowException if the count exceeds 32767.
            short boneCount = Convert.ToInt16(ModelEdited.Asset_Model.GetBones.Count);

            // get relative mat for getting world bind rot/scale
            Vector3 relPosition = mergeModel.PropBasic.WorldPosition - ModelEdited.PropBasic.WorldPosition;
            Matrix fromEdit = ModelEdited.WorldScale * ModelEdited.WorldRotation;
            // Maps the merge model's scale, rotation and relative position into the edited model's
            // local space by undoing the edited scale and rotation.
            Matrix fromMerge = mergeModel.WorldScale * mergeModel.WorldRotation * Matrix.CreateTranslation(relPosition) * Matrix.Invert(fromEdit);

            // copy bone info with relative offset and append
            foreach(SubAsset_ModelBone originalBone in mergeModel.Asset_Model.GetBones) {
                // Example: with 3 existing bones, merged root bone 0 becomes 3, and bone 1 with
                // parent 0 becomes 4 with parent 3. Only roots get the relative transform, since
                // children follow their parents.
                SubAsset_ModelBone cloneBone = SubAsset_ModelBone.Clone(originalBone);

                cloneBone.bone_index += boneCount;
                if (originalBone.bone_parent == -1) {
                    cloneBone.bone_bind *= fromMerge;
                } else {
                    cloneBone.bone_parent += boneCount;
                }
                ModelEdited.Asset_Model.GetBones.Add(cloneBone);
            }

            // copy mesh indexes and remap material/geometry refs to the edited model, then append
            int meshCount = ModelEdited.Asset_Model.GetMeshes.Count;
            foreach (SubAsset_ModelMesh originalMesh in mergeModel.Asset_Model.GetMeshes) {
                SubAsset_ModelMesh cloneMesh = SubAsset_ModelMesh.Clone(originalMesh);
                cloneMesh.MeshIndex += meshCount;
                cloneMesh.MeshBone += boneCount;
                ModelEdited.Asset_Model.GetMeshes.Add(cloneMesh);

                // Each part's old geometry and material slots are resolved to asset ids through
                // the merge model's unique lists. They are re-registered in this map under
                // possibly different slots, and the new mesh/part index is added as a reference to
                // both.
                foreach(SubAsset_ModelMeshPart part in cloneMesh.GetParts) {
                    Guid oldGeomId = mergeModel.Asset_Model.UniqueGeometries[part.GeometryIndex];
                    Guid oldMatrialId = mergeModel.Asset_Model.UniqueMaterials[part.MaterialIndex];

                    int newGeomId = AssetEditMap.IncludeGeometryRef(oldGeomId);
                    int newMatrialId = AssetEditMap.IncludeMaterialRef(oldMatrialId);

                    part.GeometryIndex = newGeomId;
                    part.MaterialIndex = newMatrialId;

                    MeshPartIndex partIndex = new MeshPartIndex(cloneMesh.MeshIndex, part.PartIndex);
                    AssetEditMap.GeometryMap[part.GeometryIndex].ReferenceAdd(partIndex);
                    AssetEditMap.MaterialMap[part.MaterialIndex].ReferenceAdd(partIndex);
                }
            }
            UpdateClonedModel();
        }
        #endregion Merge Models

        #region Delete Selection
        /// <summary>
        /// Starts with every bone mapped to itself, then lets the mode's delete mark and renumber
        /// bones. Model mode is refused. The re-clone runs for every handled mode, including when
        /// Mesh_Delete declines the request.
        /// </summary>
        internal void Selection_Delete()
        {
            ParentWindow.FormEnabler(false);
            Logger?.AddSectionHeader("Delete Selection");

            Dictionary<int, int> oldToNewBonePartMap = new Dictionary<int, int>(ModelEdited.Asset_Model.GetBones.Count);
            foreach (SubAsset_ModelBone bone in ModelEdited.Asset_Model.GetBones) {
                oldToNewBonePartMap[bone.bone_index] = bone.bone_index;
            }

            switch (SelectMode) {
                default:
                    ParentWindow.FormEnabler(true);
                    return;
                case Enum_ModelEditMode.SelectModel:
                    ParentWindow.FormEnabler(true); // disabled out of safety, cannot delete models with this mode
                    return;
                case Enum_ModelEditMode.SelectMesh:
                    Mesh_Delete(Selection.Meshes.Select(o => o.Mesh.AssetMesh).ToList(), ref oldToNewBonePartMap);
                    break;
                case Enum_ModelEditMode.SelectPart:
                    Part_Delete(Selection.Parts.Select(o => o.Part).ToList(), ref oldToNewBonePartMap);
                    break;
                case Enum_ModelEditMode.SelectTriangle:
                    Triangles_Delete(Selection.Parts, ref oldToNewBonePartMap);
                    break;
            }
            UpdateClonedModel();
        }
        /// <summary>
        /// Refuses an empty list or one covering every mesh, so the model keeps at least one mesh.
        /// Example: bones 0,1,2 and removing the only mesh on bone 1 give the map {0:0, 1:-1, 2:1}.
        /// </summary>
        private void Mesh_Delete(List<SubAsset_ModelMesh> meshList, ref Dictionary<int, int> boneIndexMap)
        {
            if (meshList.Count == 0 || meshList.Count == ModelEdited.Asset_Model.GetMeshes.Count) {
                ParentWindow.FormEnabler(true);
                return;
            }

            foreach(SubAsset_ModelMesh mesh in meshList) {
                boneIndexMap[mesh.MeshBone] = -1; // bone index can be unknown at this stage, we'll see if any other mesh with other boneparts reference it

                AssetEditMap.MeshDeleted(mesh.MeshIndex);
                ModelEdited.Asset_Model.GetMeshes.Remove(mesh);
            }

            // The key snapshot fixes the order used by both the rescue and renumbering passes
            // below.
            int[] bones = boneIndexMap.Keys.ToArray();
            // Cycle through the boneIndex, determining if the bone is used by any remaining mesh
            // (this is likely because other verts were weighted to the parent/etc bone(s))
            // Without maintaining the bone in the group, the part would be weighted entirely to the first bone
            foreach (int original in bones) {
                if (boneIndexMap[original] == -1) {
                    foreach (SubAsset_ModelMesh mesh in ModelEdited.Asset_Model.GetMeshes) {
                        if (mesh.MeshBone == original) {
                            boneIndexMap[original] = original;
                            break; // Only a single mesh is needed to set this boneindex to be maintainted
                        }
                    }
                }
            }
            int sequenceBones = 0; // Run through bone indices one through the old mapping and apply new mapping to reordered indices without -1
            foreach (int original in bones) {
                if (boneIndexMap[original] != -1) {
                    boneIndexMap[original] = sequenceBones;
                    sequenceBones++;
                }
            }

            // The ToArray copy lets bones be removed from the list while it is iterated. The
            // parent lookup uses the parent's old index as the map key, and a removed parent maps
            // to -1.
            foreach (SubAsset_ModelBone bone in ModelEdited.Asset_Model.GetBones.ToArray()) { // Apply resolved boneindexmappings to the bones, remove any bone not required any longer
                foreach (int original in bones) { // convert bone.index to resolved map
                    if (bone.bone_index == original) {
                        if (boneIndexMap[original] == -1) {
                            ModelEdited.Asset_Model.GetBones.Remove(bone);
                        } else {
                            bone.bone_index = Convert.ToInt16(boneIndexMap[bone.bone_index]);
                            if (bone.bone_parent != -1)
                                bone.bone_parent = Convert.ToInt16(boneIndexMap[bone.bone_parent]);
                        }
                    }
                }
            }

            // The counter is reused to renumber the remaining meshes from zero, telling the map
            // each old-to-new mesh index.
            sequenceBones = 0;
            
            // Reorder list, reset pricesparse/denseindexes
            foreach(SubAsset_ModelMesh mesh in ModelEdited.Asset_Model.GetMeshes) {
                AssetEditMap.MeshIndexChanged(mesh.MeshIndex, sequenceBones);

                mesh.MeshIndex = sequenceBones;
                // since all boneindexes are being updated now, store new boneindex on mesh to keep it linked
                mesh.MeshBone = Convert.ToInt16(boneIndexMap[mesh.MeshBone]);
                sequenceBones++;

                // Update boneIndex references inside Mesh bonesubset to meet new boneIndexs
                List<int> renewBoneIndices = new List<int>(mesh.SkeletonSubSet.Count);
                // Bones mapped to -1 are dropped from the subset, and the rest take their new
                // indices.
                foreach (int subSetBone in mesh.SkeletonSubSet) {
                    if (boneIndexMap[subSetBone] > -1) {
                        renewBoneIndices.Add(boneIndexMap[subSetBone]);
                    }
                }
                mesh.SkeletonSubSet = renewBoneIndices;
            }
        }
        /// <summary>
        /// Meshes left with no parts are not reported part by part, because Mesh_Delete clears
        /// their references as a whole. Surviving parts are then renumbered 0..n-1 within each
        /// mesh, with each old-to-new index passed to the map.
        /// </summary>
        private void Part_Delete(List<BaseMeshPart> partList, ref Dictionary<int, int> boneIndexMap)
        {
            List<SubAsset_ModelMesh> emptyMeshes = new List<SubAsset_ModelMesh>();

            foreach (BaseMeshPart part in partList) {
                part.ParentMesh.AssetMesh.GetParts.Remove(part.AssetMeshPart);

                if (part.ParentMesh.AssetMesh.GetParts.Count == 0) {
                    emptyMeshes.Add(part.ParentMesh.AssetMesh);
                } else {
                    AssetEditMap.MeshPartDeleted(part.CalculatePartIndex);
                }
            }

            foreach(SubAsset_ModelMesh mesh in ModelEdited.Asset_Model.GetMeshes) {
                int partIndex = 0;
                foreach(SubAsset_ModelMeshPart meshPart in mesh.GetParts) {
                    MeshPartIndex oldIndex = new MeshPartIndex(mesh.MeshIndex, meshPart.PartIndex);
                    MeshPartIndex newIndex = new MeshPartIndex(mesh.MeshIndex, partIndex);

                    AssetEditMap.PartIndexChanged(oldIndex, newIndex);
                    meshPart.PartIndex = partIndex;
                    partIndex++;
                }
            }

            // Some meshes may have been left empty - delete
            if (emptyMeshes.Count > 0) {
                Mesh_Delete(emptyMeshes, ref boneIndexMap);
            }
        }
        private void Triangles_Delete(List<SelectedPart> partList, ref Dictionary<int, int> boneIndexMap)
        {
            // foreach part, get geometry based on primcount - polyeditor.Generate_BreakSelection(deselected:false);
            // replace part with new part on write at bottom section.
            // if prim count equals selection count, just flag the part for delete and roll with it.
            List<BaseMeshPart> toDelete = new List<BaseMeshPart>();

            // A part whose whole geometry is selected is deleted outright. Otherwise
            // Generate_BreakSelection(false) yields the geometry without the selection, and the
            // part's asset record is repointed. The re-clone in Selection_Delete then rebuilds the
            // parts from the asset.
            foreach (SelectedPart selPart in partList) {
                if (selPart.PolyEditor.SelectionCount == selPart.Part.AssetGeometry.PrimCount) {
                    // Solid selection, don't change geometry, just delete entire part
                    toDelete.Add(selPart.Part);
                } else {
                    // Create a new geometry with a separate (preferably connected) area removed
                    Asset_Geometry updatedGeometry = selPart.PolyEditor.Generate_BreakSelection(false);

                    Manager.Assets.AddLocalEditedGeometry(updatedGeometry);
                    int newGeometryMapID = AssetEditMap.IncludeGeometryRef(updatedGeometry.GetAssetID);
                    int oldGeometryMapID = selPart.Part.AssetMeshPart.GeometryIndex;

                    NewGeometryAssets.Add(updatedGeometry.GetAssetID, updatedGeometry);
                    selPart.Part.AssetMeshPart.GeometryIndex = newGeometryMapID;

                    MeshPartIndex partIndexForUpdate = selPart.Part.CalculatePartIndex;

                    if (AssetEditMap.GeometryMap.ContainsKey(oldGeometryMapID)) {
                        AssetEditMap.GeometryMap[oldGeometryMapID].PartList.Remove(partIndexForUpdate); // Remove the reference from previous item
                    }
                    AssetEditMap.GeometryMap[newGeometryMapID].ReferenceAdd(partIndexForUpdate);
                }
            }

            if(toDelete.Count > 0) {
                Part_Delete(toDelete, ref boneIndexMap);
            }
        }
        #endregion Delete Selection

        #region Invert Selection
        /// <summary>
        /// Returns how many items an operation would affect, and names them for messages. When full
        /// selection is not allowed, selecting every mesh or every part counts as zero. Example: 4
        /// of 4 meshes selected gives 0, and 3 of 4 gives 3. Triangle mode sums selected triangles
        /// and ignores the flag.
        /// </summary>
        internal int Selection_ValidCount(out string selectionName, bool allowFullSelection)
        {
            switch (SelectMode) {
                default:
                    selectionName = "bones";
                    return 0;
                case Enum_ModelEditMode.SelectModel:
                    selectionName = "bones";
                    return 0;
                case Enum_ModelEditMode.SelectMesh:
                    selectionName = "meshes";
                    if (!allowFullSelection && Selection.Meshes.Count == ModelEdited.Asset_Model.GetMeshes.Count) {
                        return 0; // Full Selection - in invert mode that's nothing.
                    } else {
                        return Selection.Meshes.Count;
                    }
                case Enum_ModelEditMode.SelectPart:
                    selectionName = "geometries";

                    if (Selection.Parts.Count == 0) {
                        return 0; // no effective change, 0 quads selected
                    }

                    int total = 0;
                    foreach (BaseMesh mesh in ModelEdited.GetMeshList) {
                        total += mesh.GetParts.Count;
                    }

                    if (!allowFullSelection && Selection.Parts.Count == total) {
                        return 0; // invert-exclusive condition. ((inClusive)Can remove all selections)
                    } else {
                        return Selection.Parts.Count;
                    }
                case Enum_ModelEditMode.SelectTriangle:
                    selectionName = "triangles";

                    if (Selection.Parts.Count == 0) {
                        return 0; // no effective change, 0 quads selected
                    }

                    int totalPrims = 0;
                    foreach (SelectedPart selPart in Selection.Parts) {
                        totalPrims += selPart.PolyEditor.SelectionCount;
                    }

                    return totalPrims;
            }
        }
        /// <summary>
        /// Same pattern as delete: the form is disabled, the mode's handler runs, then the re-clone
        /// re-enables it. Model mode and unknown modes re-enable and return without changes.
        /// </summary>
        internal void Selection_Invert()
        {
            ParentWindow.FormEnabler(false);
            Logger?.AddSectionHeader("Invert Selection");

            switch (SelectMode) {
                default:
                    ParentWindow.FormEnabler(true);
                    return;
                case Enum_ModelEditMode.SelectModel:
                    ParentWindow.FormEnabler(true); // disabled out of safety, cannot invert models with this mode
                    return;
                case Enum_ModelEditMode.SelectMesh:
                    Mesh_Invert(Selection.Meshes.Select(o => o.Mesh).ToArray());
                    break;
                case Enum_ModelEditMode.SelectPart:
                    Part_Invert(Selection.Parts.Select(o => o.Part).ToArray());
                    break;
                case Enum_ModelEditMode.SelectTriangle:
                    Triangles_Invert(Selection.Parts);
                    break;
            }
            UpdateClonedModel();
        }
        /// <summary>
        /// Inverting a mesh inverts every part in it.
        /// </summary>
        private void Mesh_Invert(BaseMesh[] invertMesh)
        {
            List<BaseMeshPart> parts = new List<BaseMeshPart>();
            foreach (BaseMesh mesh in invertMesh) {
                foreach (BaseMeshPart part in mesh.GetParts) {
                    parts.Add(part);
                }
            }
            Part_Invert(parts.ToArray());
        }
        /// <summary>
        /// Each part gets a fresh geometry id with copied vertices and indices, marked Unloaded.
        /// Reversing a triangle list flips winding: [a,b,c,d,e,f] becomes [f,e,d,c,b,a], so each
        /// triangle is traversed in the opposite order. Normals are then recomputed, and the part
        /// is repointed as in the other geometry edits.
        /// </summary>
        private void Part_Invert(BaseMeshPart[] invertParts)
        {
            foreach(BaseMeshPart part in invertParts) {
                Asset_Geometry invertedGeometry = new Asset_Geometry(Guid.NewGuid())
                {
                    arrVerts = part.AssetGeometry.arrVerts.ToArray(),
                    arrIndices = part.AssetGeometry.arrIndices.ToArray(),
                    PrimCount = part.AssetGeometry.PrimCount,
                    GetFlags = part.AssetGeometry.GetFlags
                };
                invertedGeometry.GetState = Enum_AssetState.Unloaded;

                Array.Reverse(invertedGeometry.arrIndices);
                Asset_Geometry.RecalculateNormals(invertedGeometry);

                Manager.Assets.AddLocalEditedGeometry(invertedGeometry);
                int newGeometryMapID = AssetEditMap.IncludeGeometryRef(invertedGeometry.GetAssetID);
                int oldGeometryMapID = part.AssetMeshPart.GeometryIndex;

                NewGeometryAssets.Add(invertedGeometry.GetAssetID, invertedGeometry);
                part.AssetMeshPart.GeometryIndex = newGeometryMapID;

                MeshPartIndex partIndexForUpdate = part.CalculatePartIndex;

                if (AssetEditMap.GeometryMap.ContainsKey(oldGeometryMapID)) {
                    AssetEditMap.GeometryMap[oldGeometryMapID].PartList.Remove(partIndexForUpdate); // Remove the reference from previous item
                }
                AssetEditMap.GeometryMap[newGeometryMapID].ReferenceAdd(partIndexForUpdate);
            }
        }
        /// <summary>
        /// The poly editor builds a geometry with only the selected triangles inverted; the part is
        /// then repointed to it like in the whole-part inversion.
        /// </summary>
        private void Triangles_Invert(List<SelectedPart> partList)
        {
            foreach (SelectedPart selPart in partList) {
                Asset_Geometry invertedGeometry = selPart.PolyEditor.Generate_InvertSelection();

                Manager.Assets.AddLocalEditedGeometry(invertedGeometry);
                int newGeometryMapID = AssetEditMap.IncludeGeometryRef(invertedGeometry.GetAssetID);
                int oldGeometryMapID = selPart.Part.AssetMeshPart.GeometryIndex;

                NewGeometryAssets.Add(invertedGeometry.GetAssetID, invertedGeometry);
                selPart.Part.AssetMeshPart.GeometryIndex = newGeometryMapID;

                MeshPartIndex partIndexForUpdate = selPart.Part.CalculatePartIndex;

                if (AssetEditMap.GeometryMap.ContainsKey(oldGeometryMapID)) {
                    AssetEditMap.GeometryMap[oldGeometryMapID].PartList.Remove(partIndexForUpdate); // Remove the reference from previous item
                }
                AssetEditMap.GeometryMap[newGeometryMapID].ReferenceAdd(partIndexForUpdate);
            }
        }
        #endregion Invert Selection

        #region Split Selection
        /// <summary>
        /// Only triangle mode can split; other modes re-enable the form and return without
        /// re-cloning.
        /// </summary>
        internal void Selection_Split()
        {
            ParentWindow.FormEnabler(false);
            Logger?.AddSectionHeader("Split Selection");

            switch (SelectMode) {
                default:
                    ParentWindow.FormEnabler(true);
                    return;
                case Enum_ModelEditMode.SelectModel:
                    ParentWindow.FormEnabler(true); // disabled out of safety, cannot split models with this mode
                    return;
                case Enum_ModelEditMode.SelectTriangle:
                    Triangles_Split(Selection.Parts);
                    break;
            }
            UpdateClonedModel();
        }
        /// <summary>
        /// Generate_BreakSelection is called with false and with true to produce two geometries.
        /// The existing part takes the first, and a cloned part appended at the end of its mesh
        /// takes the second with the same material. Example: splitting part 1 of a mesh with parts
        /// 0–2 leaves part 1 on the first half and adds part 3 for the second.
        /// </summary>
        private void Triangles_Split(List<SelectedPart> partList)
        {
            foreach (SelectedPart selPart in partList) {
                Asset_Geometry[] splitGeometries = new Asset_Geometry[2];
                splitGeometries[0] = selPart.PolyEditor.Generate_BreakSelection(false);
                splitGeometries[1] = selPart.PolyEditor.Generate_BreakSelection(true);

                Manager.Assets.AddLocalEditedGeometry(splitGeometries[0]);
                Manager.Assets.AddLocalEditedGeometry(splitGeometries[1]);

                int[] newGeometryMapIDs = new int[] { AssetEditMap.IncludeGeometryRef(splitGeometries[0].GetAssetID), AssetEditMap.IncludeGeometryRef(splitGeometries[1].GetAssetID) };
                int oldGeometryMapID = selPart.Part.AssetMeshPart.GeometryIndex;

                NewGeometryAssets.Add(splitGeometries[0].GetAssetID, splitGeometries[0]);
                NewGeometryAssets.Add(splitGeometries[1].GetAssetID, splitGeometries[1]);

                selPart.Part.AssetMeshPart.GeometryIndex = newGeometryMapIDs[0]; // update the orignal part to referrence the first half of split geometry

                MeshPartIndex partIndexForUpdate = selPart.Part.CalculatePartIndex;

                if (AssetEditMap.GeometryMap.ContainsKey(oldGeometryMapID)) {
                    AssetEditMap.GeometryMap[oldGeometryMapID].PartList.Remove(partIndexForUpdate); // Remove the reference from previous item
                }
                AssetEditMap.GeometryMap[newGeometryMapIDs[0]].ReferenceAdd(partIndexForUpdate); // readd first as original index, since it's the base geom for this original part

                SubAsset_ModelMeshPart newModelMeshPart = SubAsset_ModelMeshPart.Clone(selPart.Part.AssetMeshPart);
                newModelMeshPart.PartIndex = selPart.Part.ParentMesh.AssetMesh.GetParts.Count; // should be next in line to avoid breaking order.
                newModelMeshPart.GeometryIndex = newGeometryMapIDs[1]; // splitgeom index just created
                selPart.Part.ParentMesh.AssetMesh.GetParts.Add(newModelMeshPart); // add cloned part at end, which will get read in when model is remade from bottom

                MeshPartIndex splitPartIndex = new MeshPartIndex(partIndexForUpdate.MeshIndex, newModelMeshPart.PartIndex);

                AssetEditMap.GeometryMap[newGeometryMapIDs[1]].ReferenceAdd(splitPartIndex); // put the geomap index of added geom into map geom/part.
                AssetEditMap.MaterialMap[selPart.Part.AssetMeshPart.MaterialIndex].ReferenceAdd(splitPartIndex); // put the geomap index of added geom into map geom/part.
            }
        }
        #endregion Split Selection

        #region PhysicsShape/Override
        /// <summary>
        /// Model mode sets the asset-wide shape and mesh mode sets it on each selected mesh; other
        /// modes change nothing.
        /// </summary>
        internal void Selection_PhysicsShape(Enum_PhysicsShape enPhysicsShape)
        {
            if (SelectMode == Enum_ModelEditMode.SelectModel) {
                ModelEdited.Asset_Model.PhysicsShape = enPhysicsShape;
                return;
            } else if (SelectMode == Enum_ModelEditMode.SelectMesh) {
                foreach (SelectedMesh mesh in Selection.Meshes) {
                    mesh.Mesh.AssetMesh.PhysicsShape = enPhysicsShape;
                }
                return;
            }
        }
        internal void Model_PhysicsMeshOverride(bool meshOverride)
        {
            ModelEdited.Asset_Model.PhysicsMeshOverride = meshOverride;
        }
        #endregion Physics

        #region Modifiers
        /// <summary>
        /// Modifiers are keyed by their type as an int, so a model holds at most one of each type.
        /// A duplicate returns false before the modifier controller is called.
        /// </summary>
        internal bool Model_ModifierAdd(ISubAssetModelMod subModifier)
        {
            if (!ModelEdited.Asset_Model.GetModifiers.ContainsKey((int)subModifier.ModifierType)) {
                ModelEdited.Asset_Model.GetModifiers.Add((int)subModifier.ModifierType, subModifier);
            } else {
                return false;
            }

            Controller_ModelMods.AddModifier(ModelEdited, subModifier);
            return true;
        }
        /// <summary>
        /// Removal goes by type key, so whatever modifier of that type is stored is removed; the
        /// modifier controller is then told. An absent type returns false.
        /// </summary>
        internal bool Model_ModifierRemove(ISubAssetModelMod subModifier)
        {
            if (ModelEdited.Asset_Model.GetModifiers.ContainsKey((int)subModifier.ModifierType)) {
                ModelEdited.Asset_Model.GetModifiers.Remove((int)subModifier.ModifierType);
            } else {
                return false;
            }

            Controller_ModelMods.RemoveModifier(ModelEdited, subModifier);
            return true;
        }
        #endregion Modifiers

        #region Draw

        private void Draw_Standard(CameraData camera)
        {
            ModelEdited.Draw_Boundings(camera);
            ModelEdited.Draw_SelectedTris(camera);
        }

        /// <summary>
        /// The camera position is subtracted while still in double precision, and only the small
        /// result is cast to float. The overlay is world-aligned or also turned by the model's
        /// rotation, depending on IsModelRelative. Drag modes other than position and scale draw no
        /// handles.
        /// </summary>
        private void Draw_Ontop(CameraData camera)
        {
            DVector3 positionDraw = ModelEdited.WorldPositionS + (DVector3)Selection.GroupOffset - camera.PositionS;
            if (!Selection.IsModelRelative) {
                Selection.OverlayMatrix = ModelEdited.RotationBaseMatrix * Matrix.CreateTranslation((Vector3)positionDraw);
            } else {
                Selection.OverlayMatrix = ModelEdited.WorldRotation * ModelEdited.RotationBaseMatrix * Matrix.CreateTranslation((Vector3)positionDraw);
            }

            if (DragMode == Enum_ModelDragAction.DragPosition) {
                Manager.Build.DragOverlay_Pos.DrawAxisArrows(camera, Selection.OverlayMatrix, (Vector3)positionDraw);
            } else if (DragMode == Enum_ModelDragAction.DragScale) {
                Manager.Build.DragOverlay_Scale.Draw_ScaleBoxes(camera, (Vector3)positionDraw, Selection);
            }
        }
        #endregion Draw

        /// <summary>
        /// Stores the permissions as bytes on the edited props, which AssetUpdateComplete compares
        /// to the original props when saving.
        /// </summary>
        internal void Model_UpdateNextPerms(Permissions perms)
        {
            ModelEdited.PropBasic.ModelPerms = perms.GetByteData();
        }

        /// <summary>
        /// Clamps each axis to 0.1–100. Example: (0.05, 1, 250) becomes (0.1, 1, 100).
        /// </summary>
        private static Vector3 EnforceScaleLimits(Vector3 vScale)
        {
            Vector3 normScale = new Vector3() {
                X = Math.Clamp(vScale.X, 0.1f, 100.0f),
                Y = Math.Clamp(vScale.Y, 0.1f, 100.0f),
                Z = Math.Clamp(vScale.Z, 0.1f, 100.0f),
            };

            return normScale;
        }
        /// <summary>
        /// The "N" format prints a Guid as 32 hex digits without hyphens. The result is the base
        /// and temp paths, then a folder named by EditJobID, then the asset id with a .gxa
        /// extension.
        /// </summary>
        private string GetTempPath(Guid AssetID)
        {
            return Manager_Assets.PathBase + Manager_Assets.PathTemp + EditJobID.ToString("N") + System.IO.Path.DirectorySeparatorChar + AssetID.ToString("N") + ".gxa";
        }
    }
}
