using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Galaxy.Common.Utils;
using Galaxy.Viewer.Cameras;
using Galaxy.Viewer.Input;

namespace Galaxy.Viewer.Scene
{
    /// <summary>
    /// Contains a One Sided Spherical Quad - A mesh of the terrain of the entire planet for an area, forming a continuous terrain block. 
    /// </summary>
    internal class QuadMesh : IDisposable
    {
        #region Create Attributes

        /// <summary>
        /// Number of Mesh Points along the Square Face of the Planet. We can define the number of meshes and mesh points in this part of the code
        /// as everything derives from this class. It also happens to make completing the indices for the rendering much easier than
        /// a set of formulas.
        /// </summary>
        internal static readonly short MeshGridSize = 9;

        /// <summary>
        /// It is important to have a reference to the parent node from where this mesh is derived. This contains data we need with regards to quadtree placement, colour data and indexes.
        /// </summary>
        private QuadNode QuadNodeRef;

        /// <summary>
        /// Identifies whether we have created the mesh buffers for this node. This must be done after we build the mesh using the background heightmap worker
        /// or when our thread is drawing the mesh in the Draw() method. The meshes must be built and handed off one at a time because of the shared attributes between quadmeshes and their primitive buffers shared by the same graphics card.
        /// </summary>
        internal bool BuffersCreated = false;

        /// <summary>
        /// Terrain shader taken from the globe, allows us to draw heightmap data
        /// </summary>
        private Effect Shader_Terrain;

        /// <summary>
        /// Water shader taken from the globe, allows us to draw water mesh data
        /// </summary>
        private Effect Shader_Water; 

        /// <summary>
        /// Shared shader used to draw the bounding boxes and property lines
        /// </summary>
        private static BasicEffect Shader_Bounding; 

        /// <summary>
        /// Contains the generated mesh from each Quad Node as vertex pointers
        /// </summary>
        private VertexMultitextured[] Verts_Land;

        /// <summary>
        /// Contains the generated mesh from each Quad Node as water pointers
        /// </summary>
        private VertexMultitextured[] Verts_Water;

        /// <summary>
        /// Mesh Quad Print for culling
        /// </summary>
        private VertexPositionColor[] Verts_Bounding;

        /// <summary>
        /// Mesh Prop Lines
        /// </summary>
        private VertexPositionColor[] Verts_PropTop;

        /// <summary>
        /// Mesh Prop Lines
        /// </summary>
        private VertexPositionColor[] Verts_PropBottom;

        /// <summary>
        /// Mesh Prop Lines
        /// </summary>
        private VertexPositionColor[] Verts_PropLeft;

        /// <summary>
        /// Mesh Prop Lines
        /// </summary>
        private VertexPositionColor[] Verts_PropRight;

        /// <summary>
        /// Primitive Buffer for the rendering engine. We must make a buffer for each mesh for the mesh positions.
        /// </summary>
        private VertexBuffer VBuffer_Land;

        /// <summary>
        /// Primitive Buffer for the rendering engine. We must make a buffer for each mesh for the mesh positions.
        /// </summary>
        private VertexBuffer VBuffer_Water; 

        /// <summary>
        /// Returns the field itself by reference, so a caller that assigns through it replaces
        /// Verts_Land for this mesh.
        /// </summary>
        internal ref VertexMultitextured[] GetVertsForPhysics => ref Verts_Land;

        /// <summary>
        /// The GPU requires indices to perform indexed triangle rendering. Instead of generating them on the fly, we can give them every time we wish to draw the object
        /// </summary>
        private short[] GetIndicesMesh;

        /// <summary>
        /// Indices for our Bounding Boxes
        /// </summary>
        private static short[] GetIndicesBounding = new short[] { 0, 1, 1, 2, 2, 3, 3, 0, 0, 4, 1, 5, 2, 6, 3, 7, 4, 5, 5, 6, 6, 7, 7, 4 };

        /// <summary>
        /// Stores all of the indices we use to draw the patches
        /// </summary>
        private static readonly short[] GetIndicesPropLines;

        /// <summary>
        /// Index buffer for the mesh on the graphics card
        /// </summary>
        private IndexBuffer Index_Buffer;

        /// <summary>
        /// Amount of prop lines we expect to have
        /// </summary>
        private static readonly int PropLinePrimCount;

        /// <summary>
        /// Colour Prop Lines
        /// </summary>
        private static readonly Color PropLineColour = new Color(Color.Green, 0.25f);

        /// <summary>
        /// Bounding Boxes we use for intersection tests on culling, phyiscs and mouse raycasting
        /// </summary>
        private BoundingBox GetBoundingBox;

        /// <summary>
        /// The base normals of each point in the same order generated
        /// </summary>
        private Vector3[] GetBaseNormals { get; set; }

        /// <summary>
        /// Defines whether a quadmesh node contains within it data for the water model or not.
        /// </summary>
        private bool EnableWaterMesh;

        /// <summary>
        /// The local level of detail colour for displaying a graphical representation of currently updated quadnodes.
        /// </summary>
        private Color GetBoundingColor { get; set; }

        #endregion

        #region Create Methods

        /// <summary>
        /// Static Constructor - Define Constant values and calculations for Patch Indices which us static quad nodes can use
        /// </summary>
        static QuadMesh()
        {
            // Builds the shared prop-line indices. Each of the MeshGridSize - 1 segments along an
            // edge gets two triangles over vertices 2i to 2i + 3. PropLinePrimCount is both the
            // running vertex base and, at the end, the triangle count, because each segment adds
            // two triangles and advances two vertices. With a grid of 9 that gives 8 segments, 48
            // indices, a PropLinePrimCount of 16 and a highest index of 17 against 18 vertices per
            // edge.
            int Index = 0;
            GetIndicesPropLines = new short[6 * (MeshGridSize - 1)];
            for (int i = 0; i < MeshGridSize - 1; i++)
            {
                GetIndicesPropLines[Index] = (short)PropLinePrimCount;
                GetIndicesPropLines[Index + 1] = (short)(2 + PropLinePrimCount);
                GetIndicesPropLines[Index + 2] = (short)(1 + PropLinePrimCount);
                GetIndicesPropLines[Index + 3] = (short)(2 + PropLinePrimCount);
                GetIndicesPropLines[Index + 4] = (short)(3 + PropLinePrimCount);
                GetIndicesPropLines[Index + 5] = (short)(1 + PropLinePrimCount);
                PropLinePrimCount += 2;
                Index += 6;
            }
            // Created by the static constructor on first use of QuadMesh, so the graphics device
            // must exist by then. All meshes share it.
            Shader_Bounding = new BasicEffect(Program.GameCore.GraphicsDevice);
        }

        /// <summary>
        /// Builds the land and water vertices, the indices, the normals and the property lines from the heightmap samples
        /// </summary>
        internal void Initialize(QuadNode NodeRef, HeightmapSample[] heightmap)
        {
            // Step order matters. GenerateMeshVertices sets QuadNodeRef.HasWater, which the water
            // check reads, and GetIndicesMesh must be set before GenerateBaselineNormals reads it.
            QuadNodeRef = NodeRef;
            // Reset our bounding data based off the landscape height
            GetBoundingBox.Min = new Vector3(float.MaxValue);
            // Inverted extremes let the first vertex set both corners; land and water vertices
            // then widen the box.
            GetBoundingBox.Max = new Vector3(float.MinValue);
            Verts_Land = GenerateMeshVertices(ref heightmap); // Create a Patch Mesh based on the number of Mesh Points Defined

            // If this planet is to have a water shader effect applied (therefore
            // has a water mesh inserted) AND the mesh contains points at or below zero, generate the mesh as well
            if (QuadNodeRef.UseWaterMesh && QuadNodeRef.HasWater) 
            {
                Verts_Water = GenerateWaterVertices(ref heightmap);
            }
            GetIndicesMesh = QuadStitching.GetIndices(QuadNodeRef.StitchRules); // Assign the static local indices to the object
            GenerateBaselineNormals(); // Generate a starting normal used for lighting
            CreatePropertyLines(ref heightmap);
        }

        /// <summary>
        /// Configures the terrain and water shaders, sends the vertex and index data to the GPU
        /// and registers this node for drawing.
        /// </summary>
        internal void CreateBuffers()
        {
            // Captured when the buffers are made. Verts_Water exists only if the same condition
            // held during Initialize.
            EnableWaterMesh = QuadNodeRef.UseWaterMesh && QuadNodeRef.HasWater;

            #region Shader Setup for Land and Water

            try
            {
                // Copy a reference to the shader and apply some new extra parameters
                Shader_Terrain = QuadNodeRef.GlobeRef.Shader_Terrain; // Configure our shader, applying lighting to it.
                // The effects belong to the globe and all its meshes share them, so a technique or
                // parameter set here applies to every mesh that uses them. xLightDirection is
                // overwritten with the sun direction on every draw.
                Shader_Terrain.CurrentTechnique = Shader_Terrain.Techniques["MultiTextured"];
                Shader_Terrain.Parameters["xAmbient"].SetValue(0.5f);
                Shader_Terrain.Parameters["xLightDirection"].SetValue(new Vector3(-0.5f, -1f, -0.5f));

                if (EnableWaterMesh)
                {
                    Shader_Water = QuadNodeRef.GlobeRef.Shader_Water;
                    Shader_Water.CurrentTechnique = Shader_Water.Techniques["MultiTextured"];
                    Shader_Water.Parameters["xAmbient"].SetValue(0.5f);
                    Shader_Water.Parameters["xLightDirection"].SetValue(new Vector3(-0.5f, -1f, -0.5f));
                }

            }
            catch (Exception e)
            {
                // A missing technique or parameter surfaces here, with the original exception kept
                // as the inner one.
                throw new Exception("Terrain or Water Shader Parameter Exception", e);
            }

            #endregion

            // Send our data to the GPU
            SetVertexBuffer();
            SetIndexBuffer();

            // Generate and Send additional water mesh buffers if needed
            if (EnableWaterMesh)
            {
                SetVertexBuffer_Water();
            }

            // Generate LOD Colour
            GetBoundingColor = Manager.Scene.ZoneLOD.ZoneBoundingBoxColor(QuadNodeRef.QuadLevel);

            // Record Data
            Manager.Developer.PlanetStats[QuadNodeRef.GlobeRef.PlanetID].QuadMeshCreated++;

            // Set that we have made our buffers.
            QuadNodeRef.GlobeRef.Event_DrawTerrain += QuadNodeRef.Draw_Terrain;
            QuadNodeRef.GlobeRef.Event_DrawBoundings += QuadNodeRef.Draw_Bounding;
            // Set last, after both draw handlers are subscribed. UpdateIndices uploads only once
            // this is true, and DestroyBuffers does nothing while it is false.
            BuffersCreated = true;
        }

        /// <summary>
        /// Creates the Vertex Buffer on the Graphics Device
        /// </summary>
        internal void SetVertexBuffer()
        {
            // Remove Old Data If Exists
            if (VBuffer_Land != null) VBuffer_Land.Dispose();

            // Creates the vertex buffer on the graphics device
            VBuffer_Land = new VertexBuffer(Program.GameCore.GraphicsDevice, VertexMultitextured.VertexDeclaration, Verts_Land.Length, BufferUsage.WriteOnly);

            // Send over the vertex data to the buffer
            VBuffer_Land.SetData(Verts_Land);
        }     

        /// <summary>
        /// Creates the Vertex Buffer on the Graphics Device
        /// </summary>
        private void SetVertexBuffer_Water()
        {
            // Remove Old Data If Exists
            if (VBuffer_Water != null) VBuffer_Water.Dispose();

            // Creates the vertex buffer on the graphics device
            VBuffer_Water = new VertexBuffer(Program.GameCore.GraphicsDevice, VertexMultitextured.VertexDeclaration, Verts_Water.Length, BufferUsage.WriteOnly);

            // Send over the vertex data to the buffer
            VBuffer_Water.SetData(Verts_Water);
        }

        /// <summary>
        /// Creates the Index Buffer on the Graphics Device
        /// </summary>
        private void SetIndexBuffer()
        {
            // Remove Old Data If Exists
            if (Index_Buffer != null) Index_Buffer.Dispose();

            // One Buffer per Quad Node
            Index_Buffer = new IndexBuffer(Program.GameCore.GraphicsDevice, IndexElementSize.SixteenBits, GetIndicesMesh.Length, BufferUsage.WriteOnly);
            // 16-bit indices are enough: a 9 by 9 grid has 81 vertices.
            Index_Buffer.SetData(GetIndicesMesh);
        }

        /// <summary>
        /// Create points across the square quad on a planetary scale... this isn't a full closed quad sphere just yet.
        /// 
        /// Regarding Additive Surface Rendering - useful for both shader procedural generation and adding some relivent
        /// noise and detail to an otherwise smooth sphere
        /// https://www.gamedev.net/forums/topic/545334-additive-surface-meshes-calculate-normals/
        /// </summary>
        private VertexMultitextured[] GenerateMeshVertices(ref HeightmapSample[] heightmap)
        {
            // heightmap is read as x * MeshGridSize + z and must hold at least MeshGridSize
            // squared samples, 81 for a grid of 9.
            VertexMultitextured[] verts = new VertexMultitextured[MeshGridSize * MeshGridSize];
            // Texture coordinates span 0 to this quad level's tile count across the grid; a count
            // of 4 gives a step of 0.5.
            float step = (float)Manager.Settings.TextureTileCounts[QuadNodeRef.QuadLevel] / (float)(MeshGridSize - 1);

            // Create the mesh points around our Image data
            for (int x = 0; x < MeshGridSize; x++)
            {
                for (int z = 0; z < MeshGridSize; z++)
                {
                    // Create Coordinates for this Position based on the Noise
                    // Using a Double Vector so we can work out world position on this planet and calculate correct real scale height
                    HeightmapSample hmData = heightmap[x * MeshGridSize + z];
                    VertexMultitextured vert = new VertexMultitextured()
                    {
                        Position = ConvertToMeshSpace(hmData.Vector) // For Low Float Precision
                    };

                    // Create Bounding Box so we can Cull this Mesh when it's not in Line of Sight
                    Vector3.Min(ref vert.Position, ref GetBoundingBox.Min, out GetBoundingBox.Min);
                    Vector3.Max(ref vert.Position, ref GetBoundingBox.Max, out GetBoundingBox.Max);

                    // Create Height Information (For texturing and drawing colour)
                    HeightStats(hmData.Height);
                    vert.TextureCoordinate = new Vector2(step * x, step * z);

                    // Generate Levels of each texture map from the height
                    float height = MathHelper.Clamp((float)hmData.Height, 0, 10000);

                    // Texture Sea Level
                    vert.TexWeights1.X = MathHelper.Clamp(1.0f - Math.Abs(height - 0) / 100f, 0, 1);

                    // Texture 2 (Hills)
                    vert.TexWeights1.Y = MathHelper.Clamp(1.0f - Math.Abs(height - 2500f) / 2500f, 0, 1);

                    // Texture 3 (Mountains)
                    vert.TexWeights1.Z = MathHelper.Clamp(1.0f - Math.Abs(height - 7500f) / 2500f, 0, 1);

                    // Snow
                    vert.TexWeights1.W = MathHelper.Clamp(1.0f - Math.Abs(height - 9500f) / 2500f, 0, 1);

                    // Beach
                    if (hmData.Height <= 0)
                    {
                        // Initialize reads this flag right after vertex generation to decide
                        // whether to build the water mesh.
                        QuadNodeRef.HasWater = true;
                        
                        if (!QuadNodeRef.UseWaterMesh)
                        {
                            // Any sample at or below zero has a clamped height of 0, so
                            // TexWeights1.X is 1 and this test always passes. Without a water mesh
                            // the whole sea weight moves to TexWeights2.X. The raw height, not the
                            // clamped one, selects this branch and feeds HeightStats.
                            if (vert.TexWeights1.X > 0.8f)
                            {
                                vert.TexWeights2.X = vert.TexWeights1.X;
                                vert.TexWeights1.X = 0;
                            }
                        }
                    }

                    // Normalise the weights
                    float total = vert.TexWeights1.X;
                    // The weights above are tents on the height clamped to 0..10000. Sea peaks at
                    // 0 and fades out by 100. Hills peak at 2500, mountains at 7500 and snow at
                    // 9500, each fading over 2500.
                    total += vert.TexWeights1.Y;
                    total += vert.TexWeights1.Z;
                    total += vert.TexWeights1.W;
                    total += vert.TexWeights2.X;
                    // Dividing by the sum makes the five weights add up to 1. At 7500, mountains 1
                    // and snow 0.2 become about 0.83 and 0.17.
                    vert.TexWeights1.X /= total;
                    vert.TexWeights1.Y /= total;
                    vert.TexWeights1.Z /= total;
                    vert.TexWeights1.W /= total;
                    vert.TexWeights2.X /= total;

                    // Stored at the index it was read from, so vertex order matches the heightmap
                    // and the stitched indices.
                    verts[x * MeshGridSize + z] = vert;
                }
            }
            return verts;
        }

        /// <summary>
        /// Create points across the square quad on a planetary scale for the water surface.
        /// </summary>
        private VertexMultitextured[] GenerateWaterVertices(ref HeightmapSample[] heightmap)
        {
            // Same grid and layout as the land vertices, so the land index buffer can draw it.
            VertexMultitextured[] verts = new VertexMultitextured[MeshGridSize * MeshGridSize];
            float step = (float)Manager.Settings.TextureTileCounts[QuadNodeRef.QuadLevel] / (float)(MeshGridSize - 1);

            // Create the mesh points around our Image data
            for (int x = 0; x < MeshGridSize; x++)
            {
                for (int z = 0; z < MeshGridSize; z++)
                {
                    // Using a Double Vector so we can work out world position on this planet
                    HeightmapSample hmData = heightmap[x * MeshGridSize + z];
                    VertexMultitextured vert = new VertexMultitextured()
                    {
                        Position = ConvertToMeshSpace(hmData.VectorWater) // Water surface is always zero
                    };

                    // Create Bounding Box so we can Cull this Mesh when it's not in Line of Sight
                    Vector3.Min(ref vert.Position, ref GetBoundingBox.Min, out GetBoundingBox.Min);
                    // Water points widen the same bounding box as the land.
                    Vector3.Max(ref vert.Position, ref GetBoundingBox.Max, out GetBoundingBox.Max);

                    // Draw Water Mesh Coordinates for the Terrain Overlay
                    vert.TextureCoordinate = new Vector2(step * x, step * z);
                    // VectorWater is in planet space, so normalising it gives a direction pointing
                    // straight out from the planet centre.
                    vert.Normal = Vector3.Normalize((Vector3)hmData.VectorWater);                    

                    verts[x * MeshGridSize + z] = vert;
                }
            }
            return verts;
        }

        /// <summary>
        /// Calculations for when we generate points on the quad grid. This records the highest and lowest points on this planet.
        /// </summary>
        private void HeightStats(double PointHeight)
        {
            // Tracks the lowest and highest raw heights across the whole planet, not only this
            // node.
            if (PointHeight < Manager.Developer.PlanetStats[QuadNodeRef.GlobeRef.PlanetID].LandHeight_Lowest)
            {
                Manager.Developer.PlanetStats[QuadNodeRef.GlobeRef.PlanetID].LandHeight_Lowest = PointHeight;
            }
            if (PointHeight > Manager.Developer.PlanetStats[QuadNodeRef.GlobeRef.PlanetID].LandHeight_Highest)
            {
                Manager.Developer.PlanetStats[QuadNodeRef.GlobeRef.PlanetID].LandHeight_Highest = PointHeight;
            }
        }

        /// <summary>
        /// Converts the dvector to mesh space, where the quad mesh is treated as it's own world with it's centre as relative zero
        /// </summary>
        private Vector3 ConvertToMeshSpace(DVector3 planetSpaceVector)
        {
            // The node centre is subtracted before the cast to single precision, so vertex values
            // are small offsets instead of planet-scale coordinates.
            return (Vector3)(planetSpaceVector - QuadNodeRef.PositionP);
        }

        /// <summary>
        /// Call this to change index types, this is now a simple call for the sake of being asynchronous
        /// </summary>
        internal void UpdateIndices(short[] indices)
        {
            // Apply changes from the background thread.
            GetIndicesMesh = indices;

            // Until CreateBuffers has run the new indices are only stored, and CreateBuffers
            // uploads whatever is stored at that point.
            if (BuffersCreated)
            {
                SetIndexBuffer();
            }
        }

        /// <summary>
        /// Create a LineFrame mesh overlay for visualising the patch quads in use
        /// </summary>
        private void CreatePropertyLines(ref HeightmapSample[] heightmap)
        {
            // Edge points: top is the first row (x = 0), bottom the last row, left the first
            // column (z = 0) and right the last column.
            DVector3[] top = new DVector3[MeshGridSize];
            DVector3[] bottom = new DVector3[MeshGridSize];
            DVector3[] left = new DVector3[MeshGridSize];
            DVector3[] right = new DVector3[MeshGridSize];
            int PointCount = MeshGridSize * 2;

            // Create an Array
            Verts_PropTop = new VertexPositionColor[PointCount];
            Verts_PropBottom = new VertexPositionColor[PointCount];
            Verts_PropLeft = new VertexPositionColor[PointCount];
            Verts_PropRight = new VertexPositionColor[PointCount];

            // Get the index at the start of the bottom of our Mesh
            int HeightmapIndex = MeshGridSize * MeshGridSize - MeshGridSize; 

            // Create meshes for the top, bottom, left and right property rendering lines
            for (int i = 0; i < MeshGridSize; i++)
            {
                // Create Vector representing the top and bottom of this quad with reference to the heightmap data
                top[i] = heightmap[i].Vector;
                // HeightmapIndex is 81 - 9 = 72 for a grid of 9, the first sample of the last row.
                bottom[i] = heightmap[i + HeightmapIndex].Vector;
                
                // Left (Left to Right)
                left[i] = heightmap[MeshGridSize * i].Vector;

                // Right  (Top to Bottom)
                right[i] = heightmap[MeshGridSize * i + MeshGridSize - 1].Vector;
            }

            // Rotate an offset to the direction of this quad to create a band around the points on the mesh
            int Index = 0;
            // The 0.25 offset is rotated to match this node's outward direction. Each edge point
            // becomes a pair a quarter unit to either side, and the pairs form a thin band of
            // MeshGridSize * 2 vertices.
            Matrix rotationMatrix = GalaxyMathHelper.UpdateBaseRotation(Matrix.Identity, DVector3.Normalize(QuadNodeRef.PositionP));
            Vector3 offsetForward = Vector3.Transform(new Vector3(0, 0.25f, 0), rotationMatrix);

            for (int i = 0; i < MeshGridSize; i++)
            {
                // Create vectors in Mesh Space
                Vector3 vTop = ConvertToMeshSpace(top[i]);
                Vector3 vBottom = ConvertToMeshSpace(bottom[i]);
                Vector3 vLeft = ConvertToMeshSpace(left[i]);
                Vector3 vRight = ConvertToMeshSpace(right[i]);

                // Offset a quarter meter either side of the point
                Verts_PropTop[Index] = new VertexPositionColor()
                {
                    Position = vTop + offsetForward,
                    Color = PropLineColour
                };
                Verts_PropTop[Index + 1] = new VertexPositionColor()
                {
                    Position = vTop - offsetForward,
                    Color = PropLineColour
                };

                // Bottom and left pairs are stored in the opposite order to top and right, which
                // reverses the winding of their triangles.
                Verts_PropBottom[Index] = new VertexPositionColor()
                {
                    Position = vBottom - offsetForward,
                    Color = PropLineColour
                };
                Verts_PropBottom[Index + 1] = new VertexPositionColor()
                {
                    Position = vBottom + offsetForward,
                    Color = PropLineColour
                };

                Verts_PropLeft[Index] = new VertexPositionColor()
                {
                    Position = vLeft - offsetForward,
                    Color = PropLineColour
                };
                Verts_PropLeft[Index + 1] = new VertexPositionColor()
                {
                    Position = vLeft + offsetForward,
                    Color = PropLineColour
                };

                Verts_PropRight[Index] = new VertexPositionColor()
                {
                    Position = vRight + offsetForward,
                    Color = PropLineColour
                };
                Verts_PropRight[Index + 1] = new VertexPositionColor()
                {
                    Position = vRight - offsetForward,
                    Color = PropLineColour
                };
                Index += 2;
            }
        }

        /// <summary>
        /// For Adding planetary normals to the meshes
        /// </summary>
        private void GenerateBaselineNormals()
        {
            // Each triangle's unnormalised cross product is added to its three corners, so larger
            // triangles weigh more in a vertex normal. The stitched indices decide which triangles
            // count.
            GetBaseNormals = new Vector3[MeshGridSize * MeshGridSize];
            for (int i = 0; i < GetIndicesMesh.Length / 3; i++)
            {
                int first = GetIndicesMesh[i * 3]; // p1
                int second = GetIndicesMesh[i * 3 + 1]; // p2
                int third = GetIndicesMesh[i * 3 + 2]; // p3
                Vector3 side1 = Verts_Land[first].Position - Verts_Land[third].Position; // v1
                Vector3 side2 = Verts_Land[first].Position - Verts_Land[second].Position; // v2

                // Cross the Height of the Points to Generate Normals
                Vector3 normal = Vector3.Cross(side1, side2);
                GetBaseNormals[first] += normal;
                GetBaseNormals[second] += normal;
                GetBaseNormals[third] += normal;
            }

            for (int i = 0; i < Verts_Land.Length; i++)
            {
                // Normalised only after every triangle is summed. The result also stays in
                // GetBaseNormals for neighbour averaging.
                GetBaseNormals[i].Normalize();
                Verts_Land[i].Normal = GetBaseNormals[i];
            }
        }

        /// <summary>
        /// We have now visibility for normals with neighbours.
        /// </summary>
        internal void UpdateNormals(QuadNode qNeighbour, Enum_NodeTypeNeighbour enNeighbourType, Enum_NodeTypeNeighbour enNeighbourEdge, Enum_NodeTypeChild enChildType)
        {
            // Only neighbours at the same quad level adjust normals; at other levels the edge
            // normals stay as they are.
            if (QuadNodeRef.QuadLevel == qNeighbour.QuadLevel)
            {
                UpdateNormals_SameLevel(qNeighbour.GetMesh, enNeighbourType, enNeighbourEdge);
            }
        }

        /// <summary>
        /// Update Normals where the neighbour is the same LOD
        /// </summary>
        private void UpdateNormals_SameLevel(QuadMesh qNeighbour, Enum_NodeTypeNeighbour enNeighbourType, Enum_NodeTypeNeighbour enNeighbourEdge)
        {
            // Averages this mesh's edge normals with the neighbour's base normals and writes only
            // this mesh's vertices; the neighbour updates its own side. Both sides use base
            // normals, so the order in which neighbours run does not change the result.
            Vector3[] verts = qNeighbour.GetBaseNormals;
            for (int i = 0; i < MeshGridSize; i++)
            {
                // For easy readability
                int thisIndex = 0; int thatIndex = 0;

                // Edge index for position i with a grid of 9: w gives 0 to 8, e gives 8, 17, ...
                // 80, s gives 72 to 80, and anything else gives 0, 9, ... 72. Point i of one edge
                // is paired with point i of the other.
                if (enNeighbourType == Enum_NodeTypeNeighbour.node_w)
                {
                    thisIndex = i;
                }
                else if (enNeighbourType == Enum_NodeTypeNeighbour.node_e)
                {
                    thisIndex = i * MeshGridSize + (MeshGridSize - 1);
                }
                else if (enNeighbourType == Enum_NodeTypeNeighbour.node_s)
                {
                    thisIndex = (MeshGridSize * (MeshGridSize - 1)) + i;
                }
                else
                {
                    thisIndex = i * MeshGridSize;
                }

                if (enNeighbourEdge == Enum_NodeTypeNeighbour.node_w)
                {
                    thatIndex = i;
                }
                else if (enNeighbourEdge == Enum_NodeTypeNeighbour.node_e)
                {
                    thatIndex = i * MeshGridSize + (MeshGridSize - 1);
                }
                else if (enNeighbourEdge == Enum_NodeTypeNeighbour.node_s)
                {
                    thatIndex = (MeshGridSize * (MeshGridSize - 1)) + i;
                }
                else
                {
                    thatIndex = i * MeshGridSize;
                }

                Vector3 normal = (GetBaseNormals[thisIndex] + verts[thatIndex]) / 2; // Weighted Average
                normal.Normalize();
                Verts_Land[thisIndex].Normal = normal; // Replace Normal Data
            }
        }

        /// <summary>
        /// Performs checks with Mouse Vectors. Each distance vector and rayIntersect has a cost, so we first check if the 
        /// bounding box is within range of the mouse before actually performing these checks
        /// </summary>
        internal void GetMousePicks(ref List<MousePickResult> arrResults)
        {
            // Only meshes visible to the camera can be picked
            CameraData camera = Manager.Cameras.GetCameraData;
            // Cheapest test first: the frustum, then the translated box within 500 units along the
            // ray, then every triangle.
            if (IsVisibleToCamera(camera))
            {
                // Check to see how far away our camera is from these coordinates
                DVector3 relativeCameraPos = (QuadNodeRef.GlobeRef.PositionS + QuadNodeRef.PositionP) - camera.PositionS;
                // The box is in mesh space. Adding the node's position relative to the camera puts
                // it in the same camera-relative space as the pick ray.
                BoundingBox Box = new BoundingBox(GetBoundingBox.Min + (Vector3)relativeCameraPos, GetBoundingBox.Max + (Vector3)relativeCameraPos);

                float? boundingIntersect = Manager.Input.GetMousePicker.IntersectDistance(Box);
                if (boundingIntersect.HasValue && boundingIntersect < 500f)
                {
                    Ray pickRay = Manager.Input.GetMousePicker.GetPickRay;

                    // Test the ray against each triangle of the mesh
                    if (MousePick_Full(camera, ref pickRay, out float? Intersec))
                    {
                        // We've hit the mesh (that's the hard part) - add information to our list in order to identify it later
                        MousePickResult p = new MousePickResult()
                        {
                            Pick_QuadNode = QuadNodeRef,
                            Pick_Distance = (float)Intersec,
                            Pick_Type = Enum_MousePickType.PickLandscape,
                            Pick_Location = camera.PositionS + (DVector3)(pickRay.Direction * (float)Intersec)
                        };
                        // Only meshes that are actually hit are added, and the caller chooses
                        // among the results.
                        arrResults.Add(p);
                    }
                }
            }
        }

        /// <summary>
        /// Brute Force Ray Triangle intersection testing to find the closest point of our mesh the ray intersects with.
        /// </summary>
        private bool MousePick_Full(CameraData camera, ref Ray pRay, out float? Intersec)
        {
            // Triangles are moved with the unscaled translation, which matches the pick ray rather
            // than the far-distance scaling used for drawing.
            Matrix m = GetWorldMatrixNoScale(camera);
            float? closestIntersection = null;

            for (int i = 0; i < GetIndicesMesh.Length / 3; i++)
            {
                // Get the indexes and then get the points correlating in the array
                int pt0 = GetIndicesMesh[i * 3];
                int pt1 = GetIndicesMesh[i * 3 + 1];
                int pt2 = GetIndicesMesh[i * 3 + 2];

                Vector3.Transform(ref Verts_Land[pt0].Position, ref m, out Vector3 t0);
                Vector3.Transform(ref Verts_Land[pt1].Position, ref m, out Vector3 t1);
                Vector3.Transform(ref Verts_Land[pt2].Position, ref m, out Vector3 t2);

                // Keeps the smallest hit distance over all triangles. With no hit, Intersec stays
                // null and the method returns false.
                MousePicker.RayIntersectsTriangle(ref pRay, ref t0, ref t1, ref t2, out float? currentIntersection);
                if (currentIntersection != null)
                {
                    if (closestIntersection != null)
                    {
                        // take the minimum distance from the camera to the mesh
                        if (currentIntersection < closestIntersection)
                        {
                            closestIntersection = currentIntersection;
                        }
                    }
                    else
                    {
                        // first intersection found to this mesh, we now have something to compare
                        closestIntersection = currentIntersection.Value;
                    }
                }
            }
            Intersec = closestIntersection;
            return closestIntersection != null;
        }

        /// <summary>
        /// For basic usage such as editing terrain, this is simpler.
        /// Ideally you would cast the ray in the MousePick class,
        /// get type, enumerate through a list and pick the closest chunk from there.
        /// </summary>
        internal bool PerformRayCast(ref Ray ray)
        {
            // Tests only the bounding box, not the triangles, so true means the ray reaches the
            // box.
            CameraData camera = Manager.Cameras.GetCameraData;
            DVector3 relativeCameraPos = (QuadNodeRef.GlobeRef.PositionS + QuadNodeRef.PositionP) - camera.PositionS;
            BoundingBox box = new BoundingBox(GetBoundingBox.Min + (Vector3)relativeCameraPos, GetBoundingBox.Max + (Vector3)relativeCameraPos);
            return ray.Intersects(box).HasValue;
        }

        #endregion

        #region Render Methods

        /// <summary>
        /// Render the mesh patch for this node
        /// </summary>
        internal void Draw_Terrain(CameraData camera)
        {
            Matrix worldMatrix = GetWorldMatrix(camera);

            #region Shader Effects

            Shader_Terrain.Parameters["xWorld"].SetValue(worldMatrix);
            Shader_Terrain.Parameters["xView"].SetValue(camera.View);
            Shader_Terrain.Parameters["xProjection"].SetValue(camera.Projection);
            // Set on every draw because all meshes of the globe share the effect, so each draw
            // must supply its own values.
            Shader_Terrain.Parameters["xLightDirection"].SetValue(QuadNodeRef.GlobeRef.SunDirection);

            #endregion

            // Apply the Render Passes - in this case Land. Had we more we could also
            // apply additional primitive buffer data for rendering multiple stream data.
            foreach (EffectPass pass in Shader_Terrain.CurrentTechnique.Passes)
            {
                // Both buffers are bound after the pass is applied. The triangle count is the
                // index count divided by three.
                pass.Apply();

                // Required Index Data To Draw
                Program.GameCore.GraphicsDevice.Indices = Index_Buffer;

                // Set our vertex buffer on the graphics card
                Program.GameCore.GraphicsDevice.SetVertexBuffer(VBuffer_Land); // This also sets the active stream data on the GPU 

                // Draw From a Buffered VertexBuffer on the Graphics Card
                Program.GameCore.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, GetIndicesMesh.Length / 3);
            }

            #region Water Shader Effects (If Needed)

            // Water reuses the land index buffer, which works because the water grid has the same
            // vertex layout.
            if (EnableWaterMesh == true && Manager.Settings.Set_Debug.EnableWaterMesh == true)
            {
                // Below sea level the cull mode is flipped so the water surface can be seen from
                // underneath. Afterwards it is set to CullCounterClockwise, not to the state in
                // force before.
                if(QuadNodeRef.GlobeRef.CameraAltitude < 0)
                {
                    Program.GameCore.GraphicsDevice.RasterizerState = RasterizerState.CullClockwise;
                }

                Shader_Water.Parameters["xWorld"].SetValue(worldMatrix);
                Shader_Water.Parameters["xView"].SetValue(camera.View);
                Shader_Water.Parameters["xProjection"].SetValue(camera.Projection);
                Shader_Water.Parameters["xLightDirection"].SetValue(QuadNodeRef.GlobeRef.SunDirection);

                foreach (EffectPass pass in Shader_Water.CurrentTechnique.Passes)
                {
                    pass.Apply();

                    // Required Index Data To Draw
                    Program.GameCore.GraphicsDevice.Indices = Index_Buffer;

                    // Set our vertex buffer on the graphics card
                    Program.GameCore.GraphicsDevice.SetVertexBuffer(VBuffer_Water); // This also sets the active stream data on the GPU 

                    // Draw From a Buffered VertexBuffer on the Graphics Card + Apply Index Buffer + Vertex Buffer
                    Program.GameCore.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, GetIndicesMesh.Length / 3);
                }

                if (QuadNodeRef.GlobeRef.CameraAltitude < 0)
                {
                    Program.GameCore.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
                }
            }

            #endregion

            // For Vanity Purposes we wanna know how many meshes are actually drawn on camera in the latest frame
            Manager.Developer.PlanetStats[QuadNodeRef.GlobeRef.PlanetID].NumberOfQuadMeshesRendered++;
        }

        /// <summary>
        /// Draw the bounding boxes for debugging and zone recognition purposes
        /// </summary>
        internal void Draw_BoundingBox(CameraData camera)
        {
            #region Shader Effects

            Shader_Bounding.View = camera.View;
            Shader_Bounding.Projection = camera.Projection;
            Shader_Bounding.World = GetWorldMatrix(camera);

            #endregion           

            Shader_Bounding.VertexColorEnabled = true;

            #region Generate Data

            // Built once from the box as it stands at the first draw, then reused.
            if (Verts_Bounding == null)
            {
                Verts_Bounding = new VertexPositionColor[8];

                // Get the corners of the bounding box
                Vector3[] ptCorners = this.GetBoundingBox.GetCorners();

                for (int i = 0; i < 8; i++)
                {
                    Verts_Bounding[i].Position = ptCorners[i];
                    Verts_Bounding[i].Color = GetBoundingColor;
                }
            }
            #endregion

            // Manual drawing
            foreach (EffectPass pass in Shader_Bounding.CurrentTechnique.Passes)
            {
                // 24 indices drawn as a LineList give the 12 edges of the box.
                pass.Apply();

                // Draw the Bounding Box in a LineList Wireframe Mode
                Program.GameCore.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.LineList, Verts_Bounding, 0, 8, GetIndicesBounding, 0, GetIndicesBounding.Length / 2, VertexPositionColor.VertexDeclaration);
            }
        }

        /// <summary>
        /// Draw the 3D property markers
        /// </summary>
        internal void Draw_PropLines(CameraData camera)
        {
            // Prop lines are drawn only while the node's closest point is under 500 units.
            if (QuadNodeRef.ClosestPoint < 500)
            {
                #region Shader Effects

                Shader_Bounding.View = camera.View;
                Shader_Bounding.Projection = camera.Projection;
                Shader_Bounding.World = GetWorldMatrix(camera);

                #endregion

                Shader_Bounding.VertexColorEnabled = true;

                // Manual drawing
                foreach (EffectPass pass in Shader_Bounding.CurrentTechnique.Passes)
                {
                    // Each edge draws PropLinePrimCount triangles, 16 for a grid of 9, over its
                    // MeshGridSize * 2 vertices.
                    pass.Apply();

                    // Top - two triangles per 4 vertices so we can see the edges of the tile at all times
                    Program.GameCore.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, Verts_PropTop, 0, Verts_PropTop.Length, GetIndicesPropLines, 0, PropLinePrimCount, VertexPositionColor.VertexDeclaration);

                    // Bottom
                    Program.GameCore.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, Verts_PropBottom, 0, Verts_PropBottom.Length, GetIndicesPropLines, 0, PropLinePrimCount, VertexPositionColor.VertexDeclaration);

                    // Left
                    Program.GameCore.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, Verts_PropLeft, 0, Verts_PropLeft.Length, GetIndicesPropLines, 0, PropLinePrimCount, VertexPositionColor.VertexDeclaration);

                    // Right
                    Program.GameCore.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, Verts_PropRight, 0, Verts_PropRight.Length, GetIndicesPropLines, 0, PropLinePrimCount, VertexPositionColor.VertexDeclaration);
                }
            }
        }

        #endregion

        #region Culling

        /// <summary>
        /// Check to see if this object requires drawing before drawing the object
        /// </summary>
        internal bool IsVisibleToCamera(CameraData camera)
        {
            DVector3 relativeCameraPos = (QuadNodeRef.GlobeRef.PositionS + QuadNodeRef.PositionP) - camera.PositionS;
            BoundingBox translatedBoundingBox = new BoundingBox(GetBoundingBox.Min + (Vector3)relativeCameraPos, GetBoundingBox.Max + (Vector3)relativeCameraPos);
            // The box is rejected as soon as it lies wholly in front of any single plane.
            // Intersecting every plane or lying behind them counts as visible.
            return Manager.Cameras.GetFrustrumPlanes.All(plane => translatedBoundingBox.Intersects(plane) != PlaneIntersectionType.Front);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Get World Matrix with no scale
        /// </summary>
        private Matrix GetWorldMatrixNoScale(CameraData camera)
        {
            // Translation (Floating Origin)
            return Matrix.CreateTranslation((Vector3)(QuadNodeRef.PositionS - camera.PositionS));
        }

        /// <summary>
        /// Scale (Logarithmic Zoom) and Translation
        /// </summary>
        private Matrix GetWorldMatrix(CameraData camera)
        {
            Matrix scaleMatrix;
            Matrix translateMatrix;
            // Beyond a quarter of the far clipping plane, the node is moved in to a compressed
            // distance and scaled down by the same ratio. Its direction and apparent size stay the
            // same while it remains inside the far plane. With a far plane of 1,000,000, the
            // threshold is 250,000 and invertFarClip is 750,000. A node 1,000,750,000 units away
            // is then drawn at about 724,000 units with a scale of about 0.00072. As distance
            // grows, the drawn distance approaches the far plane.
            DVector3 relativePosition = QuadNodeRef.PositionS - camera.PositionS; // Meters from Camera
            double distanceToCamera = relativePosition.Length();
            double clippingPlane_Far = Manager.Settings.Set_General.ClippingPlane_Far * 0.25d;

            if (distanceToCamera > clippingPlane_Far)
            {
                //    Paper: Outerra ; How to shrink the whole universe by 35%
                //    You apply the normalized value for scaling and, at same time, set the translation (converted to single float) to the position you used to normalize it.
                //    http://outerra.blogspot.com/2012/11/maintaining-float-precision-at-impossible.html
                //    https://hal.inria.fr/hal-00942452/document

                // Configure Inverse Camera World
                double invertFarClip = Manager.Settings.Set_General.ClippingPlane_Far - clippingPlane_Far;

                // Determine Factor
                double newDistance = (clippingPlane_Far + invertFarClip * (1 - Math.Exp((invertFarClip - distanceToCamera) / 1000000000d)));
                DVector3 reverseScale = DVector3.Normalize(relativePosition) * newDistance;
                scaleMatrix = Matrix.CreateScale((float)(newDistance / distanceToCamera));
                translateMatrix = Matrix.CreateTranslation((Vector3)(reverseScale));
            }
            else
            {
                scaleMatrix = Matrix.Identity;
                translateMatrix = Matrix.CreateTranslation((Vector3)(relativePosition));
            }

            // Scale comes before translation, so the node shrinks about its own origin before it
            // is placed.
            return scaleMatrix * translateMatrix;
        }

        #endregion

        #region BaseClass

        /// <summary>
        /// Dispose Managers but Keep References until Explicit Changes in Manager
        /// </summary>
        public void Dispose()
        {
            DestroyBuffers();
        }

        /// <summary>
        /// Should a Quadnode Contain Surface Data, this function removes it from the Graphics Card to conserve space
        /// </summary>
        internal void DestroyBuffers()
        {
            // Acts only while buffers exist and clears BuffersCreated, so repeated calls do
            // nothing. The vertex and index arrays are kept, so CreateBuffers can upload them
            // again.
            if (BuffersCreated)
            {
                // Record Data
                Manager.Developer.PlanetStats[QuadNodeRef.GlobeRef.PlanetID].QuadMeshDestroyed++;

                // Clear Resources
                if (VBuffer_Land != null) VBuffer_Land.Dispose();
                if (VBuffer_Water != null) VBuffer_Water.Dispose();
                if (Index_Buffer != null) Index_Buffer.Dispose();

                // Kill Object - allow garbage collection
                VBuffer_Land = null;
                VBuffer_Water = null;
                Index_Buffer = null;

                // Remove Events                
                QuadNodeRef.GlobeRef.Event_DrawTerrain -= QuadNodeRef.Draw_Terrain;
                QuadNodeRef.GlobeRef.Event_DrawBoundings -= QuadNodeRef.Draw_Bounding;
                // Removing a handler that was never added leaves the event unchanged.
                QuadNodeRef.GlobeRef.Event_DrawPropLines -= Draw_PropLines;
                BuffersCreated = false;
            }
        }

        #endregion
    }
}
