using System;
using Galaxy.Common.Utils;
using Microsoft.Xna.Framework;

namespace Galaxy.Common.Assets
{
    /// <summary>
    /// The vertices and triangle indices of one mesh part
    /// </summary>
    public class Asset_Geometry : Asset_Base
    {
        public const ushort CurrentFormat = 1;

        public IGalaxyVertex[] arrVerts { get; set; }
        public short[] arrIndices { get; set; }
        public int PrimCount { get; set; }

        public int NumVertices
        {
            get { return arrVerts == null ? 0 : arrVerts.Length; }
        }

        public int NumIndices
        {
            get { return arrIndices == null ? 0 : arrIndices.Length; }
        }

        /// <summary>
        /// True when the vertices are VertexSkinned
        /// </summary>
        public bool Skinned
        {
            get { return GetFlag((byte)Flags_Geometry.Skinned); }
            set { SetFlag((byte)Flags_Geometry.Skinned, value); }
        }

        public Asset_Geometry(Guid assetID) : base(assetID, Enum_AssetType.Geometry)
        {
            arrVerts = new IGalaxyVertex[0];
            arrIndices = new short[0];
        }

        /// <summary>
        /// Sets each vertex normal to the normalised sum of the normals of the triangles using it
        /// </summary>
        public static void RecalculateNormals(Asset_Geometry geometry)
        {
            Vector3[] normals = new Vector3[geometry.NumVertices];
            for (int i = 0; i + 2 < geometry.NumIndices; i += 3)
            {
                int a = geometry.arrIndices[i], b = geometry.arrIndices[i + 1], c = geometry.arrIndices[i + 2];
                // clockwise triangles face the viewer, as the viewer's polygon editor computes them
                Vector3 face = Vector3.Cross(geometry.arrVerts[a].Position - geometry.arrVerts[c].Position,
                    geometry.arrVerts[a].Position - geometry.arrVerts[b].Position);
                normals[a] += face;
                normals[b] += face;
                normals[c] += face;
            }
            for (int i = 0; i < normals.Length; i++)
            {
                if (normals[i] != Vector3.Zero)
                {
                    normals[i].Normalize();
                }
                IGalaxyVertex vertex = geometry.arrVerts[i];
                vertex.Normal = normals[i];
                geometry.arrVerts[i] = vertex;
            }
        }
    }
}
