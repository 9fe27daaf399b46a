/*
 * Two height generators built on ridged multifractal noise over simplex noise. Each returns a
 * noise-derived value multiplied by the caller's scale.
 */
using Galaxy.Viewer.Utils.Noise;
using Galaxy.Common.Utils;

namespace Galaxy.Viewer.Scene
{
    internal class TestHeightGenerator1 : IHeightGenerator
    {
        RidgedMultiFractalSpectralGenerator _generator = new RidgedMultiFractalSpectralGenerator(
            new SimplexNoiseGenerator());

        public double GetHeight(DVector3 location, int level, double scale, bool HasWaterMesh)
        {
            // The height is the raw noise times scale. The quad level feeds into the noise call,
            // so the same location can yield different heights at different levels.
            double height =  _generator.GetSpectralNoise(location, 40, level + 1, 2, 0.5);
            return height*scale;
        }
    }

    internal class TestHeightGenerator2 : IHeightGenerator
    {
        ISpectralGenerator _varianceGenerator1 = new RidgedMultiFractalSpectralGenerator2(
            new SimplexNoiseGenerator());
        ISpectralGenerator _varianceGenerator2 = new RidgedMultiFractalSpectralGenerator(
            new SimplexNoiseGenerator());

        public double GetHeight(DVector3 location, int level, double scale, bool HasWaterMesh)
        {
            // Both noise values are shifted up by 1 before being multiplied. The product is
            // clamped to 0..2, so the result lies between 0 and 2·scale. Example: 1.5 × 1.6 = 2.4,
            // which is clamped to 2.
            double v = _varianceGenerator1.GetSpectralNoise(location, 5, 4, 2, 0.5) + 1;
            double h = _varianceGenerator2.GetSpectralNoise(location, 15, 4, 3, 0.5);
            h = h + 1;
            return GalaxyMathHelper.Clamp(v * h, 0, 2) * scale;
        }
    }
}
