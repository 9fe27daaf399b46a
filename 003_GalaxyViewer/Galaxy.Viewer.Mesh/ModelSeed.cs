using System;
using Galaxy.Common.Assets;
using Galaxy.Common.Utils;
using Galaxy.Viewer.Cameras;
using Galaxy.Viewer.Input;
using Galaxy.Viewer.Scene;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Galaxy.Viewer.Mesh
{
	internal class ModelSeed : IDisposable
	{

		private Asset_Geometry AssetGeometry;
		private Asset_Texture AssetTexture;
		private Asset_Shader AssetShader;
		private BaseEffect SeedEffect;
		private GalaxyBufferSet Buffers;
		private readonly Vector4 ColourLoading;
		private readonly Vector4 ColourError;
		private readonly float SeedSize;
		private BoundingSphere SeedBounding;

		internal ModelSeed()
		{
			// Both tints scale alpha too, so Color.Blue becomes (0, 0, 0.9, 0.9).
			ColourLoading = Color.Blue.ToVector4() * 0.9f;
			ColourError = Color.Red.ToVector4() * 0.9f;
			SeedSize = 90.0f;
		}

		internal void BuildSeed()
		{
			AssetGeometry = Manager.Assets.GetAsset<Asset_Geometry>(Manager.Assets.GetDefaultID.geo_sphere);
			AssetTexture = Manager.Assets.GetAsset<Asset_Texture>(Manager.Assets.GetDefaultID.tex_blank);
			AssetShader = Manager.Assets.GetAsset<Asset_Shader>(Manager.Assets.GetDefaultID.sha_model_static);

			// The effect is cloned, so the per-draw World, View, Projection and AmbientIn values
			// set by DrawSeed stay on this copy. Lighting is read from the current planet's
			// atmosphere at build time.
			SeedEffect = new BaseEffect(AssetShader.GetEffect.Clone(), false)
			{
				Texture = AssetTexture.GetTexture,
				DiffuseDirection = Manager.Scene.CurrentPlanet.Con_Atmos.Light_DiffuseDirection,
				DiffuseIn = Manager.Scene.CurrentPlanet.Con_Atmos.Light_DiffuseAbs
			};
			Buffers = Manager.Scene.RequestBuffer(AssetGeometry, Vector2.Zero, Vector2.One);
		}

		internal void DrawSeed(CameraData camera, Matrix mxWorld, Vector3 positionCS, bool isError)
		{
			// The unit sphere is scaled by CalculateThalesScale of its camera-space position and
			// SeedSize, then placed by mxWorld.
			SeedEffect.World = Matrix.CreateScale(GalaxyMathHelper.CalculateThalesScale(positionCS, SeedSize)) * mxWorld;
			SeedEffect.View = camera.View;
			SeedEffect.Projection = camera.Projection;
			SeedEffect.AmbientIn = isError ? ColourError : ColourLoading;

			Program.GameCore.GraphicsDevice.Indices = Buffers.Indices;
			Program.GameCore.GraphicsDevice.SetVertexBuffer(Buffers.Vertices);
			foreach (EffectPass pass in SeedEffect.Effect.CurrentTechnique.Passes)
			{
				pass.Apply();
				Program.GameCore.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, AssetGeometry.PrimCount);
			}
		}

		internal bool TestMousePick(DVector3 positionS, out MousePickResult pickResult)
		{
			Ray mouseRay = Manager.Input.GetMousePicker.GetPickRay;
			DVector3 positionA = Manager.Cameras.GetCameraData.PositionS;
			DVector3 relPos = positionS - positionA;

			// Seed position relative to the camera, narrowed to single precision; the radius comes
			// from the same helper and SeedSize that DrawSeed uses.
			SeedBounding = new BoundingSphere((Vector3)relPos, GalaxyMathHelper.CalculateThalesScale((Vector3)relPos, SeedSize));
			float? rayDistance = SeedBounding.Intersects(mouseRay);

			if (rayDistance != null)
			{
				// The hit location is the camera position plus the ray direction times the hit
				// distance. On a miss, pickResult is null and false is returned.
				pickResult = new MousePickResult
				{
					Pick_Distance = (float)rayDistance,
					Pick_Location = Manager.Cameras.GetCameraData.PositionS + (DVector3)(mouseRay.Direction * (float)rayDistance),
					Pick_Type = Enum_MousePickType.PickModelSeed
				};

				return true;
			}
			pickResult = null;
			return false;
		}

		public void Dispose()
		{
			Manager.Scene.ReleaseBuffer(Buffers);
		}
	}
}
