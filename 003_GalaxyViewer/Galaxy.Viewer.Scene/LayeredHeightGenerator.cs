using Galaxy.Common.Utils;
using Galaxy.Viewer.Utils.Noise;

namespace Galaxy.Viewer.Scene
{
    /// <summary>
    /// Terrain height of a point on the unit sphere, in layers: continents and sea basins, ridged mountain ranges
    /// rising inland, and hills everywhere. The same point always gets the same height, whatever the quad level,
    /// so neighbouring quads of different levels meet
    /// </summary>
    internal class LayeredHeightGenerator : IHeightGenerator
    {
        private readonly INoiseGenerator Noise;
        private readonly ISpectralGenerator Mountains;
        private readonly ISpectralGenerator Hills;

        internal LayeredHeightGenerator()
        {
            Noise = new SimplexNoiseGenerator();
            Mountains = new RidgedMultiFractalSpectralGenerator2(Noise);
            Hills = new RidgedMultiFractalSpectralGenerator(Noise);
        }

        public double GetHeight(DVector3 location, int level, double scale, bool UseWaterMesh)
        {
            double continent = Continents(location);
            double inland = GalaxyMathHelper.Clamp(continent * 3, 0, 1);
            double mountains = (Mountains.GetSpectralNoise(location, 6, 8, 2, 0.5) + 1) * 0.5;
            double hills = Hills.GetSpectralNoise(location, 96, 12, 2, 0.5);

            double height = (continent * 0.2 + inland * mountains * mountains * 1.3 + hills * 0.01) * scale;

            //Without a water mesh the sea is drawn on the terrain itself, flat at sea level
            if (!UseWaterMesh && height < 0) height = 0;

            return height;
        }

        //Smooth fractal noise in [-1, 1], leaning to land
        private double Continents(DVector3 location)
        {
            double frequency = 1.2, amplitude = 1, sum = 0, total = 0;
            for (int octave = 0; octave < 5; octave++)
            {
                sum += Noise.GetNoise(location * frequency) * amplitude;
                total += amplitude;
                frequency *= 2;
                amplitude *= 0.5;
            }

            return GalaxyMathHelper.Clamp(sum / total + 0.1, -1, 1);
        }
    }
}
