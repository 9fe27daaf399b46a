/*
 * Contracts for single-sample noise and for multi-octave spectral noise controlled by lacunarity
 * and gain.
 */
using Galaxy.Common.Utils;

namespace Galaxy.Viewer.Utils.Noise
{
	internal interface INoiseGenerator
	{
		double GetNoise(DVector3 location);
	}

	internal interface ISpectralGenerator
	{
		double GetSpectralNoise(DVector3 location, double initialFrequencyMultiplier, int numberOfOctaves, double lacunarity, double gain);
	}
}
