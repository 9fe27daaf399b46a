using Galaxy.Common.Utils;

namespace Galaxy.Viewer.Scene
{
    /// <summary>
    /// One point of a quad's heightmap, in planet space
    /// </summary>
    internal struct HeightmapSample
    {
        internal DVector3 Vector;      //Point on the terrain
        internal DVector3 VectorWater; //Point on the sea surface above or below it
        internal double Height;        //Meters above sea level, zero or less is water
    }
}
