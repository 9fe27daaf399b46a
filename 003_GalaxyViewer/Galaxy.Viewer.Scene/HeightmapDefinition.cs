using Galaxy.Common.Utils;

namespace Galaxy.Viewer.Scene
{
    /// <summary>
    /// Where on its cube face a quad lies and how finely it is sampled
    /// </summary>
    internal class HeightmapDefinition
    {
        internal double Stride { get; set; }
        internal DVector3 PlaneNormalVector { get; set; }
        internal DVector3 UVector { get; set; }
        internal DVector3 VVector { get; set; }
        internal QuadNodeExtents Extents { get; set; }
        internal int QuadLevel { get; set; }
        internal double PlanetRadius { get; set; }
        internal bool UseWaterMesh { get; set; }
    }
}
