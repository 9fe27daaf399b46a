namespace Galaxy.Common.Assets.Imports
{
    /// <summary>
    /// A vertex being re-numbered while unused vertices are dropped from a mesh part
    /// </summary>
    internal class VertexSortWrapper
    {
        internal IGalaxyVertex Vertex;
        internal short Num_Original;
        internal short Num_New;
        internal bool IsReferenced;

        internal VertexSortWrapper(IGalaxyVertex vertex, short originalNumber)
        {
            Vertex = vertex;
            Num_Original = originalNumber;
        }
    }
}
