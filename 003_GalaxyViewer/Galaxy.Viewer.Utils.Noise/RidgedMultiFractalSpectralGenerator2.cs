using System;
using Galaxy.Common.Utils;

namespace Galaxy.Viewer.Utils.Noise
{
    /// <summary>
    /// Ridged multifractal noise in [-1, 1]: like <see cref="RidgedMultiFractalSpectralGenerator"/>, but each octave is
    /// weighted by the ridge of the octave before, so detail gathers on the ridges and the valleys stay smooth
    /// </summary>
    internal class RidgedMultiFractalSpectralGenerator2 : ISpectralGenerator
    {
        private readonly INoiseGenerator Noise;

        internal RidgedMultiFractalSpectralGenerator2(INoiseGenerator noise)
        {
            Noise = noise;
        }

        public double GetSpectralNoise(DVector3 location, double initialFrequencyMultiplier, int numberOfOctaves, double lacunarity, double gain)
        {
            double frequency = initialFrequencyMultiplier, amplitude = 1, weight = 1, sum = 0, total = 0;
            for (int octave = 0; octave < numberOfOctaves; octave++)
            {
                double ridge = 1 - Math.Abs(Noise.GetNoise(location * frequency));
                ridge *= ridge * weight;
                weight = GalaxyMathHelper.Clamp(ridge * 2, 0, 1);

                sum += ridge * amplitude;
                total += amplitude;
                frequency *= lacunarity;
                amplitude *= gain;
            }

            return total > 0 ? sum / total * 2 - 1 : 0;
        }
    }
}
