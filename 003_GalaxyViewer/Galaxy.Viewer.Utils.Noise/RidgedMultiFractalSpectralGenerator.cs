using System;
using Galaxy.Common.Utils;

namespace Galaxy.Viewer.Utils.Noise
{
    /// <summary>
    /// Ridged fractal noise in [-1, 1]: octaves of (1 - |noise|)^2, each at lacunarity times the frequency and gain times the amplitude of the last
    /// </summary>
    internal class RidgedMultiFractalSpectralGenerator : ISpectralGenerator
    {
        private readonly INoiseGenerator Noise;

        internal RidgedMultiFractalSpectralGenerator(INoiseGenerator noise)
        {
            Noise = noise;
        }

        public double GetSpectralNoise(DVector3 location, double initialFrequencyMultiplier, int numberOfOctaves, double lacunarity, double gain)
        {
            double frequency = initialFrequencyMultiplier, amplitude = 1, sum = 0, total = 0;
            for (int octave = 0; octave < numberOfOctaves; octave++)
            {
                double ridge = 1 - Math.Abs(Noise.GetNoise(location * frequency));
                sum += ridge * ridge * amplitude;
                total += amplitude;
                frequency *= lacunarity;
                amplitude *= gain;
            }

            return total > 0 ? sum / total * 2 - 1 : 0;
        }
    }
}
