/*
 * Contracts for terrain height queries at a point and for generating full heightmap sample arrays.
 */
using Galaxy.Common.Utils;

namespace Galaxy.Viewer.Scene
{
	internal interface IHeightGenerator
	{
		double GetHeight(DVector3 location, int level, double scale, bool UseWaterMesh);
	}

	internal interface IHeightmapGenerator
	{
		HeightmapSample[] GenerateHeightmapSamples(HeightmapDefinition definition);
	}
}
