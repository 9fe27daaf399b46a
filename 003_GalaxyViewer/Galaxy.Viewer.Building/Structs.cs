/*
 * Supporting types for building. SelectedPart wraps a mesh part under edit, attaches a polygon
 * editor and turns off buffered drawing. SpawnModel loads a newly placed model, moves it into the
 * zone that fits its size and lifts it by its bounds before reporting success. WorldModel is a
 * placed model whose position, rotation and scale come from network properties or physics,
 * converted from zone-relative to absolute coordinates. It also handles mouse picking, including
 * the drag handles while selected, and can build an edit clone that shares its zone but carries
 * cloned properties and asset.
 */
using Galaxy.Viewer.Mesh;
using Galaxy.Common.Assets;
using Galaxy.Common.Network.Packets;
using Galaxy.Viewer.Scene;
using Galaxy.Viewer.Cameras;
using Galaxy.Viewer.Input;
using Galaxy.Common.Utils;
using System;
using Microsoft.Xna.Framework;

namespace Galaxy.Viewer.Building
{
    // Basic selected part info
    internal class SelectedPart
    {
        internal BaseMeshPart Part;
        internal Controller_PolygonEdit PolyEditor;
        /// <summary>
        /// Translation part of the parent mesh's MeshOffset, taken once at construction.
        /// </summary>
        internal Vector3 EntityOffset;
        internal Vector3 SelectionOffset;
        internal bool GeometryChanged;

        internal SelectedPart(BaseMeshPart part)
        {
            Part = part;
            PolyEditor = new Controller_PolygonEdit(part);
            Part.PolyEditor = PolyEditor;
            part.DrawBuffered = false;                      // Don't buffer this part
            // Only the translation is kept; the scale and rotation parts are discarded.
            part.ParentMesh.MeshOffset.Decompose(out _, out _, out EntityOffset);
        }
    }

    // Controls loading of newly spawned building models
    internal class SpawnModel : BaseModel
    {
        internal Guid ModelID;
        internal Guid InventoryID;
        internal Guid AssetID;
        /// <summary>
        /// Relative to BuildZone's anchor. FinalizeModel may re-express it in another zone and
        /// lifts it by the model's bounds.
        /// </summary>
        internal Vector3 WorldPosition;
        /// <summary>
        /// Called with ModelID and true at the end of FinalizeModel.
        /// </summary>
        private Delegate_GenericCallbackBool Event_ModelLoaded;
        internal ZoneBase BuildZone;
        internal string ModelName;

        internal SpawnModel(Guid modelID, Guid inventoryID, Guid assetID, Delegate_GenericCallbackBool onModelLoaded) : base(assetID)
        {
            ModelID = modelID;
            InventoryID = inventoryID;
            AssetID = assetID;
            Event_ModelLoaded = onModelLoaded;
        }

        protected override void FinalizeModel()
        {
            base.FinalizeModel();

            // Re-calculate build zone after model loads
            int LOD_Level = Manager.Scene.ZoneLOD.GetLODZoneLevel(GroupBounding.BoundingDiagonal);
            // Converts the zone-relative position to absolute using the current planet. The zone
            // is then looked up at the LOD level chosen from the model's bounding diagonal.
            DVector3 posAbs = GalaxyMathHelper.ZoneToAbs(Manager.Scene.CurrentPlanet.PositionS, BuildZone.AnchorPos, WorldPosition);
            ZoneBase checkBuildZone = Manager.Scene.CurrentPlanet.GetZone(posAbs, LOD_Level);
            // When the model's size selects a different zone, the position is re-expressed against
            // that zone's anchor, so the absolute spot stays the same.
            if (BuildZone.ZoneHash != checkBuildZone.ZoneHash)
            {
                WorldPosition = GalaxyMathHelper.AbsToZone(Manager.Scene.CurrentPlanet.PositionS, checkBuildZone.AnchorPos, posAbs);
                BuildZone = checkBuildZone;
            }

            // Lifts by the negated minimum Y of Bounding_AABox, rotated by RotationBaseMatrix. For
            // example, a Min.Y of -0.5 with no rotation adds 0.5 to Y.
            DVector3 vDiff = new DVector3(0, -GroupBounding.Bounding_AABox.Min.Y, 0);
            WorldPosition = GalaxyMathHelper.Round(WorldPosition + Vector3.Transform((Vector3)vDiff, RotationBaseMatrix), 2);

            Event_ModelLoaded?.Invoke(ModelID, true);
        }
    }

    internal class WorldModel : BaseModel
    {
        /// <summary>
        /// Checked while picking: a positive value together with load errors makes the seed marker
        /// pickable.
        /// </summary>
        internal int DrawIndex_Seed;

        /// <summary>
        /// Fired from FinalizeModel with this model. Edit clones get it from GetEditClone.
        /// </summary>
        internal Delegate_ModelReady Event_ModelReady;

        internal Net_ModelInfoBasic PropBasic { get; set; }
        internal Net_ModelInfoExtra PropExtra { get; set; }
        internal Enum_DrawMode DrawMode { get; set; }
        internal bool IsSelected
        {
            get { return _selected; }
            set
            {
                // Acts only on a real change. Selecting shows the model-level bounds; deselecting
                // also hides every mesh's bounds.
                if (_selected != value)
                {
                    _selected = value;
                    ShowBounding = value;
                    if (!_selected)
                    {
                        foreach (var m in GetMeshList)
                            m.ShowBounding = false;
                    }
                }
            }
        }
        internal Controller_ModelEdit ConEditRef;
        /// <summary>
        /// Supplies the anchor for converting zone-relative positions and the terrain node put into
        /// pick results.
        /// </summary>
        internal ZoneBase mBuildZone;
        
        private bool _selected;
        internal bool IsEditClone;

        // Start/Restart World Model
        internal WorldModel(Net_ModelInfoBasic mProps, ZoneBase buildZone) : this(mProps, buildZone, null, false) { }
        internal WorldModel(Net_ModelInfoBasic mProps, ZoneBase buildZone, Asset_Model editAsset, bool editClone) : base(mProps.ModelAssetID, editAsset)
        {
            DrawMode = Enum_DrawMode.Standard;
            mBuildZone = buildZone;

            // Construction always stores the props, and IsEditClone is set only after this call.
            UpdateFromProps(mBuildZone.AnchorPos, mProps, true);
            IsEditClone = editClone;
        }

        protected override void FinalizeModel()
        {
            base.FinalizeModel();

            Event_ModelReady?.Invoke(this);
            // Edit clones are not passed to the zone's Model_ReadyToRender.
            if (!IsEditClone)
                mBuildZone.Model_ReadyToRender(this);
        }

        internal void UpdateFromProps(DVector3 AnchorPos, Net_ModelInfoBasic mPropsB, bool OverwriteProps)
        {
            // With false, the model moves but PropBasic keeps its earlier value.
            if (OverwriteProps)
                PropBasic = mPropsB;
            WorldPositionS = GalaxyMathHelper.ZoneToAbs(Manager.Scene.CurrentPlanet.PositionS, AnchorPos, mPropsB.WorldPosition);
            // Same mapping as attachments (Y to yaw, Z to pitch, X to roll), but the values are
            // used as radians with no conversion.
            WorldRotation = Matrix.CreateFromYawPitchRoll(mPropsB.WorldRotation.Y, mPropsB.WorldRotation.Z, mPropsB.WorldRotation.X);
            WorldScale = Matrix.CreateScale(mPropsB.WorldScale);
            Update_AxisBounding();
        }

        internal void UpdateFromPhysics(Vector3 newPos, Quaternion newRot)
        {
            // Physics gives a zone-relative position and a quaternion. Scale is left unchanged.
            WorldPositionS = GalaxyMathHelper.ZoneToAbs(Manager.Scene.CurrentPlanet.PositionS, mBuildZone.AnchorPos, newPos);
            WorldRotation = Matrix.CreateFromQuaternion(newRot);
            Update_AxisBounding();
        }

        internal override void Draw_Model(CameraData camera)
        {
            // Track models drawn per-frame
            Manager.Scene.ModelsRendered++;

            base.Draw_Model(camera);
        }

        internal void Draw_ModelSeed(CameraData camera)
        {
            // Draw SeedRenderer Preview Image
            DVector3 diffPosition = (WorldPositionS - camera.PositionS);
            // Translation only, relative to the camera.
            Matrix viewWorld = Matrix.CreateTranslation((Vector3)diffPosition);

            Manager.Scene.SeedRenderer.DrawSeed(camera, viewWorld, (Vector3)diffPosition, (LoadErrors > 0));
        }

        // Pick the model's bounding box first, fall back to the SeedRenderer when the model failed to load
        internal bool TestMousePick_Rough(out MousePickResult pickResult)
        {
            // A positive DrawIndex_Model tests the model bounds. Selected models use
            // PickModelSelected so that drag handles are tested first.
            if (DrawIndex_Model > 0)
            {
                Enum_MousePickType enPickType = (IsSelected) ? Enum_MousePickType.PickModelSelected : Enum_MousePickType.PickModel;
                if (TestMousePick_Rough(out pickResult, enPickType))
                {
                    // Successful picks carry the zone's terrain node.
                    pickResult.Pick_QuadNode = mBuildZone.TerrainRef;
                    return true;
                }
            }
            else if ((DrawIndex_Seed > 0) && (LoadErrors > 0))
            {
                if (Manager.Scene.SeedRenderer.TestMousePick(WorldPositionS, out pickResult))
                {
                    pickResult.Pick_Base = this;
                    pickResult.Pick_QuadNode = mBuildZone.TerrainRef;
                    return true;
                }
            }
            // A miss on either path, or a zero model index without load errors, gives a null
            // result.
            pickResult = null;
            return false;
        }

        // Test for AxisDrags if editing
        protected override bool TestMousePick_Rough(out MousePickResult pickResult, Enum_MousePickType enPickType)
        {
            // Only selected models test the drag overlays. A miss on the active handle falls
            // through to the base bounding test.
            if (enPickType == Enum_MousePickType.PickModelSelected)
            {
                Ray pickMouse = Manager.Input.GetMousePicker.GetPickRay;
                if (ConEditRef.DragMode == Enum_ModelDragAction.DragPosition)
                {
                    // The hit location is the camera position plus the ray direction times the hit
                    // distance. For example, a direction of (0,0,-1) at distance 10 gives the
                    // camera position plus (0,0,-10).
                    var pickValue = Manager.Build.DragOverlay_Pos.TestMousePick(ref pickMouse, ConEditRef.Selection.OverlayMatrix, out float? pickDist);
                    if (pickValue != Enum_Axis.None)
                    {
                        pickResult = new MousePickResult
                        {
                            Pick_Distance = pickDist.Value,
                            Pick_Location = Manager.Cameras.GetCameraData.PositionS + (DVector3)(pickMouse.Direction * pickDist.Value),
                            Pick_Axis = pickValue,
                            Pick_Type = enPickType,
                            Pick_Base = this,
                        };
                        return true;
                    }
                }
                else if (ConEditRef.DragMode == Enum_ModelDragAction.DragScale)
                {
                    // Scale handles are tested against the whole selection, not only its overlay
                    // matrix.
                    var pickValue = Manager.Build.DragOverlay_Scale.TestMousePick(ref pickMouse, ConEditRef.Selection, out float? pickDist);
                    if (pickValue != Enum_Axis.None)
                    {
                        pickResult = new MousePickResult
                        {
                            Pick_Distance = pickDist.Value,
                            Pick_Location = Manager.Cameras.GetCameraData.PositionS + (DVector3)(pickMouse.Direction * pickDist.Value),
                            Pick_Axis = pickValue,
                            Pick_Type = enPickType,
                            Pick_Base = this,
                        };
                        return true;
                    }
                }
            }

            return base.TestMousePick_Rough(out pickResult, enPickType);
        }

        static internal WorldModel GetEditClone(Guid NewAssetID, WorldModel original, Delegate_ModelReady callback)
        {
            // The props and the model asset are cloned, the asset under NewAssetID, while the
            // build zone object is shared with the original.
            Net_ModelInfoBasic newProps = Net_ModelInfoBasic.CloneModelInfo(original.PropBasic);
            Asset_Model newModFile = Asset_Model.Clone(original.Asset_Model, NewAssetID);
            // Passing true for editClone stops FinalizeModel from registering the clone with the
            // zone.
            WorldModel clone = new WorldModel(newProps, original.mBuildZone, newModFile, true) { Event_ModelReady = callback };
            // PropExtra stays null on the clone when the original has none.
            if (original.PropExtra != null)
            {
                clone.PropExtra = Net_ModelInfoExtra.CloneModelInfoExtra(original.PropExtra);
            }
            return clone;
        }
    }
}
