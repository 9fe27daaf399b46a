/*
 * Draws six small cube handles around an edit selection and tests which one a mouse ray hits.
 * BuildBox loads the default cube geometry, a blank texture and the static-model shader and
 * requests a GPU buffer, so it must run before Draw_ScaleBoxes. Each draw recomputes every
 * handle's world matrix and writes it into the selection's MxSBoxWorld array. TestMousePick reads
 * that array back, so picking reflects the most recent draw. Dispose returns the requested buffer
 * to the scene.
 */
using System;
using Galaxy.Common.Assets;
using Galaxy.Common.Utils;
using Galaxy.Viewer.Cameras;
using Galaxy.Viewer.Input;
using Galaxy.Viewer.Mesh;
using Galaxy.Viewer.Scene;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Galaxy.Viewer.Building
{
    internal class DragOverlay_Scale : IDisposable
    {
        private Asset_Geometry AssetGeometry;
        private Asset_Texture AssetTexture;
        private Asset_Shader AssetShader;
        private BaseEffect DrawEffect;
        private GalaxyBufferSet Buffers;

        /// <summary>
        /// Ambient colour for the handles: Wheat at 80% brightness, so they still read as lit on
        /// their dark sides.
        /// </summary>
        private Vector4 AmbientAbs;

        /// <summary>
        /// Size passed to CalculateThalesScale together with the camera-space position to get the
        /// handles' scale factor.
        /// </summary>
        private readonly float BoxSize;

        internal DragOverlay_Scale()
        {
            this.AmbientAbs = Color.Wheat.ToVector4() * 0.8f;

            this.BoxSize = 90;
        }

        internal void BuildBox()
        {
            this.AssetGeometry = Manager.Assets.GetAsset<Asset_Geometry>(Manager.Assets.GetDefaultID.geo_cube);
            this.AssetTexture = Manager.Assets.GetAsset<Asset_Texture>(Manager.Assets.GetDefaultID.tex_blank);
            this.AssetShader = Manager.Assets.GetAsset<Asset_Shader>(Manager.Assets.GetDefaultID.sha_model_static);

            // The effect is built from a clone of the shared shader effect, so setting World, View
            // and texture here leaves other users of that shader untouched. Lighting is copied
            // from the current planet's atmosphere once, at build time.
            this.DrawEffect = new BaseEffect((Effect)this.AssetShader.GetEffect.Clone(), false)
            {
                Texture = this.AssetTexture.GetTexture,
                AmbientIn = this.AmbientAbs,
                DiffuseDirection = Manager.Scene.CurrentPlanet.Con_Atmos.Light_DiffuseDirection,
                DiffuseIn = Manager.Scene.CurrentPlanet.Con_Atmos.Light_DiffuseAbs
            };

            // The buffer returned here is released in Dispose.
            this.Buffers = Manager.Scene.RequestBuffer(this.AssetGeometry, Vector2.Zero, Vector2.One);
        }


        internal void Draw_ScaleBoxes(CameraData camera, Vector3 camSpacePos, Controller_EditSelection selection)
        {
            // Only the rotation of the overlay matrix is kept; translation and scale are
            // discarded.
            selection.OverlayMatrix.Decompose(out Vector3 _, out Quaternion quatBox, out Vector3 _);
            // For a pure rotation the inverse transpose equals the rotation itself. It depends
            // only on the overlay's rotation, so it is computed once and shared by all six
            // handles.
            Matrix mxRotationInverse = Matrix.Transpose(Matrix.Invert(Matrix.CreateFromQuaternion(quatBox)));
            // The scale is stored on the selection as well as used here, and it depends on the
            // camera-space position.
            selection.MxBoxScale = Matrix.CreateScale(GalaxyMathHelper.CalculateThalesScale(camSpacePos, this.BoxSize));

            this.DrawEffect.View = camera.View;
            this.DrawEffect.Projection = camera.Projection;

            Program.GameCore.GraphicsDevice.Indices = this.Buffers.Indices;
            Program.GameCore.GraphicsDevice.SetVertexBuffer(this.Buffers.Vertices);

            // Six handles, one per entry of SBoxPosArray; GetAxis maps each index to its axis.
            for (int i = 0; i < 6; i++)
            {
                // XNA uses row vectors, so the cube is scaled first, then moved to its offset,
                // then carried by the overlay transform. The offset is therefore not multiplied by
                // the handle scale, but it is affected by any scale in OverlayMatrix.
                selection.MxSBoxWorld[i] =
                    selection.MxBoxScale *
                    Matrix.CreateTranslation(selection.SBoxPosArray[i]) *
                        selection.OverlayMatrix;

                this.DrawEffect.World = selection.MxSBoxWorld[i];
                this.DrawEffect.WorldInverse = mxRotationInverse;

                foreach (EffectPass pass in this.DrawEffect.Effect.CurrentTechnique.Passes)
                {
                    pass.Apply();
                    Program.GameCore.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, this.AssetGeometry.PrimCount);
                }
            }
        }

        internal Enum_Axis TestMousePick(ref Ray pRay, Controller_EditSelection selection, out float? intersect)
        {
            Enum_Axis hit = Enum_Axis.None;
            intersect = null;

            // Keeps the nearest hit across all six handles. For example, hits at 12.0 on handle 1
            // and 8.5 on handle 4 return handle 4's axis with intersect 8.5. If nothing is hit,
            // the method returns None and intersect stays null.
            for (int i = 0; i < 6; i++)
            {
                Matrix mxWorld = selection.MxSBoxWorld[i];
                float? _intersect = TestAxisBox(mxWorld, ref pRay);

                if (_intersect.HasValue)
                {
                    if (intersect.HasValue != true || _intersect.Value < intersect.Value)
                    {
                        intersect = _intersect;
                        hit = Controller_EditSelection.GetAxis(i);
                    }
                }
            }
            return hit;
        }

        /// <summary>
        /// Moves the cube's vertices into world space on every call, then returns the distance of
        /// the first triangle, in index order, that the ray crosses. Returns null if no triangle is
        /// hit.
        /// </summary>
        private float? TestAxisBox(Matrix mxWorld, ref Ray pRay)
        {
            Vector3[] positions = new Vector3[this.AssetGeometry.arrVerts.Length];
            for (int i = 0; i < positions.Length; i++)
            {
                positions[i] = this.AssetGeometry.arrVerts[i].Position;
                Vector3.Transform(ref positions[i], ref mxWorld, out positions[i]);
            }
            for (int tri = 0; tri < this.AssetGeometry.PrimCount; ++tri)
            {
                Vector3 v1 = positions[this.AssetGeometry.arrIndices[(tri * 3)]];
                Vector3 v2 = positions[this.AssetGeometry.arrIndices[(tri * 3) + 1]];
                Vector3 v3 = positions[this.AssetGeometry.arrIndices[(tri * 3) + 2]];

                MousePicker.RayIntersectsTriangle(ref pRay, ref v1, ref v2, ref v3, out float? intersect);

                if (intersect.HasValue)
                {
                    return intersect;
                }
            }
            return null;
        }

        public void Dispose()
        {
            Manager.Scene.ReleaseBuffer(this.Buffers);
        }
    }
}
