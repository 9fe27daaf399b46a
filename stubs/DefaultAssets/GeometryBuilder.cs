// Stand-in: builds the plain generated geometries of the default asset set.
using System;
using System.Collections.Generic;
using Galaxy.Common.Assets;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace Galaxy.Stubs.DefaultAssets
{
    /// <summary>
    /// Collects vertices and triangles into an Asset_Geometry. Triangles are wound clockwise seen from the side their
    /// normals point to (the viewer culls counter-clockwise faces). Skinned builders tie each vertex wholly to Bone,
    /// an index into the mesh's skeleton subset.
    /// </summary>
    internal class GeometryBuilder
    {
        private readonly bool Skinned;
        private readonly List<IGalaxyVertex> Vertices = new List<IGalaxyVertex>();
        private readonly List<short> Indices = new List<short>();

        internal byte Bone;

        internal GeometryBuilder(bool skinned)
        {
            Skinned = skinned;
        }

        internal int Vertex(Vector3 position, Vector3 normal, Vector2 uv)
        {
            if (Skinned)
            {
                Vertices.Add(new VertexSkinned()
                {
                    Position = position,
                    Normal = normal,
                    TextureCoordinate = uv,
                    BlendIndices = new Byte4(Bone, 0, 0, 0),
                    BlendWeight = new Vector4(1, 0, 0, 0)
                });
            }
            else
            {
                Vertices.Add(new VertexStandard() { Position = position, Normal = normal, TextureCoordinate = uv });
            }
            return Vertices.Count - 1;
        }

        /// <summary>
        /// Adds the triangle wound to face where its vertex normals point; a triangle of no area is left out
        /// </summary>
        internal void Triangle(int a, int b, int c)
        {
            Vector3 pa = Vertices[a].Position, pb = Vertices[b].Position, pc = Vertices[c].Position;
            Vector3 cross = Vector3.Cross(pb - pa, pc - pa);
            if (cross.LengthSquared() < 1e-12f)
            {
                return;
            }
            Vector3 normal = Vertices[a].Normal + Vertices[b].Normal + Vertices[c].Normal;
            if (Vector3.Dot(cross, normal) > 0)
            {
                int swap = b;
                b = c;
                c = swap;
            }
            Indices.Add((short)a);
            Indices.Add((short)b);
            Indices.Add((short)c);
        }

        /// <summary>
        /// A flat polygon (3 or 4 corners in order) facing away from the given point, or towards it when inward
        /// </summary>
        internal void Face(Vector3 centre, bool inward, params Vector3[] corners)
        {
            Vector3 normal = Vector3.Normalize(Vector3.Cross(corners[1] - corners[0], corners[2] - corners[0]));
            Vector3 middle = Vector3.Zero;
            foreach (Vector3 corner in corners)
            {
                middle += corner / corners.Length;
            }
            if ((Vector3.Dot(normal, middle - centre) < 0) != inward)
            {
                normal = -normal;
            }

            Vector2[] uvs = corners.Length == 4
                ? new Vector2[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) }
                : new Vector2[] { new Vector2(0.5f, 0), new Vector2(1, 1), new Vector2(0, 1) };
            int first = Vertices.Count;
            for (int i = 0; i < corners.Length; i++)
            {
                Vertex(corners[i], normal, uvs[i]);
            }
            for (int i = 2; i < corners.Length; i++)
            {
                Triangle(first, first + i - 1, first + i);
            }
        }

        /// <summary>
        /// An axis-aligned box, six flat faces
        /// </summary>
        internal void Box(Vector3 centre, Vector3 size, bool inward)
        {
            Vector3 h = size / 2;
            Vector3[] c = new Vector3[8];
            for (int i = 0; i < 8; i++)
            {
                c[i] = centre + new Vector3((i & 1) == 0 ? -h.X : h.X, (i & 2) == 0 ? -h.Y : h.Y, (i & 4) == 0 ? -h.Z : h.Z);
            }
            Face(centre, inward, c[0], c[2], c[6], c[4]);     // -X
            Face(centre, inward, c[1], c[3], c[7], c[5]);     // +X
            Face(centre, inward, c[0], c[1], c[5], c[4]);     // -Y
            Face(centre, inward, c[2], c[3], c[7], c[6]);     // +Y
            Face(centre, inward, c[0], c[1], c[3], c[2]);     // -Z
            Face(centre, inward, c[4], c[5], c[7], c[6]);     // +Z
        }

        internal Asset_Geometry ToGeometry(Guid assetID)
        {
            Asset_Geometry geometry = new Asset_Geometry(assetID)
            {
                arrVerts = Vertices.ToArray(),
                arrIndices = Indices.ToArray(),
                PrimCount = Indices.Count / 3
            };
            geometry.Skinned = Skinned;
            return geometry;
        }
    }
}
