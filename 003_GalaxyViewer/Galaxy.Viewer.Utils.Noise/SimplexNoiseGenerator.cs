/*
 * Computes 3D simplex noise. The point is skewed into a grid of cells, the tetrahedron of the cell
 * holding it is found, and each of its four corners adds a falloff-weighted gradient dot product,
 * with gradients picked through a permutation table. The table is built once in the constructor by
 * a xorshift-driven shuffle from a constant seed.
 */
using System;
using Galaxy.Common.Utils;

namespace Galaxy.Viewer.Utils.Noise
{
    /// <summary>
    /// 3D simplex noise in [-1, 1]; the permutation is shuffled from a fixed seed, so every run and machine gets the same terrain
    /// </summary>
    internal class SimplexNoiseGenerator : INoiseGenerator
    {
        private static readonly int[,] Gradients =
        {
            { 1, 1, 0 }, { -1, 1, 0 }, { 1, -1, 0 }, { -1, -1, 0 },
            { 1, 0, 1 }, { -1, 0, 1 }, { 1, 0, -1 }, { -1, 0, -1 },
            { 0, 1, 1 }, { 0, -1, 1 }, { 0, 1, -1 }, { 0, -1, -1 }
        };

        /// <summary>
        /// Skew and unskew factors of 3D simplex noise.
        /// </summary>
        private const double F3 = 1.0 / 3.0;
        private const double G3 = 1.0 / 6.0;

        /// <summary>
        /// Doubled to 512 entries so nested lookups stay in range without wrapping: an index such
        /// as ii + i1 + Perm[...] is at most 255 + 1 + 255 = 511.
        /// </summary>
        private readonly int[] Perm = new int[512];

        internal SimplexNoiseGenerator()
        {
            int[] p = new int[256];
            for (int i = 0; i < 256; i++) p[i] = i;

            uint state = 0x9E3779B9;
            // Fisher-Yates shuffle: each position from the top swaps with a random position at or
            // below it, which leaves a permutation of 0 to 255.
            for (int i = 255; i > 0; i--)
            {
                state ^= state << 13;
                state ^= state >> 17;
                state ^= state << 5;
                // Modulo i + 1 keeps j within 0..i.
                int j = (int)(state % (uint)(i + 1));
                (p[i], p[j]) = (p[j], p[i]);
            }

            // The second half repeats the first.
            for (int i = 0; i < 512; i++) Perm[i] = p[i & 255];
        }

        public double GetNoise(DVector3 location)
        {
            //Skew into the simplex grid to find the cell
            double s = (location.X + location.Y + location.Z) * F3;
            // Floor rather than a cast, so negative coordinates round down: -0.5 falls in cell -1,
            // not 0.
            int i = (int)Math.Floor(location.X + s);
            int j = (int)Math.Floor(location.Y + s);
            int k = (int)Math.Floor(location.Z + s);
            double t = (i + j + k) * G3;
            double x0 = location.X - (i - t);
            double y0 = location.Y - (j - t);
            double z0 = location.Z - (k - t);

            //Which of the six tetrahedra of the cell holds the point
            int i1, j1, k1, i2, j2, k2;
            // The ordering of x0, y0 and z0 sets the order in which the corners step along the
            // axes; x0 >= y0 >= z0 steps along x first, then y.
            if (x0 >= y0)
            {
                if (y0 >= z0) { i1 = 1; j1 = 0; k1 = 0; i2 = 1; j2 = 1; k2 = 0; }
                else if (x0 >= z0) { i1 = 1; j1 = 0; k1 = 0; i2 = 1; j2 = 0; k2 = 1; }
                else { i1 = 0; j1 = 0; k1 = 1; i2 = 1; j2 = 0; k2 = 1; }
            }
            else
            {
                if (y0 < z0) { i1 = 0; j1 = 0; k1 = 1; i2 = 0; j2 = 1; k2 = 1; }
                else if (x0 < z0) { i1 = 0; j1 = 1; k1 = 0; i2 = 0; j2 = 1; k2 = 1; }
                else { i1 = 0; j1 = 1; k1 = 0; i2 = 1; j2 = 1; k2 = 0; }
            }

            // Masking wraps cell coordinates into the table, so the noise repeats every 256 cells
            // along each axis.
            int ii = i & 255, jj = j & 255, kk = k & 255;
            // Each later corner is offset by one more G3 unskew term, and % 12 picks one of the
            // twelve gradients.
            double n = Corner(Perm[ii + Perm[jj + Perm[kk]]] % 12, x0, y0, z0)
                + Corner(Perm[ii + i1 + Perm[jj + j1 + Perm[kk + k1]]] % 12, x0 - i1 + G3, y0 - j1 + G3, z0 - k1 + G3)
                + Corner(Perm[ii + i2 + Perm[jj + j2 + Perm[kk + k2]]] % 12, x0 - i2 + 2 * G3, y0 - j2 + 2 * G3, z0 - k2 + 2 * G3)
                + Corner(Perm[ii + 1 + Perm[jj + 1 + Perm[kk + 1]]] % 12, x0 - 1 + 3 * G3, y0 - 1 + 3 * G3, z0 - 1 + 3 * G3);

            // Scales the summed corner contributions to roughly [-1, 1].
            return 32.0 * n;
        }

        private static double Corner(int gradient, double x, double y, double z)
        {
            // Corners farther than sqrt(0.6) contribute nothing.
            double t = 0.6 - x * x - y * y - z * z;
            if (t < 0) return 0;

            // The falloff is t to the fourth power.
            t *= t;
            return t * t * (Gradients[gradient, 0] * x + Gradients[gradient, 1] * y + Gradients[gradient, 2] * z);
        }
    }
}
