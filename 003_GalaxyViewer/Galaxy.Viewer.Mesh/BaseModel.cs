/*
 * Loads a model asset and then, asynchronously, each mesh part's geometry, material and texture.
 * AssetsWaiting counts the references still outstanding, and when it reaches zero FinalizeModel
 * builds buffers, effects, the bone tree, bounding boxes, animation and shader lighting. Placement
 * is the product WorldScale * WorldRotation * RotationBaseMatrix; RotationBaseMatrix is re-derived
 * from the planet-relative up vector whenever WorldPositionS is set. CalculateWorldMatrix, run by
 * Draw_Model, adds a camera-relative translation into WorldBaseMatrix. Draw_Boundings,
 * Draw_Skeleton, GetMeshWorldMatrix and triangle picking read that stored matrix, so they depend
 * on a prior Draw_Model. MeshBounding keeps min/max boxes and line meshes, and ModelBone holds the
 * bind-pose bone tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galaxy.Common.Assets;
using Galaxy.Common.Utils;
using Galaxy.Viewer.Animation;
using Galaxy.Viewer.Building;
using Galaxy.Viewer.Cameras;
using Galaxy.Viewer.Input;
using Galaxy.Viewer.Modifiers;
using Galaxy.Viewer.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Galaxy.Viewer.Mesh
{
	/// <summary>
	/// Contains all data pertaining to the world's model geometry.
	/// </summary>
	internal class BaseModel : IDisposable
	{
		/// <summary>
		/// Set either from the edited asset passed in or from the GetAsset return value; both load
		/// callbacks read it.
		/// </summary>
		internal Asset_Model Asset_Model { get; set; }

		/// <summary>
		/// Set only at the end of FinalizeModel. Update, Draw_Preview, Update_AxisBounding and
		/// Draw_ClickAABB return early while it is false.
		/// </summary>
		internal bool GeometryLoaded { get; set; }
		/// <summary>
		/// Outstanding reference loads. For example, two parts add 4 (geometry and material each),
		/// and each loaded material adds 1 for its texture, so 6 loads must succeed before
		/// finalizing.
		/// </summary>
		internal int AssetsWaiting { get; set; }
		internal List<BaseMesh> GetMeshList { get; private set; }
		internal ControllerAnimation mAnimation;

		private readonly string CachePath;
		private DVector3 mWorldPosition;
		/// <summary>
		/// The setter also re-aims RotationBaseMatrix so the model stands along the direction away
		/// from the planet centre.
		/// </summary>
		internal DVector3 WorldPositionS { get { return mWorldPosition; } set { mWorldPosition = value; Update_BaseRotation(); } }
		/// <summary>
		/// Includes the translation relative to the camera, not the absolute world position; it is
		/// rebuilt on every CalculateWorldMatrix call.
		/// </summary>
		internal Matrix WorldBaseMatrix; // GO -> World Position / Rotation
		internal Matrix WorldScale { get; set; }
		internal Matrix WorldRotation { get; set; }
		protected DVector3 WorldUp { get; set; }
		internal Matrix RotationBaseMatrix { get; private set; }

		internal bool ShowBounding { get; set; }
		internal MeshBounding GroupBounding { get; set; }
		/// <summary>
		/// Stays null until BuildSkeleton runs inside FinalizeModel.
		/// </summary>
		internal List<ModelBone> GetBones;
		private bool _showSkeleton;
		internal bool ShowSkeleton
		{
			get { return _showSkeleton; }
			set
			{
				// Only a real change of state subscribes or unsubscribes, so setting the same
				// value twice does not register Draw_Skeleton twice.
				if (_showSkeleton != value)
				{
					// The display skeleton is built lazily on first enable and then reused;
					// CreateVisualSkeleton returns true, so the flag becomes true.
					if (value && mVisualSkeleton == null) // Enabled, no Skeleton created
						_showSkeleton = CreateVisualSkeleton();
					else
						_showSkeleton = value;

					if (_showSkeleton)
						DrawIndex_Skele = Manager.Scene.CurrentPlanet.DrawGroup.Subscribe(Draw_Skeleton, Enum_DrawMode.OnTop);
					else
						DrawIndex_Skele = Manager.Scene.CurrentPlanet.DrawGroup.Unsubscribe(DrawIndex_Skele);
				}
			}
		}

		internal int DrawIndex_Model, UpdateIndex;
		private int DrawIndex_Skele;
		internal int DrawIndex_AABB;

		internal PhysicsEntity PhysicsEntity { get; }
		internal bool PhysicsDynamic { get; set; }

		internal DisplaySkeleton mVisualSkeleton;

		internal Dictionary<int, Mod_Base> GetAppliedMods;

		/// <summary>
		/// Incremented for the model or any reference whose callback reports a state other than
		/// Loaded.
		/// </summary>
		internal int LoadErrors { get; private set; }

		internal BaseModel(Guid ModelAssetID) : this(ModelAssetID, string.Empty, null) { }
		internal BaseModel(Guid ModelAssetID, Asset_Model editedAsset) : this(ModelAssetID, string.Empty, editedAsset) { }
		internal BaseModel(Guid ModelAssetID, string strLoadPath) : this(ModelAssetID, strLoadPath, null) { }
		/// <summary>
		/// With an edited asset the model callback runs immediately with null arguments, which
		/// works because AssetCallBack_Model never reads its argument.
		/// </summary>
		internal BaseModel(Guid ModelAssetID, string strLoadPath, Asset_Model editedAsset)
		{
			this.CachePath = strLoadPath;
			GetMeshList = new List<BaseMesh>();
			GroupBounding = new MeshBounding();

			GetAppliedMods = new Dictionary<int, Mod_Base>();

			WorldUp = DVector3.Up;
			WorldScale = Matrix.CreateScale(1f);
			RotationBaseMatrix = Matrix.CreateRotationY(0);
			WorldRotation = RotationBaseMatrix;

			PhysicsEntity = new PhysicsEntity();

			if (editedAsset != null)
			{
				Asset_Model = editedAsset;
				AssetCallBack_Model(null);
			}
			else
				Asset_Model = Manager.Assets.GetAsset<Asset_Model>(ModelAssetID, AssetCallBack_Model, CachePath);
		}

		/// <summary>
		/// Creates a BaseMesh per asset mesh and requests geometry and material for every part. A
		/// model that is loaded but has no meshes throws instead of finishing.
		/// </summary>
		private void AssetCallBack_Model(BaseTaskEventArgs e)
		{
			if (Asset_Model.GetState == Enum_AssetState.Loaded)
			{
				if (Asset_Model.GetMeshes.Count > 0)
				{
					foreach (var aMesh in Asset_Model.GetMeshes)
					{
						// Two pending loads per part, geometry and material; textures are counted
						// later, as their materials arrive.
						AssetsWaiting += aMesh.GetParts.Count * 2;
						var nMesh = new BaseMesh(aMesh, this);
						GetMeshList.Add(nMesh);

						foreach (var aPart in nMesh.GetParts)
						{
							aPart.AssetGeometry = Manager.Assets.GetAsset<Asset_Geometry>(aPart.GeometryRef, AssetCallBack_References, CachePath);
							aPart.AssetMaterial = Manager.Assets.GetAsset<Asset_Material>(aPart.MaterialRef, AssetCallBack_References, CachePath);
						}
					}
				}
				else
					throw new Exception("Attempted to load a model with no mesh sub assets!");
			}
			else
				LoadErrors++;
		}

		private void AssetCallBack_References(BaseTaskEventArgs e)
		{
			// The loaded asset comes back through the task's RequestObject; a non-Loaded state
			// only counts an error.
			var ia = e.RequestObject as IAssetBase;
			if (ia.GetState == Enum_AssetState.Loaded)
			{
				AssetsWaiting--;

				// Handling for loading materials which are not available at load time, to load their texture
				if (ia.GetAssetType == Enum_AssetType.Material)
					foreach (var iMesh in GetMeshList)
						foreach (var iPart in iMesh.GetParts)
							if (iPart.MaterialRef == e.TaskID)
							{
								iPart.AssetTexture = Manager.Assets.GetAsset<Asset_Texture>(iPart.AssetMaterial.TextureRef, AssetCallBack_References, CachePath);
								AssetsWaiting++;
							}

				// Reaching zero finalizes. A failed reference is never decremented, so the model
				// then stays unfinalized.
				if (AssetsWaiting == 0)
					FinalizeModel();
			}
			else
				LoadErrors++;
		}

		/// <summary>
		/// Order matters: bones are built before the animation controller, bounds decide whether
		/// any part is skinned, and GeometryLoaded is set before Update_AxisBounding, which
		/// otherwise returns immediately.
		/// </summary>
		protected virtual void FinalizeModel()
		{
			var shaStatic = Manager.Assets.GetAsset<Asset_Shader>(Manager.Assets.GetDefaultID.sha_model_static);
			var shaSkinned = Manager.Assets.GetAsset<Asset_Shader>(Manager.Assets.GetDefaultID.sha_model_skinned);

			foreach (var iMesh in GetMeshList)
			{
				foreach (var iPart in iMesh.GetParts)
				{
					// Each part gets its own clone of the shared shader effect, so the per-part
					// lighting set by InitShader does not leak between parts.
					iPart.Buffers = Manager.Scene.RequestBuffer(iPart.AssetGeometry, iPart.AssetMeshPart.UV_Offset, iPart.AssetMeshPart.UV_Scale);
					if (iPart.AssetGeometry.Skinned)
						iPart.PartEffect = new BaseEffect(shaSkinned.GetEffect.Clone(), true);
					else
						iPart.PartEffect = new BaseEffect(shaStatic.GetEffect.Clone(), false);
				}
			}

			BuildSkeleton();

			bool HasSkinnedParts = CalculateBoundingBox();

			if (HasSkinnedParts) mAnimation = new ControllerAnimation(this);

			var mxLightAmb = Manager.Scene.CurrentPlanet.Con_Atmos.Light_AmbientAbs;
			var mxLightDif = Manager.Scene.CurrentPlanet.Con_Atmos.Light_DiffuseAbs;
			var mxLightDir = Manager.Scene.CurrentPlanet.Con_Atmos.Light_DiffuseDirection;

			foreach (var iGroup in GetMeshList)
				foreach (var iPart in iGroup.GetParts)
					iPart.InitShader(mxLightAmb, mxLightDif, mxLightDir);

			GeometryLoaded = true;
			Update_AxisBounding();

			Controller_ModelMods.ApplyInitialModifiers(this);
		}
		#region Model Details
		/// <summary>
		/// FindBone only searches bones already added, so a parent must come before its children in
		/// the asset's bone list; otherwise the child is treated as a root. Baking then starts from
		/// each root.
		/// </summary>
		private void BuildSkeleton()
		{
			GetBones = new List<ModelBone>();
			foreach (var iBone in Asset_Model.GetBones)
				GetBones.Add(new ModelBone(iBone, FindBone(iBone.bone_parent)));
			foreach (var iBone in GetBones)
				if (iBone.IsRoot) iBone.BakeSkeleton();
		}

		/// <summary>
		/// Builds each mesh's box in mesh-local space, then the group box from those boxes moved by
		/// MeshOffset. It reports whether any part uses skinned geometry.
		/// </summary>
		protected bool CalculateBoundingBox()
		{
			bool HasSkinnedParts = false;

			GroupBounding.ClearBounding();
			foreach (var iMesh in GetMeshList)
			{
				iMesh.PartBounding.ClearBounding();
				foreach (var iPart in iMesh.GetParts)
				{
					iMesh.PartBounding.ExpandBounding(iPart.AssetGeometry, Matrix.Identity);
					if (iPart.AssetGeometry.Skinned)
						HasSkinnedParts = true;
				}
				iMesh.PartBounding.CreateBoundingBox(Color.Aquamarine);

				// Expand by only the 8 corners of BoundBox, should be faster than all components!
				for (int i = 0; i < 8; i++)
					GroupBounding.ExpandBounding(Vector3.Transform(iMesh.PartBounding.BoundingCorners[i], iMesh.MeshOffset));
			}
			GroupBounding.CreateBoundingBox(Color.Yellow);

			return HasSkinnedParts;
		}

		/// <summary>
		/// Draws from the most recent animation clip when one exists, otherwise from the bind-pose
		/// bones.
		/// </summary>
		private bool CreateVisualSkeleton()
		{
			AnimationClip lastClip = null;
			if (mAnimation != null)
				lastClip = mAnimation.GetLastAnimation();

			mVisualSkeleton = new DisplaySkeleton();

			if (lastClip != null)
				mVisualSkeleton.BuildSkeleton(lastClip);
			else
				mVisualSkeleton.BuildSkeleton(GetBones.ToArray());
			return true;
		}
		#endregion
		#region Drawing and updating

		/// <summary>
		/// Advances the animation and the visible skeleton once geometry is ready; non-skinned
		/// models have no controller.
		/// </summary>
		internal virtual void Update(GameTime gTime)
		{
			if (!GeometryLoaded) return;

			if (mAnimation != null)
				mAnimation.Update(gTime);

			if (_showSkeleton) mVisualSkeleton.Update();
		}

		/// <summary>
		/// Up is the unit vector from the planet centre to the model. For example, planet at origin
		/// and model at (0,10,0) gives up (0,1,0). A model exactly at the zero position falls back
		/// to DVector3.Up.
		/// </summary>
		private void Update_BaseRotation()
		{
			var SelfVector = mWorldPosition - Manager.Scene.CurrentPlanet.PositionS;
			if (mWorldPosition != DVector3.Zero)
				WorldUp = DVector3.Normalize(SelfVector);
			else
				WorldUp = DVector3.Up;
			RotationBaseMatrix = GalaxyMathHelper.UpdateBaseRotation(RotationBaseMatrix, WorldUp);
		}

		/// <summary>
		/// Rotates and scales each box's original corners and re-encloses them axis-aligned,
		/// without translation. Picking and click boxes add the camera-relative position
		/// afterwards.
		/// </summary>
		internal virtual void Update_AxisBounding(bool ExpectMeshEdit = false)
		{
			if (!GeometryLoaded) return;

			if (ExpectMeshEdit)
				CalculateBoundingBox();

			// XNA row-vector order: scale is applied first, then the model's own rotation, then
			// the planet-up alignment.
			Matrix mxFromAxis = WorldScale * WorldRotation * RotationBaseMatrix;
			foreach (var iMesh in GetMeshList)
				iMesh.PartBounding.UpdateAxisAlignedBounding(iMesh.MeshOffset * mxFromAxis);
			GroupBounding.UpdateAxisAlignedBounding(mxFromAxis);
		}
		#endregion
		#region Mesh Drawing and Mouse Bounding

		/// <summary>
		/// WorldBaseMatrix must be refreshed for this camera before the meshes draw with it.
		/// </summary>
		internal virtual void Draw_Model(CameraData camera)
		{
			CalculateWorldMatrix(camera);

			for (int i = 0; i < GetMeshList.Count; i++)
				GetMeshList[i].Draw(camera);
		}

		/// <summary>
		/// GameObject drawing method for the Pipeline Editor.
		/// </summary>
		internal virtual void Draw_Preview(RenderPreviewMatrices matrices)
		{
			if (!GeometryLoaded) return;

			for (int i = 0; i < GetMeshList.Count; i++)
				GetMeshList[i].Draw(matrices);

			// The preview composes its world matrix with WorldRotation only, leaving out
			// RotationBaseMatrix.
			if (ShowBounding) GroupBounding.DrawBounding_Standard(matrices.WorldMatrix * WorldRotation, matrices.ViewMatrix, matrices.ProjectionMatrix);
			if (_showSkeleton) mVisualSkeleton.DrawSkeleton(matrices.WorldMatrix * WorldRotation, matrices.ViewMatrix, matrices.ProjectionMatrix);
		}

		internal virtual void Draw_Boundings(CameraData camera)
		{
			GroupBounding.DrawBounding_Standard(WorldBaseMatrix, camera.View, camera.Projection);

			for (int i = 0; i < GetMeshList.Count; i++)
				GetMeshList[i].Draw_Boundings(camera);
		}

		internal void Draw_Skeleton(CameraData camera)
		{
			mVisualSkeleton.DrawSkeleton(WorldBaseMatrix, camera.View, camera.Projection);
		}

		internal virtual void Draw_ClickAABB(CameraData camera)
		{
			if (!GeometryLoaded) return;

			// Only a translation is needed, because the click box corners already carry scale and
			// rotation from Update_AxisBounding.
			var mxLocalWorld = Matrix.CreateTranslation((Vector3)(WorldPositionS - camera.PositionS));

			GroupBounding.DrawBounding_ClickBox(mxLocalWorld, camera.View, camera.Projection);

			for (int i = 0; i < GetMeshList.Count; i++)
				GetMeshList[i].Draw_ClickAABB(camera, mxLocalWorld);
		}

		internal void Draw_SelectedTris(CameraData camera)
		{
			for (int i = 0; i < GetMeshList.Count; i++)
				for (int j = 0; j < GetMeshList[i].GetParts.Count; j++)
					GetMeshList[i].GetParts[j].Draw_SelectedTris();
		}

		/// <summary>
		/// Cheap test of the group axis-aligned box shifted to camera-relative space. Only hits
		/// closer than 500 units count, and the hit point is the camera position plus the ray
		/// direction times the distance.
		/// </summary>
		protected virtual bool TestMousePick_Rough(out MousePickResult pickResult, Enum_MousePickType enPickType)
		{
			// Get Camera
			DVector3 cameraPosition = Manager.Cameras.GetCameraData.PositionS;

			// Test centre point to camera position
			DVector3 position = (WorldPositionS - cameraPosition);

			BoundingBox stageBox = GroupBounding.Bounding_AABox;
			stageBox.Min += (Vector3)position;
			stageBox.Max += (Vector3)position;

			float? Intersect = Manager.Input.GetMousePicker.IntersectDistance(stageBox);
			if (Intersect.HasValue && Intersect.Value < 500)
			{
				Ray pRay = Manager.Input.GetMousePicker.GetPickRay;
				pickResult = new MousePickResult
				{
					Pick_Distance = Intersect.Value,
					Pick_Location = cameraPosition + (DVector3)(pRay.Direction * Intersect.Value),
					Pick_Axis = Enum_Axis.All,
					Pick_Type = enPickType,
					Pick_Base = this
				};
				return true;
			}

			pickResult = null;
			return false;
		}

		/// <summary>
		/// Refines an existing rough result in place with the nearest triangle's mesh, part, index,
		/// distance and location.
		/// </summary>
		internal bool TestMousePick_Accurate(MousePickResult pickResult)
		{
			Ray pRay = Manager.Input.GetMousePicker.GetPickRay;

			if (MousePick_Full(ref pRay, out float? Intersect, out BaseMesh clMesh, out BaseMeshPart clPart, out int clTri))
			{
				pickResult.Pick_Mesh = clMesh;
				pickResult.Pick_Part = clPart;
				pickResult.Pick_Distance = Intersect.Value;
				pickResult.Pick_Location = Manager.Cameras.GetCameraData.PositionS + (DVector3)(pRay.Direction * pickResult.Pick_Distance);
				pickResult.Pick_Triangle = clTri;
				return true;
			}

			return false;
		}

		/// <summary>
		/// For each mesh whose shifted box the ray hits, transforms every vertex of each part into
		/// camera-relative space and tests each indexed triangle. The closest hit over all meshes
		/// wins; the triangle index is -1 when nothing is hit.
		/// </summary>
		private bool MousePick_Full(ref Ray pRay, out float? Intersec, out BaseMesh clickedMesh, out BaseMeshPart clickedPart, out int clickedTriangle)
		{
			Vector3 v_0, v_1, v_2;

			float? Intersect = null;
			BaseMesh intMesh = null;
			BaseMeshPart intPart = null;
			int intTri = -1;

			Matrix matrixTransform;

			DVector3 Position = WorldPositionS - Manager.Cameras.GetCameraData.PositionS;

			foreach (var iMesh in GetMeshList)
			{
				var sBounding = iMesh.PartBounding.Bounding_AABox;
				sBounding.Min += (Vector3)Position;
				sBounding.Max += (Vector3)Position;

				float? subIntersect = Manager.Input.GetMousePicker.IntersectDistance(sBounding);

				if (subIntersect != null)
				{
					// Uses the WorldBaseMatrix from the last Draw_Model, so the result matches
					// what was last drawn for that camera.
					matrixTransform = iMesh.MeshOffset * WorldBaseMatrix;
					foreach (var iPart in iMesh.GetParts)
					{
						// A fresh transformed copy of the vertices is allocated for every part
						// each time this runs.
						Vector3[] PosTransformed = new Vector3[iPart.AssetGeometry.NumVertices];
						float? vSubIntersect;

						for (int i = 0; i < iPart.AssetGeometry.NumVertices; i++)
						{
							PosTransformed[i] = iPart.AssetGeometry.arrVerts[i].Position;
							Vector3.Transform(ref PosTransformed[i], ref matrixTransform, out PosTransformed[i]);
						}

						vSubIntersect = null;
						for (int i = 0; i < iPart.AssetGeometry.PrimCount; i++)
						{
							// Triangle i uses indices 3i, 3i+1 and 3i+2, for example triangle 2
							// uses entries 6, 7 and 8.
							v_0 = PosTransformed[iPart.AssetGeometry.arrIndices[i * 3]];
							v_1 = PosTransformed[iPart.AssetGeometry.arrIndices[(i * 3) + 1]];
							v_2 = PosTransformed[iPart.AssetGeometry.arrIndices[(i * 3) + 2]];

							MousePicker.RayIntersectsTriangle(ref pRay, ref v_0, ref v_1, ref v_2, out vSubIntersect);

							// Misses, and hits no closer than the current best, are skipped, so
							// ties keep the first triangle found.
							if (vSubIntersect == null || (Intersect != null && vSubIntersect >= Intersect))
								continue;

							Intersect = vSubIntersect;
							intMesh = iMesh;
							intPart = iPart;
							intTri = i;
						}
					}
				}
			}

			Intersec = Intersect;
			clickedMesh = intMesh;
			clickedPart = intPart;
			clickedTriangle = intTri;

			return Intersect != null;
		}

		/// <summary>
		/// The positions are subtracted as DVector3 before conversion to Vector3, so only the small
		/// camera-relative offset reaches the float matrix.
		/// </summary>
		protected virtual void CalculateWorldMatrix(CameraData camera)
		{
			DVector3 RelativePos = WorldPositionS - camera.PositionS;

			WorldBaseMatrix = WorldScale * WorldRotation * RotationBaseMatrix * Matrix.CreateTranslation((Vector3)RelativePos);
		}

		internal Matrix GetMeshWorldMatrix(Matrix meshOffset)
		{
			return meshOffset * WorldBaseMatrix;
		}

		#endregion

		/// <summary>
		/// Linear search by bone index; returns null for a root parent index or a bone not yet
		/// added.
		/// </summary>
		private ModelBone FindBone(int index)
		{
			foreach (var iBone in GetBones)
			{
				if (iBone.BoneIndex == index)
					return iBone;
			}
			return null;
		}

		/// <summary>
		/// Disposes and drops the meshes; the bone and bounding data are left as they are.
		/// </summary>
		public void Dispose()
		{
			for (int i = 0; i < GetMeshList.Count; i++)
				GetMeshList[i].Dispose();
			GetMeshList.Clear();
		}
	}
	#region Supporting Classes / Structs
	/// <summary>
	/// Each model can hold and store different bounding shapes, which it may use
	/// for various tasks, such as mouse detection/picking.
	/// Currently only contains a bounding box
	/// </summary>
	internal class MeshBounding
	{
		/// <summary>
		/// Running accumulators. ClearBounding inverts them so the first expanded point sets both.
		/// </summary>
		private Vector3 Min, Max;
		internal BoundingBox Bounding_Original { get; private set; }
		internal BoundingBox Bounding_AABox { get; private set; }

		internal Vector3[] BoundingCorners;
		internal float BoundingDiagonal { get; set; }

		private VertexPositionColor[] BoundingMesh_Standard, BoundingMesh_ClickTest;
		private static readonly BasicEffect BoundingEffect;
		internal MeshBounding()
		{
			ClearBounding();
		}

		/// <summary>
		/// Twelve edges as index pairs over the corner order of BoundingBox.GetCorners: 0-3 is one
		/// face, 4-7 the opposite face, and the middle row joins them. PrimCount is 24 / 2 = 12
		/// lines. The effect needs the game's graphics device to exist by the first use of this
		/// class.
		/// </summary>
		static MeshBounding()
		{
			BoundingIndices = new short[]{
			 0, 1, 1, 2, 2, 3, 3, 0,
			 0, 4, 1, 5, 2, 6, 3, 7,
			 4, 5, 5, 6, 6, 7, 7, 4  };

			BoundingEffect = new BasicEffect(Program.GameCore.GraphicsDevice);
			BoundingEffect.VertexColorEnabled = true;

			PrimCount = BoundingIndices.Length / 2;
		}

		internal void ClearBounding()
		{
			Min = new Vector3(float.MaxValue);
			Max = new Vector3(float.MinValue);
		}

		/// <summary>
		/// Takes the per-component min and max over all vertices, then transforms both extremes by
		/// partOffset; with Identity, as passed in this file, the box is unchanged.
		/// </summary>
		internal void ExpandBounding(Asset_Geometry sourceGeometry, Matrix partOffset)
		{
			foreach (var iVertex in sourceGeometry.arrVerts)
			{
				Min = Vector3.Min(Min, iVertex.Position);
				Max = Vector3.Max(Max, iVertex.Position);
			}

			Min = Vector3.Transform(Min, partOffset);
			Max = Vector3.Transform(Max, partOffset);
		}

		internal void ExpandBounding(Vector3 pos)
		{
			Min = Vector3.Min(Min, pos);
			Max = Vector3.Max(Max, pos);
		}

		private static readonly short[] BoundingIndices;
		private static readonly int PrimCount;

		/// <summary>
		/// Only called once at Mesh Creation
		/// </summary>
		internal void CreateBoundingBox(Color colour)
		{
			// Length of the box diagonal, for example 2 * sqrt(3) ≈ 3.46 for a box from -1 to 1.
			BoundingDiagonal = Vector3.Distance(Min, Max);

			Bounding_Original = new BoundingBox(Min, Max);
			Bounding_AABox = Bounding_Original;

			BoundingMesh_Standard = new VertexPositionColor[8];
			BoundingMesh_ClickTest = new VertexPositionColor[8];

			// These original corners are never changed later; every axis-aligned update starts
			// again from them.
			BoundingCorners = Bounding_Original.GetCorners();
			for (int i = 0; i < 8; i++)
			{
				BoundingMesh_Standard[i].Position = BoundingCorners[i];
				BoundingMesh_Standard[i].Color = colour;

				// Only the click mesh is later moved to the axis-aligned box; the standard mesh
				// keeps the original corners.
				BoundingMesh_ClickTest[i].Position = BoundingCorners[i];
				BoundingMesh_ClickTest[i].Color = Color.IndianRed;
			}
		}

		/// <summary>
		/// Overwrites the shared Min/Max with the enclosing box of the transformed corners. For
		/// example, a ±1 box turned 45 degrees about Y gets x and z extents of about ±1.414.
		/// </summary>
		internal void UpdateAxisAlignedBounding(Matrix translation)
		{
			ClearBounding();

			for (int i = 0; i < 8; i++)
				ExpandBounding(Vector3.Transform(BoundingCorners[i], translation));

			Bounding_AABox = new BoundingBox(Min, Max);

			Vector3[] _aaBounding = Bounding_AABox.GetCorners();
			for (int i = 0; i < 8; i++)
				BoundingMesh_ClickTest[i].Position = _aaBounding[i];
		}

		/// <summary>
		/// Draws the included mesh bounding box(es) of the caller to the device.
		/// </summary>
		internal void DrawBounding_Standard(Matrix mxWorld, Matrix mxView, Matrix mxProjection)
		{
			BoundingEffect.World = mxWorld;
			BoundingEffect.View = mxView;
			BoundingEffect.Projection = mxProjection;

			foreach (var pass in BoundingEffect.CurrentTechnique.Passes)
			{
				pass.Apply();
				// Draws 8 vertices as 12 line segments through the static index list.
				Program.GameCore.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.LineList, BoundingMesh_Standard, 0, 8, BoundingIndices, 0, PrimCount, VertexPositionColor.VertexDeclaration);
			}
		}

		internal void DrawBounding_ClickBox(Matrix mxWorld, Matrix mxView, Matrix mxProjection)
		{
			BoundingEffect.World = mxWorld;
			BoundingEffect.View = mxView;
			BoundingEffect.Projection = mxProjection;

			foreach (var pass in BoundingEffect.CurrentTechnique.Passes)
			{
				pass.Apply();
				Program.GameCore.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.LineList, BoundingMesh_ClickTest, 0, 8, BoundingIndices, 0, PrimCount, VertexPositionColor.VertexDeclaration);
			}
		}
	}
	/// <summary>
	/// Two bone classes - one for skeletal animation setup, one for visual output of skeleton.
	/// They are filled and converted at model startup, so that each model has both an absolute and relative skeleton.
	/// </summary>
	internal class ModelBone
	{
		/// <summary>
		/// Inverse of the baked absolute bind transform; ComputeAbsoluteTransforms does not change
		/// it.
		/// </summary>
		internal Matrix Transform_Skin;
		internal Matrix Transform_Local;
		internal Matrix Transform_Abs;

		internal ModelBone ParentBone;
		internal List<ModelBone> Children;

		internal int BoneIndex { get; }
		internal string Name { get; set; }
		internal bool IsRoot { get { return ParentBone == null; } }

		internal ModelBone(SubAsset_ModelBone AssetBone, ModelBone parent)
		{
			Children = new List<ModelBone>();

			ParentBone = parent;
			// Registering with the parent here builds the child lists that both recursive passes
			// walk.
			if (ParentBone != null) ParentBone.Children.Add(this);

			BoneIndex = AssetBone.bone_index;
			Name = AssetBone.bone_name;
			Transform_Local = AssetBone.bone_bind;
		}

		/// <summary>
		/// Starts at a root, so each parent's absolute transform is set before its children
		/// multiply by it; local * parent absolute places the bone in model space.
		/// </summary>
		internal void BakeSkeleton()
		{
			if (ParentBone != null)
				Transform_Abs = Transform_Local * ParentBone.Transform_Abs;
			else
				Transform_Abs = Transform_Local;
			Transform_Skin = Matrix.Invert(Transform_Abs);

			foreach (ModelBone iBone in Children)
				iBone.BakeSkeleton();
		}

		/// <summary>
		/// Same top-down walk as BakeSkeleton, but it leaves Transform_Skin at its baked bind-pose
		/// inverse.
		/// </summary>
		internal void ComputeAbsoluteTransforms()
		{
			if (ParentBone != null)
				Transform_Abs = Transform_Local * ParentBone.Transform_Abs;
			else
				Transform_Abs = Transform_Local;

			foreach (ModelBone iBone in Children)
				iBone.ComputeAbsoluteTransforms();
		}
	}
	#endregion
}
