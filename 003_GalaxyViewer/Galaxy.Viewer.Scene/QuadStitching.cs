namespace Galaxy.Viewer.Scene
{
    using System.Collections.Generic;
    /// <summary>
    /// Builds one index array per distinct stitch rule set and caches it, relying on
    /// QuadStitchRules equality as the key.
    /// </summary>
    internal class QuadStitching
    {

        private static readonly Dictionary<QuadStitchRules, short[]> IndicesSets;
        private static QuadStitchRules _noStitchRules = new QuadStitchRules();

        static QuadStitching()
        {
            IndicesSets = new Dictionary<QuadStitchRules, short[]>();
            IndicesSets.Add(_noStitchRules, GenerateIndices(_noStitchRules));
        }
        
        /// <summary>
        /// Every cached array has this length. Arrays are sized for the full grid, so triangles
        /// skipped by stitching leave trailing zeros that form degenerate triangles on vertex 0.
        /// </summary>
        internal static int IndexCount()
        {
            return IndicesSets[_noStitchRules].Length;
        }
        internal static short[] GetIndices(QuadStitchRules StitchRules)
        {
            if (!IndicesSets.ContainsKey(StitchRules))
                IndicesSets.Add(StitchRules, GenerateIndices(StitchRules));

            return IndicesSets[StitchRules];
        }

        internal void UpdateNodeStitch(QuadMesh obQMesh, QuadStitchRules StitchRules)
        {
            obQMesh.UpdateIndices(GetIndices(StitchRules));
        }
        private static short[] GenerateIndices(QuadStitchRules StitchRules)
        {
            // Zig Zag Winding From Top-Left to Bottom-Right, and From Left to Right
            bool stLocation = false;
            // Two triangles per cell. For example, a grid of 5 gives 4 * 4 * 6 = 96 indices. Short
            // indices cap the grid at 181 vertices per side.
            short[] toRet = new short[(QuadMesh.MeshGridSize - 1) * (QuadMesh.MeshGridSize - 1) * 6];
            int iPos = 0;
            // Index of the last cell row and column.
            var maxPos = QuadMesh.MeshGridSize - 2;
            for (short row = 0; row < QuadMesh.MeshGridSize - 1; row++)
            {
                for (short col = 0; col < QuadMesh.MeshGridSize - 1; col++)
                {
                    short stw = (short)((row * QuadMesh.MeshGridSize) + col); //Start Vertex
                    short sae = (short)((row + 1) * QuadMesh.MeshGridSize + col);
                    short swe = (short)(row * QuadMesh.MeshGridSize + (col + 1));
                    short ste = (short)((row + 1) * QuadMesh.MeshGridSize + (col + 1));


                    // Cells alternate diagonals. The per-row flip makes rows start on alternate
                    // diagonals when the cell count per row is even.
                    if (!stLocation) //Down Left Triangle (Flip Stitching Rules)
                    {
                        #region South Stitching

                        if (StitchRules.s_south)
                        {
                            if (row == maxPos)
                            {
                                // Against a coarser south neighbour, this triangle spans two fine
                                // cells to match the coarse edge. The adjacent cell then skips its
                                // matching triangle in the else branch.
                                sae -= 1; // move neighbour vertex over west by one block
                            }
                        }
                        if (StitchRules.s_west)
                        {
                            if (col == 0)
                            {
                                sae += (QuadMesh.MeshGridSize); // move neighbour vertex south by one block
                            }
                        }
                        #endregion

                        // draw triangle
                        toRet[iPos++] = stw;  // Top-Left
                        toRet[iPos++] = ste;  // Bottom-Right
                        toRet[iPos++] = sae;  // Bottom-Left
                    
                        #region North Stitching

                        if (StitchRules.s_north)
                        {
                            if (row == 0)
                            {
                                // "x" is row
                                swe += 1; // move neighbour vertex over east by one block
                            }
                        }
                        if (StitchRules.s_east)
                        {
                            if (col == maxPos)
                            {
                                // "y" is col
                                swe -= (QuadMesh.MeshGridSize); // move neighbour vertex north by one block
                            }
                        }
                        #endregion
                        toRet[iPos++] = swe;  // Top-Right
                        toRet[iPos++] = ste;  // Bottom-Right
                        toRet[iPos++] = stw;  // Top-Left
                    }
                    else //Up Right Triangle
                    {
                        // We Need To Make Sure That our "Center" blocks aren't Stitched, so we choose not to.
                        if (!(StitchRules.s_south && row == maxPos)
                            && !(StitchRules.s_east && col == maxPos))
                        {
                            // These two triangles are skipped on stitched edges because the
                            // neighbouring cell's widened triangle already covers that area.
                            toRet[iPos++] = swe;  // Top-Right
                            toRet[iPos++] = ste;  // Bottom-Right
                            toRet[iPos++] = sae;  // Bottom-Left
                        }
                        
                        // We Need To Make Sure That our "Center" blocks aren't Stitched, so we choose not to.
                        if (!(StitchRules.s_north && row == 0)
                            && !(StitchRules.s_west && col == 0))
                        {
                            toRet[iPos++] = swe;  // Top-Right
                            toRet[iPos++] = sae;  // Bottom-Left
                            toRet[iPos++] = stw;  // Top-Left
                        }

                    }
                    stLocation = !stLocation; // Flip Location for Down-Left / Up-Right Triangle Method/ Eg "Zig Zag"
                }
                stLocation = !stLocation;
            }
            return toRet;
        }
    }
}
