/*
 * Wraps one XNA ModelMesh during import and builds its SubAsset_ModelMesh. ReadAllParts turns each
 * XNA mesh part into an ImportData_MeshPart and must run first, since FixBlendIndices and
 * GenerateCleanVertexArray both walk GetImportedParts. FixBlendIndices compacts per-vertex bone
 * indices into a local palette. GenerateCleanVertexArray recentres and measures non-avatar
 * geometry across all parts before each part normalises and compacts itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galaxy.Common.Assets.Imports;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using XnaVector4 = Microsoft.Xna.Framework.Vector4;
using Galaxy.Common.Utils;

namespace Galaxy.Common.Assets.Imports
{
    internal class ImportData_Mesh
    {
        internal ModelMesh XNA_Mesh;
        internal SubAsset_ModelMesh GalaxyMesh;
        internal List<ImportData_MeshPart> GetImportedParts;
        internal int SkinnedParts;
        internal Matrix ScaleFactor;
        internal Vector3 NewOffset;

        internal ImportData_Mesh(int MeshIndex, ModelMesh xnaMesh)
        {
            XNA_Mesh = xnaMesh;
            GetImportedParts = new List<ImportData_MeshPart>();
            // Convert.ToInt16 throws OverflowException if the parent bone index is outside short
            // range.
            GalaxyMesh = new SubAsset_ModelMesh(MeshIndex, Convert.ToInt16(xnaMesh.ParentBone.Index));
        }

        /// <summary>
        /// partCounter numbers parts across meshes: the caller passes the next free number and gets
        /// back the one after this mesh's last part, so passing 5 into a mesh with 3 parts returns
        /// 8.
        /// </summary>
        internal int ReadAllParts(int partCounter, DebugLogger logger)
        {
            foreach (var meshPart in XNA_Mesh.MeshParts)
            {
                ImportData_MeshPart part = new ImportData_MeshPart(partCounter, meshPart, logger);
                GalaxyMesh.GetParts.Add(part.SubAssetPart);
                GetImportedParts.Add(part);
                if (part.AssetGeometry.Skinned)
                {
                    SkinnedParts++;
                }
                partCounter++;
            }

            return partCounter;
        }

        /// <summary>
        /// The keys of Blends are new compact indices and its values are original bone indices,
        /// with 0 mapped to 0 up front. A vertex with indices (7,3,7,0) adds 1→7 and 2→3 and is
        /// rewritten as (1,2,1,0), and the palette values end up in SkeletonSubSet.
        /// </summary>
        internal void FixBlendIndices()
        {
            var Blends = new Dictionary<int, int>();
            Blends.Add(0, 0);
            int key = 1;

            foreach (var Part in GetImportedParts)
            {
                if (!Part.AssetGeometry.Skinned)
                {
                    // The first unskinned part ends the method, which leaves later parts unmapped
                    // and SkeletonSubSet unassigned.
                    return; //no point carrying on
                }
                for (int b = 0; b < Part.VertexCount; b++)
                {
                    var blendValues = Part.Data_BlendIndices[b].ToVector4();
                    XnaVector4 blendIndex = new XnaVector4();
                    int toConvert;

                    toConvert = Convert.ToInt32(blendValues.X);
                    int val2 = Convert.ToInt32(blendValues.Y);
                    int val3 = Convert.ToInt32(blendValues.Z);
                    int val4 = Convert.ToInt32(blendValues.W);

                    if (!Blends.ContainsValue(toConvert))
                    {
                        Blends.Add(key, toConvert);
                        key++;
                    }
                    if (!Blends.ContainsValue(val2))
                    {
                        Blends.Add(key, val2);
                        key++;
                    }
                    if (!Blends.ContainsValue(val3))
                    {
                        Blends.Add(key, val3);
                        key++;
                    }
                    if (!Blends.ContainsValue(val4))
                    {
                        Blends.Add(key, val4);
                        key++;
                    }

                    blendIndex.X = GetBlendKeyFromValue(ref Blends, toConvert);
                    blendIndex.Y = GetBlendKeyFromValue(ref Blends, val2);
                    blendIndex.Z = GetBlendKeyFromValue(ref Blends, val3);
                    blendIndex.W = GetBlendKeyFromValue(ref Blends, val4);

                    Part.Data_BlendIndices[b] = new Byte4(blendIndex);
                }
            }

            GalaxyMesh.SkeletonSubSet = Blends.Values.ToList();
        }

        /// <summary>
        /// Non-avatars are moved into model space, recentred on NewOffset, and the size of their
        /// shared extents is stored as ScaleFactor. Avatars skip this, so their parts receive the
        /// seeded bounds, and NewOffset and ScaleFactor keep their previous values.
        /// </summary>
        internal void GenerateCleanVertexArray(bool isAvatar, Matrix meshTransform)
        {
            // The bounds are seeded inverted so that the first vertex compared sets both of them.
            Vector3 exHigh = new Vector3(float.MinValue);
            Vector3 exLow = new Vector3(float.MaxValue);

            if (!isAvatar)
            {
                CentreVectorFinder center = new CentreVectorFinder();
                foreach (var part in GetImportedParts)
                {
                    part.ConvertToModelSpace(center, meshTransform);
                }
                NewOffset = center.CalculateCentre();

                foreach (var part in GetImportedParts)
                {
                    part.GatherExtents(NewOffset, ref exHigh, ref exLow);
                }
                Vector3 range = new Vector3(GalaxyMathHelper.Range(exHigh.X, exLow.X), GalaxyMathHelper.Range(exHigh.Y, exLow.Y), GalaxyMathHelper.Range(exHigh.Z, exLow.Z));
                ScaleFactor = Matrix.CreateScale(range);
            }

            // This runs after every part has widened the bounds, so all parts normalise against
            // one box.
            foreach (var part in GetImportedParts)
            {
                part.GenerateCleanVertexArray(isAvatar, exHigh, exLow);
            }
        }

        /// <summary>
        /// Linear search for the key that holds Value; it returns 0 if no key does.
        /// </summary>
        private static float GetBlendKeyFromValue(ref Dictionary<int, int> d, int Value)
        {
            foreach (var key in d.Keys)
            {
                if (d[key] == Value)
                {
                    return Convert.ToSingle(key);
                }
            }
            return 0f;
        }
    }
}
