/*
 * Renders one model into an off-screen target that a GUI image box shows as a preview. SetModel
 * only records the model. Update polls until its geometry has loaded, then ModelReady centres it
 * if asked and frames the camera on its bounding sphere; only after that do rotation and drawing
 * take effect. FocusOnBoundingSphere builds the camera matrices, which are handed to the model's
 * preview draw. Draw must be called while the shared alpha sprite batch is open.
 */
using Galaxy.Common.Assets;
using Galaxy.Common.Utils;
using Galaxy.Viewer.Assets;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.GUI.Controls;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace Galaxy.Viewer.Mesh
{
	internal class RenderPreview
	{
		internal GUI_ImageBox ImageBox { get; private set; }
		private readonly RenderTarget2D RT_Preview;
		private readonly int rt_width;
		private readonly int rt_height;
		private readonly float AspectRatio;
		private Vector3 ModelPosition;
		private bool Model_Centered;
		internal bool Model_Rotate { get; set; }
		private bool Model_PreLoad;
		private bool Model_IsLoaded;
		private float RotationAngle;
		internal float ZoomLevel { get; set; }
		internal BaseModel DisplayModel { get; private set; }

		private Asset_Texture Backdrop_Texture;
		private Rectangle ClipArea;

		private RenderPreviewMatrices Matrices;

		internal RenderPreview(int Width, int Height, int left, int top)
		{
			Backdrop_Texture = null;

			rt_width = Width;
			rt_height = Height;
			ZoomLevel = 1.0f;
			RotationAngle = 0.0f;
			AspectRatio = (float)rt_width / (float)rt_height;
			ClipArea = new Rectangle(0, 0, rt_width, rt_height);

			// Depth24 gives the target a depth buffer for the model pass, which runs with
			// DepthStencilState.Default.
			RT_Preview = new RenderTarget2D(Manager.GUI.GraphicsDevice,	rt_width, rt_height, false,
				Manager.GUI.GraphicsDevice.PresentationParameters.BackBufferFormat, DepthFormat.Depth24);

			ImageBox = new GUI_ImageBox(RT_Preview, new Rectangle(0, 0, Width, Height), true, false);
			ImageBox.SetAnchorDefault(left, top, rt_width, rt_height);

			SetBackdrop();
		}

		internal void SetBackdrop(Asset_Texture aTexture)
		{
			Backdrop_Texture = aTexture;
		}

		internal void SetBackdrop()
		{
			Asset_Texture IOTexture = Manager.Assets.GetAsset<Asset_Texture>(
				Manager.Assets.GetDefaultID.tex_bdrop_import, Manager_Assets.PathData);
			SetBackdrop(IOTexture);
		}

		internal void SetModel(BaseModel aModel, bool center = true)
		{
			DisplayModel = aModel;
			Model_Centered = center;
			// Nothing is positioned yet; Update calls ModelReady once the model reports
			// GeometryLoaded.
			Model_PreLoad = true;
		}

		private void ModelReady()
		{
			ModelPosition = Vector3.Zero;
			FocusOnModel();
			Model_PreLoad = false;
			Model_IsLoaded = true;
		}
		
		internal void FocusOnModel()
		{
			BoundingSphere bounding = BoundingSphere.CreateFromBoundingBox(DisplayModel.GroupBounding.Bounding_AABox);

			if (Model_Centered)
			{
				// Moving the model by its negated centre puts its bounding-sphere centre at the
				// origin, where the camera then aims.
				ModelPosition = Vector3.Negate(bounding.Center);
			}
			DisplayModel.WorldPositionS = (DVector3)ModelPosition;
			FocusOnBoundingSphere(bounding, Vector3.Zero);
		}

		internal bool FocusOnModelMesh(int meshIndex)
		{
			foreach (BaseMesh mesh in DisplayModel.GetMeshList)
			{
				if (meshIndex == mesh.AssetMesh.MeshIndex)
				{
					BoundingSphere bounding = BoundingSphere.CreateFromBoundingBox(mesh.PartBounding.Bounding_AABox);
					// Aims at the mesh centre, offset by where the model was moved. Returns false
					// when no mesh has that MeshIndex, and the camera is left unchanged.
					FocusOnBoundingSphere(bounding, ModelPosition + bounding.Center);
					return true;
				}
			}
			return false;
		}

		private void FocusOnBoundingSphere(BoundingSphere bounding, Vector3 targetPos)
		{
			// This is the distance at which the sphere fits a 45 degree field of view: radius /
			// tan(22.5°), about 2.414 × radius. A radius of 2 gives about 4.83 before ZoomLevel
			// scales it.
			float distFromCam = bounding.Radius / (float)Math.Tan(MathHelper.ToRadians(45.0f) / 2.0f);

			//limit our minimum zoom
			if (distFromCam < 0.2f) { distFromCam = 0.2f; }

			// The camera sits on +Z from the target and looks back at it with +Y up; the
			// projection spans 0.1 to 1000 units.
			Vector3 position = targetPos + new Vector3(0, 0, distFromCam * ZoomLevel);

			Matrices = new RenderPreviewMatrices(
				Matrix.CreateTranslation(ModelPosition),
				Matrix.CreateLookAt(position, targetPos, Vector3.UnitY),
				Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), AspectRatio, 0.1f, 1000.0f)
			);
		}

		internal void Update(GameTime gTime)
		{
			if (Model_PreLoad && DisplayModel.GeometryLoaded == true)
			{
				ModelReady();
				return;
			}

			if (Model_Rotate)
			{
				// 0.0005 rad per millisecond is 0.5 rad per second, so a 16 ms frame adds 0.008
				// rad.
				RotationAngle += 0.0005f * (float)gTime.ElapsedGameTime.TotalMilliseconds;
				SetRotation(RotationAngle);
			}
		}

		internal void SetRotation(float angle)
		{
			if (Model_IsLoaded)
			{
				// WrapAngle keeps the accumulated angle between −π and π. Calls made before the
				// model is loaded are ignored.
				RotationAngle = MathHelper.WrapAngle(angle);
				DisplayModel.WorldRotation = Matrix.CreateFromAxisAngle(Vector3.UnitY, RotationAngle);
			}
		}

		internal void Draw()
		{
			// The GUI batch is ended first so its deferred sprites flush to the current target
			// before the switch. It is begun again with the same settings at the end.
			UIGlobals.SpriteBatchAlpha.End();

			//Set The RenderTarget2D
			Manager.GUI.GraphicsDevice.SetRenderTarget(RT_Preview);
			Manager.GUI.GraphicsDevice.Clear(Color.Black);

			#region Background Backdrop
			if (Backdrop_Texture != null)
			{
				UIGlobals.SpriteBatchAlpha.Begin(SpriteSortMode.Deferred, UIGlobals.Blend_Alpha,
					UIGlobals.Sampler_Point, DepthStencilState.None);
				UIGlobals.SpriteBatchAlpha.Draw(Backdrop_Texture.GetTexture, ClipArea, Color.White);
				UIGlobals.SpriteBatchAlpha.End();
			}
			#endregion

			#region Draw Model
			if (Model_IsLoaded)
			{
				// The backdrop batch runs with depth disabled, so depth, blend and sampler states
				// are set explicitly before the model draws.
				Manager.GUI.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
				Manager.GUI.GraphicsDevice.BlendState = UIGlobals.Blend_Alpha;
				Manager.GUI.GraphicsDevice.SamplerStates[0] = UIGlobals.Sampler_Point;
				DisplayModel.Draw_Preview(Matrices);
			}
			#endregion

			#region Dispose Data
			Manager.GUI.GraphicsDevice.SetRenderTarget(null);

			UIGlobals.SpriteBatchAlpha.Begin(SpriteSortMode.Deferred, UIGlobals.Blend_Alpha,
				UIGlobals.Sampler_Point, DepthStencilState.None);

			#endregion
		}

		internal void UnloadModel()
		{
			// With both flags cleared, Update and Draw skip the model; a later SetModel is needed
			// before anything shows again.
			Model_IsLoaded = false;
			Model_PreLoad = false;
			DisplayModel?.Dispose();
			DisplayModel = null;
		}
	}

	internal class RenderPreviewMatrices
	{
		internal Matrix WorldMatrix;
		internal Matrix ViewMatrix;
		internal Matrix ProjectionMatrix;

		internal RenderPreviewMatrices(Matrix mtxWorld, Matrix mtxView, Matrix mtxProjection)
		{
			WorldMatrix = mtxWorld;
			ViewMatrix = mtxView;
			ProjectionMatrix = mtxProjection;
		}

		/// <summary>
		/// Matrix is a struct, so the copy is independent of the original.
		/// </summary>
		internal static RenderPreviewMatrices Clone(RenderPreviewMatrices original)
		{
			return new RenderPreviewMatrices(original.WorldMatrix, original.ViewMatrix, original.ProjectionMatrix);
		}
	}
}
