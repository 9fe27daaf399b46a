/*
 * Describes a quad's square in face-plane coordinates and splits it into four quarters for
 * QuadNode. North is the smaller vertical value, and values grow southward.
 */
namespace Galaxy.Viewer.Scene
{
    using System.Collections.Generic;
    internal class QuadNodeExtents
    {
        #region Properties
        internal double West { get; private set; }
        internal double East { get; private set; }
        internal double North { get; private set; }
        internal double South { get; private set; }
        internal Enum_NodeTypeChild enNodeType { get; private set; }
        #endregion

        #region Constructor
        internal QuadNodeExtents(
            Enum_NodeTypeChild NodeType,
            double west,
            double east,
            double north,
            double south)
        {
            enNodeType = NodeType;
            West = west;
            East = east;
            North = north;
            South = south;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Only the west–east span is measured. Split uses the same value for north–south, which
        /// assumes a square.
        /// </summary>
        internal double Width => East - West;
        /// <summary>
        /// Example: West 0, East 1, North 0, South 1 yields nw (0–0.5, 0–0.5), ne (0.5–1, 0–0.5),
        /// sw (0–0.5, 0.5–1) and se (0.5–1, 0.5–1).
        /// </summary>
        internal IEnumerable<QuadNodeExtents> Split()
        {
            return new List<QuadNodeExtents>
            {
                new QuadNodeExtents(Enum_NodeTypeChild.node_nw, West, East - (Width/2), North, South-(Width/2)),
                new QuadNodeExtents(Enum_NodeTypeChild.node_ne, West+(Width/2), East, North, South-(Width/2)),
                new QuadNodeExtents(Enum_NodeTypeChild.node_sw, West, East - (Width/2), North+(Width/2), South),
                new QuadNodeExtents(Enum_NodeTypeChild.node_se, West+(Width/2), East, North+(Width/2), South)
            };
        }
        #endregion
    }
}
