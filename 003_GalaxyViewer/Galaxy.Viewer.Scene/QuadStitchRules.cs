using System;

namespace Galaxy.Viewer.Scene
{
    /// <summary>
    /// Sides of a quad mesh that meet a coarser neighbour and drop every other edge vertex; a dictionary key for the index sets
    /// </summary>
    internal struct QuadStitchRules : IEquatable<QuadStitchRules>
    {
        internal bool s_north;
        internal bool s_east;
        internal bool s_south;
        internal bool s_west;

        public bool Equals(QuadStitchRules other)
        {
            return s_north == other.s_north && s_east == other.s_east && s_south == other.s_south && s_west == other.s_west;
        }

        public override bool Equals(object obj) => obj is QuadStitchRules other && Equals(other);

        public override int GetHashCode() => (s_north ? 1 : 0) | (s_east ? 2 : 0) | (s_south ? 4 : 0) | (s_west ? 8 : 0);

        public static bool operator ==(QuadStitchRules a, QuadStitchRules b) => a.Equals(b);

        public static bool operator !=(QuadStitchRules a, QuadStitchRules b) => !a.Equals(b);
    }
}
