/*
 * Counters that QuadNode.Debug_Report fills over a quad tree, with per-level counts kept only for
 * levels 0 to 4.
 */
namespace Galaxy.Viewer.Scene
{
    internal class QuadNodeReport
    {
        #region Properties
        internal int Nodes_Total;
        internal int Nodes_WithMesh;
        internal int Nodes_WithOutMesh;
        internal int Nodes_WithChildAndMesh;
        internal int[] ZoneLevelCount;
        #endregion

        #region Constructor
        internal QuadNodeReport()
        {
            ZoneLevelCount = new int[5];
        }
        #endregion
    }
}
