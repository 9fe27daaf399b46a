using Galaxy.Common.Utils;

namespace Galaxy.Viewer.Scene
{
    /// <summary>
    /// Samples the terrain of a quad on a grid of MeshGridSize x MeshGridSize points, index x * MeshGridSize + z,
    /// x running along the face's U axis from the quad's north edge and z along its V axis from the west edge
    /// </summary>
    internal class HeightmapGenerator : IHeightmapGenerator
    {
        //Same terrain and scale as Globe.GetGroundHeight, so the avatar stands on the drawn mesh
        private const double TerrainScale = 8000;
        private readonly IHeightGenerator HeightGenerator = new LayeredHeightGenerator();

        public HeightmapSample[] GenerateHeightmapSamples(HeightmapDefinition definition)
        {
            int size = QuadMesh.MeshGridSize;
            HeightmapSample[] samples = new HeightmapSample[size * size];

            for (int x = 0; x < size; x++)
            {
                for (int z = 0; z < size; z++)
                {
                    DVector3 planePos = definition.PlaneNormalVector
                        + definition.UVector * (definition.Extents.North + x * definition.Stride)
                        + definition.VVector * (definition.Extents.West + z * definition.Stride);
                    DVector3 unitPos = planePos.ProjectUnitPlaneToUnitSphere();
                    double height = HeightGenerator.GetHeight(unitPos, definition.QuadLevel, TerrainScale, definition.UseWaterMesh);

                    samples[x * size + z] = new HeightmapSample
                    {
                        Vector = unitPos * (definition.PlanetRadius + height),
                        VectorWater = unitPos * definition.PlanetRadius,
                        Height = height
                    };
                }
            }

            return samples;
        }
    }
}
