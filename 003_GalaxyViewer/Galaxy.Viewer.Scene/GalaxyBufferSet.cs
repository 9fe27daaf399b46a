/*
 * Holds GPU vertex and index buffers built from a geometry asset. Texture coordinates are
 * rewritten as (uv + offset) * scale while the vertices are converted. The constructor picks the
 * skinned or standard vertex format from the asset and starts RefCount at 1. The index buffer is
 * created separately through CreateIndexBuffer, and DisposeBuffers releases the vertices and,
 * optionally, the indices.
 */
using System;
using Galaxy.Common.Assets;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Galaxy.Viewer.Scene
{
    internal class GalaxyBufferSet
    {
        internal Guid GeometryRef;
        internal Vector2 UV_Offset;
        internal Vector2 UV_Scale;
        /// <summary>
        /// Starts at 1 in the constructor; nothing in this class changes it.
        /// </summary>
        internal int RefCount;

        internal VertexBuffer Vertices;
        internal IndexBuffer Indices;

        public GalaxyBufferSet(Asset_Geometry geometry, Vector2 uvOffset, Vector2 uvScale)
        {
            GeometryRef = geometry.GetAssetID;
            RefCount = 1;

            UV_Offset = uvOffset;
            UV_Scale = uvScale;

            //Setup buffers
            Vertices = new VertexBuffer(Program.GameCore.GraphicsDevice, geometry.Skinned ? VertexSkinned.VDeclaration : VertexStandard.VDeclaration, geometry.arrVerts.Length, BufferUsage.None);

            if (geometry.Skinned)
                Vertices.SetData(ConvertSkinnedVertices(geometry.arrVerts, UV_Offset, UV_Scale));
            else
                Vertices.SetData(ConvertStandardVertices(geometry.arrVerts, UV_Offset, UV_Scale));
        }

        internal static VertexStandard[] ConvertStandardVertices(IGalaxyVertex[] arrVerts, Vector2 uvOffset, Vector2 uvScale)
        {
            var cvt_verts = Array.ConvertAll(arrVerts, item => (VertexStandard)item);

            for (int i = 0; i < arrVerts.Length; i++)
            {
                // The offset is added before scaling: uv (0.5, 0.25), offset (0.5, 0), scale (0.5,
                // 2) gives (1.0, 0.25) * (0.5, 2) = (0.5, 0.5).
                cvt_verts[i].TextureCoordinate = (arrVerts[i].TextureCoordinate + uvOffset) * uvScale;
            }

            return cvt_verts;
        }
        internal static VertexSkinned[] ConvertSkinnedVertices(IGalaxyVertex[] arrVerts, Vector2 uvOffset, Vector2 uvScale)
        {
            var cvt_verts = Array.ConvertAll(arrVerts, item => (VertexSkinned)item);

            for (int i = 0; i < arrVerts.Length; i++)
            {
                cvt_verts[i].TextureCoordinate = (arrVerts[i].TextureCoordinate + uvOffset) * uvScale;
            }

            return cvt_verts;
        }

        internal void CreateIndexBuffer(short[] indices)
        {
            // 16-bit elements match the short array, sized to its length.
            Indices = new IndexBuffer(Program.GameCore.GraphicsDevice, IndexElementSize.SixteenBits, indices.Length, BufferUsage.None);
            Indices.SetData(indices);
        }

        /// <summary>
        /// Release GPU resources
        /// </summary>
        /// <param name="includeIndices">Dispose indices?</param>
        public void DisposeBuffers(bool includeIndices)
        {
            if (Vertices != null)
            {
                Vertices.Dispose();
                Vertices = null;
            }
            // Vertices are always released, indices only on request; both fields are set to null
            // so a repeated call skips buffers already disposed.
            if (includeIndices && Indices != null)
            {
                Indices.Dispose();
                Indices = null;
            }
        }
    }
}
