namespace Galaxy.Viewer.Scene
{
    /// <summary>
    /// A zone holding world models only; levels below the avatar zone, anchored to the avatar zone above them
    /// </summary>
    internal class ZoneModels : ZoneBase
    {
        internal ZoneModels(QuadNode terrainRef, ZoneBase anchorZone) : base(terrainRef, anchorZone)
        {
        }
    }
}
