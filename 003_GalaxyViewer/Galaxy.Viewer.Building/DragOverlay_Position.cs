/*
 * Draws and hit-tests a translation gizmo: three coloured axis lines through the object's origin
 * plus two cone arrows per axis. The constructor builds one cone mesh, tinted three ways into
 * separate vertex lists and GPU buffers that share a single index buffer, and precomputes the
 * per-arrow offset matrices. DrawAxisArrows draws the lines and six arrows and stores the arrow
 * scale. TestMousePick reuses that stored scale with the CPU-side vertex lists to find which axis
 * a ray hits, so it matches what was last drawn. Dispose releases the GPU buffers.
 */
using Galaxy.Common.Utils;
using Galaxy.Viewer.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using Galaxy.Viewer.Cameras;
using System;

namespace Galaxy.Viewer.Building
{
    internal class DragOverlay_Position: IDisposable
    {
        #region Fields
        /// <summary>
        /// Number of ring segments around each cone's base.
        /// </summary>
        private readonly int tessellation;

        /// <summary>
        /// The CPU copies are kept after upload because TestAxisArrow reads their positions; the
        /// three lists hold identical positions and differ only in colour.
        /// </summary>
        private readonly List<VertexPositionColor> Vertices_X;
        private readonly List<VertexPositionColor> Vertices_Y;
        private readonly List<VertexPositionColor> Vertices_Z;
        /// <summary>
        /// One index list serves all three colour variants, since their vertex layout is the same.
        /// </summary>
        private readonly List<ushort> Indices;

        private VertexBuffer VertexBuffer_X;
        private VertexBuffer VertexBuffer_Y;
        private VertexBuffer VertexBuffer_Z;
        private IndexBuffer IndexBuffer;

        private readonly BasicEffect PartEffect;

        /// <summary>
        /// Per-arrow model transforms: _1 moves the cone 3 units along +Y and _2 moves it 3 units
        /// along -Y before the axis rotation, giving each axis an arrow on either side of the
        /// origin.
        /// </summary>
        private Matrix mxOffsetX_1;
        private Matrix mxOffsetX_2;
        private Matrix mxOffsetY_1;
        private Matrix mxOffsetY_2;
        private Matrix mxOffsetZ_1;
        private Matrix mxOffsetZ_2;

        /// <summary>
        /// Set by DrawAxisArrows and reused by TestMousePick, so picking needs a draw to have
        /// happened first.
        /// </summary>
        private Matrix mxArrowScale;

        private int PrimCount;
        #endregion

        #region Axis Lines
        private VertexPositionColor[] m_AxisLineVertices;
        private short[] _indices_xyz;
        #endregion


        #region Constructor
        internal DragOverlay_Position()
        {
            tessellation = 12;
            Indices = new List<ushort>();
            Vertices_X = new List<VertexPositionColor>();
            Vertices_Y = new List<VertexPositionColor>();
            Vertices_Z = new List<VertexPositionColor>();

            BuildGeometry_Arrow();
            BuildGeometry_AxisLines();

            PartEffect = new BasicEffect(Program.GameCore.GraphicsDevice);
            PartEffect.VertexColorEnabled = true;

            //Offsets
            Matrix mxBackwards = Matrix.CreateTranslation(new Vector3(0, 3, 0));
            Matrix mxForwards = Matrix.CreateTranslation(new Vector3(0, -3, 0));
            float angle_90 = MathHelper.ToRadians(90);
            Matrix mxRotationZ = Matrix.CreateRotationZ(angle_90);
            Matrix mxRotationX = Matrix.CreateRotationX(angle_90);
            // XNA multiplies row vectors, so the translation applies before the rotation. For
            // example, (0,3,0) turned 90° about Z lands on the X axis, and turned 90° about X
            // lands on the Z axis; the Y arrows need no rotation.
            mxOffsetX_1 = mxBackwards * mxRotationZ;
            mxOffsetY_1 = mxBackwards;
            mxOffsetZ_1 = mxBackwards * mxRotationX;
            mxOffsetX_2 = mxForwards * mxRotationZ;
            mxOffsetY_2 = mxForwards;
            mxOffsetZ_2 = mxForwards * mxRotationX;
        }

        /// <summary>
        /// Builds a cone pointing along +Y, with its tip at (0,1,0), a darker base centre at the
        /// origin and 12 ring vertices from GetCircleVector at radius 0.5. Vertex 0 is the tip,
        /// vertex 1 the base centre, and ring vertex i sits at 2+i, for 14 vertices in all.
        /// </summary>
        private void BuildGeometry_Arrow()
        {
            float lenArrow = 1.0f;

            Vector3 vTop = new Vector3(0, lenArrow, 0);
            AddVertex(vTop);
            AddVertex(Vector3.Zero, true);

            for (int i = 0; i < tessellation; ++i)
            {
                Vector3 vBottom = CommonUtils.GetCircleVector(i, tessellation, lenArrow / 2);
                AddVertex(vBottom);

                // Each segment adds a side triangle to the tip and a base triangle to the centre,
                // listed in opposite order so the base faces the other way. The modulo closes the
                // ring: for i = 11 the next vertex is 2 + 0 = 2. Twelve segments give 24 triangles
                // and 72 indices.
                AddIndex(0);
                AddIndex(2 + i);
                AddIndex(2 + ((i + 1) % tessellation));

                AddIndex(1);
                AddIndex(2 + ((i + 1) % tessellation));
                AddIndex(2 + i);
            }

            VertexBuffer_X = new VertexBuffer(Program.GameCore.GraphicsDevice,
                VertexPositionColor.VertexDeclaration, Vertices_X.Count, BufferUsage.None);
            VertexBuffer_Y = new VertexBuffer(Program.GameCore.GraphicsDevice,
                VertexPositionColor.VertexDeclaration, Vertices_Y.Count, BufferUsage.None);
            VertexBuffer_Z = new VertexBuffer(Program.GameCore.GraphicsDevice,
                VertexPositionColor.VertexDeclaration, Vertices_Z.Count, BufferUsage.None);
            VertexBuffer_X.SetData(Vertices_X.ToArray());
            VertexBuffer_Y.SetData(Vertices_Y.ToArray());
            VertexBuffer_Z.SetData(Vertices_Z.ToArray());

            // PrimCount is therefore 24, and every draw and pick reuses it.
            PrimCount = Indices.Count / 3;
            IndexBuffer = new IndexBuffer(Program.GameCore.GraphicsDevice, IndexElementSize.SixteenBits, Indices.Count, BufferUsage.None);
            IndexBuffer.SetData(Indices.ToArray());
        }

        private void BuildGeometry_AxisLines()
        {
            // Three 100-unit line segments, one per axis, drawn with the world transform and no
            // arrow scale.
            _indices_xyz = new short[6] { 0, 1, 2, 3, 4, 5 };
            m_AxisLineVertices = new VertexPositionColor[6];
            m_AxisLineVertices[0] = new VertexPositionColor(new Vector3(-50, 0, 0), Color.Red);
            m_AxisLineVertices[1] = new VertexPositionColor(new Vector3(50, 0, 0), Color.Red);
            m_AxisLineVertices[2] = new VertexPositionColor(new Vector3(0, -50, 0), Color.Green);
            m_AxisLineVertices[3] = new VertexPositionColor(new Vector3(0, 50, 0), Color.Green);
            m_AxisLineVertices[4] = new VertexPositionColor(new Vector3(0, 0, -50), Color.Blue);
            m_AxisLineVertices[5] = new VertexPositionColor(new Vector3(0, 0, 50), Color.Blue);
        }


        /// <summary>
        /// Appends the same position to all three axis lists, tinted red, green or blue, with
        /// darker shades for the base centre.
        /// </summary>
        private void AddVertex(Vector3 position, bool Darker = false)
        {
            if (Darker)
            {
                Vertices_X.Add(new VertexPositionColor(position, Color.DarkRed));
                Vertices_Y.Add(new VertexPositionColor(position, Color.DarkGreen));
                Vertices_Z.Add(new VertexPositionColor(position, Color.DarkBlue));
            }
            else
            {
                Vertices_X.Add(new VertexPositionColor(position, Color.Red));
                Vertices_Y.Add(new VertexPositionColor(position, Color.Green));
                Vertices_Z.Add(new VertexPositionColor(position, Color.Blue));
            }
        }

        private void AddIndex(int index)
        {
            Indices.Add((ushort)index);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Lines are drawn first with the plain world matrix. Arrows then use offset * scale *
        /// world: each cone is placed in model space, scaled by
        /// GalaxyMathHelper.CalculateThalesScale of the camera-space position, then moved by the
        /// world transform.
        /// </summary>
        internal void DrawAxisArrows(CameraData camera, Matrix mxWorld, Vector3 CamSpacePos)
        {
            DrawAxisLines(camera, mxWorld);

            mxArrowScale = Matrix.CreateScale(GalaxyMathHelper.CalculateThalesScale(CamSpacePos, 90));

            Matrix mxForArrow = mxArrowScale * mxWorld;
            DrawArrow(VertexBuffer_X, camera, mxOffsetX_1 * mxForArrow);
            DrawArrow(VertexBuffer_X, camera, mxOffsetX_2 * mxForArrow);
            DrawArrow(VertexBuffer_Y, camera, mxOffsetY_1 * mxForArrow);
            DrawArrow(VertexBuffer_Y, camera, mxOffsetY_2 * mxForArrow);
            DrawArrow(VertexBuffer_Z, camera, mxOffsetZ_1 * mxForArrow);
            DrawArrow(VertexBuffer_Z, camera, mxOffsetZ_2 * mxForArrow);
        }

        /// <summary>
        /// One effect and one index buffer serve all arrows; only the world matrix and vertex
        /// buffer change per call.
        /// </summary>
        private void DrawArrow(VertexBuffer vBuffer, CameraData camera, Matrix mxWorld)
        {
            PartEffect.World = mxWorld;
            PartEffect.View = camera.View;
            PartEffect.Projection = camera.Projection;

            Program.GameCore.GraphicsDevice.Indices = IndexBuffer;
            Program.GameCore.GraphicsDevice.SetVertexBuffer(vBuffer);
            foreach (EffectPass pass in PartEffect.CurrentTechnique.Passes)
            {
                pass.Apply();
                Program.GameCore.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, PrimCount);
            }
        }

        private void DrawAxisLines(CameraData camera, Matrix mxWorld)
        {
            PartEffect.World = mxWorld;
            PartEffect.View = camera.View;
            PartEffect.Projection = camera.Projection;

            foreach (EffectPass pass in PartEffect.CurrentTechnique.Passes)
            {
                pass.Apply();
                // Draws the 6 vertices as 3 lines straight from client memory, so no GPU buffer is
                // needed.
                Program.GameCore.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.LineList,
                    m_AxisLineVertices, 0, 6,
                    _indices_xyz, 0, _indices_xyz.Length / 2, VertexPositionColor.VertexDeclaration);
            }
        }

        /// <summary>
        /// Returns the axis whose arrow the ray hits nearest, with its distance in intersect, or
        /// None with null. X is checked first; Y and Z replace the current result only when
        /// strictly closer, so ties keep the earlier axis. Within one axis, the _2 hit is used only
        /// if _1 missed. Example: hits at X 5.0, Y 3.2 and Z 4.0 yield Y with 3.2.
        /// </summary>
        internal Enum_Axis TestMousePick(ref Ray pRay, Matrix mxWorld, out float? intersect)
        {
            Matrix mxForArrow = mxArrowScale * mxWorld;
            float? intersection_X1 = TestAxisArrow(Vertices_X, mxOffsetX_1 * mxForArrow, ref pRay);
            float? intersection_X2 = TestAxisArrow(Vertices_X, mxOffsetX_2 * mxForArrow, ref pRay);
            float? intersection_Y1 = TestAxisArrow(Vertices_Y, mxOffsetY_1 * mxForArrow, ref pRay);
            float? intersection_Y2 = TestAxisArrow(Vertices_Y, mxOffsetY_2 * mxForArrow, ref pRay);
            float? intersection_Z1 = TestAxisArrow(Vertices_Z, mxOffsetZ_1 * mxForArrow, ref pRay);
            float? intersection_Z2 = TestAxisArrow(Vertices_Z, mxOffsetZ_2 * mxForArrow, ref pRay);

            Enum_Axis result = Enum_Axis.None;
            intersect = null;
            if (intersection_X1.HasValue)
            {
                intersect = intersection_X1;
                result = Enum_Axis.X;
            }
            else if (intersection_X2.HasValue)
            {
                intersect = intersection_X2;
                result = Enum_Axis.X;
            }
            if (intersection_Y1.HasValue)
            {
                if(intersect.HasValue)
                {
                    if(intersection_Y1.Value < intersect.Value)
                    {
                        intersect = intersection_Y1;
                        result = Enum_Axis.Y;
                    }
                }
                else
                {
                    intersect = intersection_Y1;
                    result = Enum_Axis.Y;
                }
            }
            else if (intersection_Y2.HasValue)
            {
                if (intersect.HasValue)
                {
                    if (intersection_Y2.Value < intersect.Value)
                    {
                        intersect = intersection_Y2;
                        result = Enum_Axis.Y;
                    }
                }
                else
                {
                    intersect = intersection_Y2;
                    result = Enum_Axis.Y;
                }
            }
            if (intersection_Z1.HasValue)
            {
                if(intersect.HasValue)
                {
                    if(intersection_Z1.Value < intersect.Value)
                    {
                        intersect = intersection_Z1;
                        result = Enum_Axis.Z;
                    }
                }
                else
                {
                    intersect = intersection_Z1;
                    result = Enum_Axis.Z;
                }
            }
            else if (intersection_Z2.HasValue)
            {
                if (intersect.HasValue)
                {
                    if (intersection_Z2.Value < intersect.Value)
                    {
                        intersect = intersection_Z2;
                        result = Enum_Axis.Z;
                    }
                }
                else
                {
                    intersect = intersection_Z2;
                    result = Enum_Axis.Z;
                }
            }

            return result;
        }

        /// <summary>
        /// Transforms the cone's vertices by the same matrix used to draw it and tests triangles in
        /// index order. Returns the distance of the first triangle the ray hits, not the nearest
        /// one, or null if none is hit.
        /// </summary>
        private float? TestAxisArrow(List<VertexPositionColor> lstVerts, Matrix mxWorld, ref Ray pRay)
        {
            Vector3[] transformedVertices = new Vector3[lstVerts.Count];
            for (int i = 0; i < transformedVertices.Length; ++i)
            {
                transformedVertices[i] = lstVerts[i].Position;
                Vector3.Transform(ref transformedVertices[i], ref mxWorld, out transformedVertices[i]);
            }

            for (int i = 0; i < PrimCount; ++i)
            {
                Vector3 rv0 = transformedVertices[Indices[i * 3]];
                Vector3 rv1 = transformedVertices[Indices[i * 3 + 1]];
                Vector3 rv2 = transformedVertices[Indices[i * 3 + 2]];

                MousePicker.RayIntersectsTriangle(ref pRay, ref rv0, ref rv1, ref rv2, out float? intersect);
                if (intersect.HasValue)
                    return intersect;
            }

            return null;
        }
        #endregion
        /// <summary>
        /// Releases the three vertex buffers and the shared index buffer.
        /// </summary>
        public void Dispose()
        {
            VertexBuffer_X.Dispose();
            VertexBuffer_Y.Dispose();
            VertexBuffer_Z.Dispose();
            IndexBuffer.Dispose();
        }
    }
}
