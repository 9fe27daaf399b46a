/*
 * Pairs a mesh index with a part index inside that mesh and compares by value, so two instances
 * with the same pair are equal and hash alike, which lets it serve as a dictionary or set key.
 */
using System;

namespace Galaxy.Common.Assets
{
    /// <summary>
    /// Locates a mesh part inside a model asset
    /// </summary>
    public struct MeshPartIndex : IEquatable<MeshPartIndex>
    {
        public int MeshIndex;
        public int PartIndex;

        public MeshPartIndex(int meshIndex, int partIndex)
        {
            MeshIndex = meshIndex;
            PartIndex = partIndex;
        }

        public bool Equals(MeshPartIndex other)
        {
            return MeshIndex == other.MeshIndex && PartIndex == other.PartIndex;
        }

        public override bool Equals(object obj)
        {
            return obj is MeshPartIndex other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(MeshIndex, PartIndex);
        }

        /// <summary>
        /// The operators go through Equals, so == and != always agree with it;
        /// default(MeshPartIndex) equals new MeshPartIndex(0, 0).
        /// </summary>
        public static bool operator ==(MeshPartIndex a, MeshPartIndex b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(MeshPartIndex a, MeshPartIndex b)
        {
            return !a.Equals(b);
        }
    }
}
