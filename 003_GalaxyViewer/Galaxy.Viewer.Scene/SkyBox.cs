/*
 * Draws the star skybox: the default skybox geometry, textured with the star texture through an
 * unlit BasicEffect, using buffers requested from the scene once in the constructor.
 */
using Galaxy.Common.Assets;
using Galaxy.Viewer.Cameras;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Galaxy.Viewer.Scene
{
	internal class SkyBox
	{
		private readonly Asset_Geometry SkyBoxGeometry;
		private readonly Asset_Texture StarTexture;
		private readonly BasicEffect skyBoxEffect;
		private Matrix Matrix_Scale;
		private readonly GalaxyBufferSet skyBuffer;

		internal SkyBox()
		{
			StarTexture = Manager.Assets.GetAsset<Asset_Texture>(Manager.Assets.GetDefaultID.tex_stars);
			SkyBoxGeometry = Manager.Assets.GetAsset<Asset_Geometry>(Manager.Assets.GetDefaultID.geo_skybox);
			// A scale of 1 is the identity, so the box is drawn at the world origin at its
			// authored size.
			Matrix_Scale = Matrix.CreateScale(1.0f);
			skyBoxEffect = new BasicEffect(Program.GameCore.GraphicsDevice)
			{
				Texture = StarTexture.GetTexture,
				LightingEnabled = false,
				TextureEnabled = true
			};
			skyBuffer = Manager.Scene.RequestBuffer(SkyBoxGeometry, Vector2.Zero, Vector2.One);
		}

		internal void Draw(CameraData camera)
		{
			skyBoxEffect.World = Matrix_Scale;
			skyBoxEffect.View = camera.View;
			skyBoxEffect.Projection = camera.Projection;
			
			Program.GameCore.GraphicsDevice.Indices = skyBuffer.Indices;
			Program.GameCore.GraphicsDevice.SetVertexBuffer(skyBuffer.Vertices);
			// Each pass draws the whole index list as a triangle list of PrimCount triangles.
			foreach (EffectPass pass in skyBoxEffect.CurrentTechnique.Passes)
			{
				pass.Apply();
				Program.GameCore.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, SkyBoxGeometry.PrimCount);
			}
		}
	}
}
