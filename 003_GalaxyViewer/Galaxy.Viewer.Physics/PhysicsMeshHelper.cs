/*
 * Builds a BEPU physics mesh for one terrain quad. Every triangle of the unstitched index list
 * becomes a Triangle whose corners are the quad's vertices turned by the inverse rotation and
 * converted from XNA to System.Numerics vectors. The triangle buffer is taken from the given pool,
 * and the mesh is built on that buffer and that pool.
 */
using BepuPhysics.Collidables;
using BepuUtilities.Memory;
using Galaxy.Viewer.Scene;
using Microsoft.Xna.Framework;

namespace Galaxy.Viewer.Physics
{
    internal static class PhysicsMeshHelper
    {
        /// <summary>
        /// Physics mesh of a quad's land vertices (mesh space), turned by <paramref name="inverseRotation"/> and
        /// triangulated as the quad is drawn without stitching
        /// </summary>
        internal static void CreatePhysicsTerrain(ref VertexMultitextured[] vertices, Matrix inverseRotation, BufferPool pool, out BepuPhysics.Collidables.Mesh mesh)
        {
            // Default rules stitch no side, so each edge keeps its full vertex count; every three
            // indices make one triangle.
            short[] indices = QuadStitching.GetIndices(new QuadStitchRules());
            // Integer division gives the triangle count: a list of 12 indices gives 4 triangles.
            pool.Take(indices.Length / 3, out Buffer<Triangle> triangles);

            for (int i = 0; i < triangles.Length; i++)
            {
                // Corners keep the index list's order, so the winding of the drawn quad carries
                // over to the physics triangles.
                triangles[i] = new Triangle(
                    ToNumerics(Vector3.Transform(vertices[indices[i * 3]].Position, inverseRotation)),
                    ToNumerics(Vector3.Transform(vertices[indices[i * 3 + 1]].Position, inverseRotation)),
                    ToNumerics(Vector3.Transform(vertices[indices[i * 3 + 2]].Position, inverseRotation)));
            }

            // Scale One leaves the turned positions as they are.
            mesh = new BepuPhysics.Collidables.Mesh(triangles, System.Numerics.Vector3.One, pool);
        }

        private static System.Numerics.Vector3 ToNumerics(Vector3 v) => new System.Numerics.Vector3(v.X, v.Y, v.Z);
    }
}
