/*
 * Holds an editable copy of one mesh part's vertices plus a per-triangle selection, and builds new
 * geometry assets from the edits. The constructor converts the asset's vertices with the part's UV
 * offset and scale into either a standard or a skinned array, chosen by Geometry.Skinned, and
 * marks every triangle unselected. ToggleSelectTriangle rebuilds the selected index lists, and
 * UpdateSelectedVertices moves those vertices and recomputes normals. The Generate_ methods
 * package the result as a new geometry asset: splitting off triangles by selection, flipping
 * selected faces, or saving moved vertices.
 */
using Galaxy.Common.Assets;
using Galaxy.Common.Utils;
using Galaxy.Viewer.Mesh;
using Galaxy.Viewer.Scene;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galaxy.Viewer.Building
{
    internal class Controller_PolygonEdit
    {
        #region Fields
        private readonly Dictionary<int, bool> SelectionData; //Selection state per triangle index
        
        internal readonly Asset_Geometry Geometry;
        internal bool DrawEnabled;
        internal int SelectionCount;

        /// <summary>
        /// Three indices per selected triangle in triangle order, so shared vertices repeat; null
        /// when nothing is selected.
        /// </summary>
        internal short[] IndicesSelected;
        internal VertexStandard[] StandardVerts;
        internal VertexSkinned[] SkinnedVerts;

        /// <summary>
        /// The same indices with duplicates removed, so each selected vertex is moved only once per
        /// update.
        /// </summary>
        private short[] IndicesDistinct;
        #endregion

        #region Constructor
        internal Controller_PolygonEdit(BaseMeshPart part)
        {
            Geometry = part.AssetGeometry;
            SelectionData = new Dictionary<int, bool>(Geometry.PrimCount);
            for (int i = 0; i < Geometry.PrimCount; ++i)
                SelectionData[i] = false;

            if (Geometry.Skinned)
                SkinnedVerts = GalaxyBufferSet.ConvertSkinnedVertices(Geometry.arrVerts, part.AssetMeshPart.UV_Offset, part.AssetMeshPart.UV_Scale);
            else StandardVerts = GalaxyBufferSet.ConvertStandardVertices(Geometry.arrVerts, part.AssetMeshPart.UV_Offset, part.AssetMeshPart.UV_Scale);
        }
        #endregion

        #region Internal Methods
        internal void ToggleSelectTriangle(int triangleIndex)
        {
            // Indices at or past the triangle count are ignored and leave the selection unchanged.
            if (triangleIndex < SelectionData.Count)
            {
                SelectionData[triangleIndex] = !SelectionData[triangleIndex];

                // Both lists are rebuilt from scratch on every toggle by walking all triangles in
                // order. Example: with triangles 0=(0,1,2) and 1=(2,1,3) both selected,
                // IndicesSelected is 0,1,2,2,1,3 and IndicesDistinct is 0,1,2,3.
                List<short> baseIndices = new List<short>(SelectionData.Count);
                SelectionCount = 0;
                for (int i = 0; i < SelectionData.Count; ++i)
                {
                    if (SelectionData[i])
                    {
                        baseIndices.Add(Geometry.arrIndices[(i * 3)]);
                        baseIndices.Add(Geometry.arrIndices[(i * 3) + 1]);
                        baseIndices.Add(Geometry.arrIndices[(i * 3) + 2]);

                        SelectionCount++;
                    }
                }

                DrawEnabled = SelectionCount > 0;
                if (DrawEnabled)
                {
                    IndicesSelected = baseIndices.ToArray();
                    IndicesDistinct = baseIndices.Distinct().ToArray();
                }
                else 
                {
                    IndicesSelected = null;
                    IndicesDistinct = null;
                }
            }
        }

        /// <summary>
        /// Returns a standalone geometry holding the triangles whose selection state equals
        /// forSelected, so calls with true and false split the mesh in two. Vertices come from the
        /// asset's arrVerts, not from the edited copies. Vertices that no kept triangle uses are
        /// dropped, and the rest are renumbered in their original order.
        /// </summary>
        internal Asset_Geometry Generate_BreakSelection(bool forSelected)
        {
            //Create Geometry
            Asset_Geometry newGeo = new Asset_Geometry(Guid.NewGuid());

            //New index array with only the triangles whose selection state equals forSelected
            List<Int16> lstIndices = new List<short>(Geometry.arrIndices.Length);

            for (int i = 0; i < SelectionData.Count; ++i)
                if (SelectionData[i] == forSelected)
                {
                    lstIndices.Add(Geometry.arrIndices[(i * 3)]);
                    lstIndices.Add(Geometry.arrIndices[(i * 3) + 1]);
                    lstIndices.Add(Geometry.arrIndices[(i * 3) + 2]);
                }

            //Create conversion indices dictionary, new index for old vertex via dictionary
            Dictionary<Int16, Int16> dicConversion = new Dictionary<short, short>(Geometry.arrVerts.Length);
            List<IGalaxyVertex> lstVerts = new List<IGalaxyVertex>(Geometry.arrVerts.Length);
            Int16 newIndex = 0;
            // Example: if the kept triangles use old vertices 1, 3 and 4, these become 0, 1 and 2,
            // and a triangle 4,1,3 is rewritten as 2,0,1.
            for (Int16 i = 0; i < Geometry.arrVerts.Length; ++i)
            {
                if (lstIndices.Contains(i))
                {
                    lstVerts.Add(Geometry.arrVerts[i]);
                    dicConversion.Add(i, newIndex);

                    newIndex++;
                }
            }

            //Replace old indices
            for (short i = 0; i < lstIndices.Count; ++i)
                lstIndices[i] = dicConversion[lstIndices[i]];

            //Put new array into geometry asset
            newGeo.arrIndices = lstIndices.ToArray();
            newGeo.arrVerts = lstVerts.ToArray();
            newGeo.PrimCount = lstIndices.Count / 3;
            newGeo.GetState = Enum_AssetState.Unloaded;

            //Copy flags
            newGeo.GetFlags = Geometry.GetFlags;

            return newGeo;
        }

        /// <summary>
        /// Builds a copy in which each selected triangle has its winding reversed (first and last
        /// index swapped), while unselected triangles are copied unchanged; triangle count and
        /// order stay the same.
        /// </summary>
        internal Asset_Geometry Generate_InvertSelection()
        {
            Asset_Geometry newGeo = new Asset_Geometry(Guid.NewGuid());

            List<Int16> lstIndices = new List<short>(Geometry.arrIndices.Length);
            for (int i = 0; i < SelectionData.Count; ++i)
                if (SelectionData[i])
                {
                    lstIndices.Add(Geometry.arrIndices[(i * 3) + 2]);
                    lstIndices.Add(Geometry.arrIndices[(i * 3) + 1]);
                    lstIndices.Add(Geometry.arrIndices[(i * 3)]);
                }
                else
                {
                    lstIndices.Add(Geometry.arrIndices[(i * 3)]);
                    lstIndices.Add(Geometry.arrIndices[(i * 3) + 1]);
                    lstIndices.Add(Geometry.arrIndices[(i * 3) + 2]);
                }


            // Both normal routines read Geometry.arrIndices, so the flipped list is swapped in
            // temporarily and the original is restored afterwards. The recomputed normals remain
            // in this controller's vertex arrays.
            short[] originalIndices = Geometry.arrIndices;
            Geometry.arrIndices = lstIndices.ToArray();
            if (Geometry.Skinned)
            {
                RecalculateNormals_Skinned();
                newGeo.arrVerts = Array.ConvertAll(SkinnedVerts, item => (IGalaxyVertex)item);
            }
            else 
            {
                RecalculateNormals_Standard();
                newGeo.arrVerts = Array.ConvertAll(StandardVerts, item => (IGalaxyVertex)item);
            }

            Geometry.arrIndices = originalIndices;

            //Done
            newGeo.arrIndices = lstIndices.ToArray();
            newGeo.PrimCount = Geometry.PrimCount;
            newGeo.GetFlags = Geometry.GetFlags;
            newGeo.GetState = Enum_AssetState.Unloaded;
            return newGeo;
        }

        /// <summary>
        /// Packages the current edited vertices with a copy of the original indices, keeping the
        /// topology unchanged.
        /// </summary>
        internal Asset_Geometry Generate_ChangedVerts() 
        {
            Asset_Geometry newGeo = new Asset_Geometry(System.Guid.NewGuid()) 
            { 
                PrimCount = Geometry.PrimCount,
                GetFlags = Geometry.GetFlags, 
                GetState = Enum_AssetState.Unloaded,
                arrIndices = Geometry.arrIndices.ToArray()
            };
            if (Geometry.Skinned)
                newGeo.arrVerts = Array.ConvertAll(SkinnedVerts, item => (IGalaxyVertex)item);
            else newGeo.arrVerts = Array.ConvertAll(StandardVerts, item => (IGalaxyVertex)item);
            return newGeo;
        }

        /// <summary>
        /// Adds the offset to each distinct selected vertex, then recomputes normals for the whole
        /// mesh. Expects a selection to exist, because IndicesDistinct is null otherwise.
        /// </summary>
        internal void UpdateSelectedVertices(Vector3 vUpdate) 
        {
            if (Geometry.Skinned)
            {
                foreach (short index in IndicesDistinct)
                    SkinnedVerts[index].Position += vUpdate;

                RecalculateNormals_Skinned();
            }
            else 
            {
                foreach (short index in IndicesDistinct)
                    StandardVerts[index].Position += vUpdate;

                RecalculateNormals_Standard();
            }
        }

        /// <summary>
        /// Adds each triangle's unnormalised cross product onto its three vertices, so larger
        /// triangles weigh more, then normalises the sums. The direction of the cross of (p1-p3)
        /// and (p1-p2) depends on winding, which is why reversed triangles face the other way.
        /// </summary>
        private void RecalculateNormals_Standard()
        {
            Vector3[] arrNormals = new Vector3[StandardVerts.Length];

            for (int i = 0; i < Geometry.PrimCount; ++i)
            {
                int i1 = Geometry.arrIndices[(i * 3)];
                int i2 = Geometry.arrIndices[(i * 3) + 1];
                int i3 = Geometry.arrIndices[(i * 3) + 2];

                Vector3 side1 = StandardVerts[i1].Position - StandardVerts[i3].Position;
                Vector3 side2 = StandardVerts[i1].Position - StandardVerts[i2].Position;
                Vector3 normal = Vector3.Cross(side1, side2);

                arrNormals[i1] += normal;
                arrNormals[i2] += normal;
                arrNormals[i3] += normal;
            }

            for (int i = 0; i < StandardVerts.Length; ++i)
            {
                arrNormals[i].Normalize();
                StandardVerts[i].Normal = arrNormals[i];
            }
        }

        /// <summary>
        /// Same computation as RecalculateNormals_Standard, applied to the skinned vertex array.
        /// </summary>
        private void RecalculateNormals_Skinned()
        {
            Vector3[] arrNormals = new Vector3[SkinnedVerts.Length];

            for (int i = 0; i < Geometry.PrimCount; ++i)
            {
                int i1 = Geometry.arrIndices[(i * 3)];
                int i2 = Geometry.arrIndices[(i * 3) + 1];
                int i3 = Geometry.arrIndices[(i * 3) + 2];

                Vector3 side1 = SkinnedVerts[i1].Position - SkinnedVerts[i3].Position;
                Vector3 side2 = SkinnedVerts[i1].Position - SkinnedVerts[i2].Position;
                Vector3 normal = Vector3.Cross(side1, side2);

                arrNormals[i1] += normal;
                arrNormals[i2] += normal;
                arrNormals[i3] += normal;
            }

            for (int i = 0; i < SkinnedVerts.Length; ++i)
            {
                arrNormals[i].Normalize();
                SkinnedVerts[i].Normal = arrNormals[i];
            }
        }

        /// <summary>
        /// Drops the edited vertex copies and every selection entry; IndicesSelected and
        /// SelectionCount keep their last values.
        /// </summary>
        internal void Clear()
        {
            DrawEnabled = false;
            StandardVerts = null;
            SkinnedVerts = null;
            SelectionData.Clear();
        }
        #endregion
    }
}
