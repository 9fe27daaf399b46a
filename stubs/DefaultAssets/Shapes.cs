// Stand-in: the plain shapes of the default asset set (sky box, sphere, cube, billboard and the Spawn Shape meshes).
using System;
using Galaxy.Common.Assets;
using Microsoft.Xna.Framework;

namespace Galaxy.Stubs.DefaultAssets
{
    /// <summary>
    /// Static geometries, centred on the origin and fitting the box from -1 to 1 (the sphere has radius 1, as the
    /// model seed's picking sphere assumes); Y is up, faces point out
    /// </summary>
    internal static class Shapes
    {
        private const int Segments = 32;
        private const int Rings = 16;

        /// <summary>
        /// Half the edge of the sky box cube, inside the far clipping plane; its faces point in
        /// </summary>
        internal const float SkyBoxSize = 10000f;

        internal static Asset_Geometry Cube(Guid assetID)
        {
            GeometryBuilder builder = new GeometryBuilder(false);
            builder.Box(Vector3.Zero, new Vector3(2), false);
            return builder.ToGeometry(assetID);
        }

        internal static Asset_Geometry SkyBox(Guid assetID)
        {
            GeometryBuilder builder = new GeometryBuilder(false);
            builder.Box(Vector3.Zero, new Vector3(SkyBoxSize * 2), true);
            return builder.ToGeometry(assetID);
        }

        internal static Asset_Geometry Sphere(Guid assetID)
        {
            GeometryBuilder builder = new GeometryBuilder(false);
            int[,] grid = new int[Rings + 1, Segments + 1];
            for (int r = 0; r <= Rings; r++)
            {
                float theta = MathHelper.Pi * r / Rings;
                for (int s = 0; s <= Segments; s++)
                {
                    float phi = MathHelper.TwoPi * s / Segments;
                    Vector3 position = new Vector3((float)(Math.Sin(theta) * Math.Cos(phi)), (float)Math.Cos(theta), (float)(Math.Sin(theta) * Math.Sin(phi)));
                    grid[r, s] = builder.Vertex(position, position, new Vector2((float)s / Segments, (float)r / Rings));
                }
            }
            for (int r = 0; r < Rings; r++)
            {
                for (int s = 0; s < Segments; s++)
                {
                    builder.Triangle(grid[r, s], grid[r + 1, s], grid[r + 1, s + 1]);
                    builder.Triangle(grid[r, s], grid[r + 1, s + 1], grid[r, s + 1]);
                }
            }
            return builder.ToGeometry(assetID);
        }

        /// <summary>
        /// A cylinder, or a cone when the top radius is 0: side, bottom cap and (for the cylinder) top cap
        /// </summary>
        internal static Asset_Geometry Cylinder(Guid assetID, float topRadius)
        {
            GeometryBuilder builder = new GeometryBuilder(false);
            // side normals lean up as much as the side slopes in
            float slope = (1f - topRadius) / 2f;
            int[] bottom = new int[Segments + 1], top = new int[Segments + 1];
            for (int s = 0; s <= Segments; s++)
            {
                float phi = MathHelper.TwoPi * s / Segments;
                Vector3 ring = new Vector3((float)Math.Cos(phi), 0, (float)Math.Sin(phi));
                Vector3 normal = Vector3.Normalize(ring + new Vector3(0, slope, 0));
                float u = (float)s / Segments;
                bottom[s] = builder.Vertex(ring + new Vector3(0, -1, 0), normal, new Vector2(u, 1));
                top[s] = builder.Vertex(ring * topRadius + new Vector3(0, 1, 0), normal, new Vector2(u, 0));
            }
            for (int s = 0; s < Segments; s++)
            {
                builder.Triangle(bottom[s], top[s], top[s + 1]);
                builder.Triangle(bottom[s], top[s + 1], bottom[s + 1]);
            }
            Cap(builder, -1, 1);
            if (topRadius > 0)
            {
                Cap(builder, 1, topRadius);
            }
            return builder.ToGeometry(assetID);
        }

        private static void Cap(GeometryBuilder builder, float y, float radius)
        {
            Vector3 normal = new Vector3(0, Math.Sign(y), 0);
            int centre = builder.Vertex(new Vector3(0, y, 0), normal, new Vector2(0.5f, 0.5f));
            int[] rim = new int[Segments + 1];
            for (int s = 0; s <= Segments; s++)
            {
                float phi = MathHelper.TwoPi * s / Segments;
                Vector2 circle = new Vector2((float)Math.Cos(phi), (float)Math.Sin(phi));
                rim[s] = builder.Vertex(new Vector3(circle.X * radius, y, circle.Y * radius), normal, new Vector2(0.5f, 0.5f) + circle / 2);
            }
            for (int s = 0; s < Segments; s++)
            {
                builder.Triangle(centre, rim[s], rim[s + 1]);
            }
        }

        /// <summary>
        /// A square pyramid: base on y = -1, apex at y = 1
        /// </summary>
        internal static Asset_Geometry Pyramid(Guid assetID)
        {
            GeometryBuilder builder = new GeometryBuilder(false);
            Vector3 apex = new Vector3(0, 1, 0);
            Vector3[] corners = { new Vector3(-1, -1, -1), new Vector3(1, -1, -1), new Vector3(1, -1, 1), new Vector3(-1, -1, 1) };
            for (int i = 0; i < 4; i++)
            {
                builder.Face(Vector3.Zero, false, apex, corners[i], corners[(i + 1) % 4]);
            }
            builder.Face(Vector3.Zero, false, corners);
            return builder.ToGeometry(assetID);
        }

        /// <summary>
        /// A square lying flat on y = 0, facing up
        /// </summary>
        internal static Asset_Geometry Face(Guid assetID)
        {
            GeometryBuilder builder = new GeometryBuilder(false);
            builder.Face(new Vector3(0, -1, 0), false, new Vector3(-1, 0, -1), new Vector3(1, 0, -1), new Vector3(1, 0, 1), new Vector3(-1, 0, 1));
            return builder.ToGeometry(assetID);
        }

        /// <summary>
        /// A square standing in the XY plane, facing +Z
        /// </summary>
        internal static Asset_Geometry Billboard(Guid assetID)
        {
            GeometryBuilder builder = new GeometryBuilder(false);
            builder.Face(new Vector3(0, 0, -1), false, new Vector3(-1, 1, 0), new Vector3(1, 1, 0), new Vector3(1, -1, 0), new Vector3(-1, -1, 0));
            return builder.ToGeometry(assetID);
        }
    }
}
