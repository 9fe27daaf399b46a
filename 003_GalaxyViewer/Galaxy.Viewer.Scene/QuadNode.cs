/*
 * Maintains one square patch of a planet's terrain as a node in a quadtree whose level number
 * drops by one per split, so level 0 never splits. Initialize samples a heightmap, builds the
 * QuadMesh and registers zone-level nodes with the Planet. LoopUpdate_SignificantMovement then
 * walks the tree from a camera position, splitting near leaves that are above the horizon and
 * merging those that are not. UpdateNeighbour runs top-down afterwards, giving each child its four
 * neighbours and redoing leaf normals and stitched indices where a neighbour is coarser. Dispose
 * tears down the subtree and reverses the stats and zone registration.
 */
namespace Galaxy.Viewer.Scene
{
    using BepuPhysics;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.Xna.Framework;
    using Galaxy.Viewer.Cameras;
    using Galaxy.Viewer.Universe;
    using Galaxy.Viewer.Physics;
    using Galaxy.Viewer.Input;
    using Galaxy.Viewer.Utils;
    using Galaxy.Common.Utils;
    internal class QuadNode : IDisposable
    {
        #region Declarations
        // Node's Children And Neighbours
        private Dictionary<Enum_NodeTypeNeighbour, QuadNode> NeighbourNodeArray;
        /// <summary>
        /// Holds the four children while HasChildren is true. It is keyed by quadrant so
        /// UpdateNeighbour and GetChildNode can pick a specific child.
        /// </summary>
        private Dictionary<Enum_NodeTypeChild, QuadNode> ChildNodeArray;

        // Stitch Support
        private DVector3 UVector;
        private DVector3 VVector;
        /// <summary>
        /// Offset of the face plane from the origin. Split passes it to every child together with
        /// that child's own extents.
        /// </summary>
        private DVector3 PlaneNormalVector;
        /// <summary>
        /// Nine planet-space surface points in a 3×3 pattern (corners, edge midpoints, centre),
        /// chosen by CollectHeightmapSamples. They drive the distance and horizon tests and the
        /// centre position.
        /// </summary>
        private DVector3[] PlanetSpaceVertexSamples;
        /// <summary>
        /// Stays false until the leaf has blended its edge normals once. This forces the first
        /// UpdateNeighbour pass to do the work even when the stitch rules equal the default ones.
        /// </summary>
        private bool FirstUpdateNormalized;
        /// <summary>
        /// For each side, records which edge of the neighbour touches this node, as given by
        /// SetNeighbourNode. It is read only at GlobeRef.MaxQuadLevel.
        /// </summary>
        private readonly Dictionary<Enum_NodeTypeNeighbour, Enum_NodeTypeNeighbour> EdgeBlendTargets;
        #endregion
        #region Properties
        //Quad Description
        internal int QuadLevel { get; private set; }
        /// <summary>
        /// MD5-based id for zone-level nodes and Guid.Empty for all others. Dispose checks it to
        /// decide whether to unregister from the planet.
        /// </summary>
        internal Guid NodeHash { get; private set; }
        /// <summary>
        /// Distance from the last camera position to the nearest of the nine samples.
        /// GetDistanceFrom sets it as a side effect.
        /// </summary>
        internal double ClosestPoint { get; private set; }

        // Associated Classes
        internal Planet PlanetRef { get; private set; }
        internal Globe GlobeRef { get; private set; }
        internal QuadNode ParentNode { get; private set; }
        internal QuadMesh GetMesh { get; private set; }
        internal ZoneBase QuadZone { get; set; }

        // Mesh properties and settings info
        private QuadNodeExtents Extents { get; set; }
        /// <summary>
        /// Patch centre projected onto the sphere in planet space. PositionS adds the globe's own
        /// position to it.
        /// </summary>
        internal DVector3 PositionP { get; private set; }
        internal DVector3 PositionS { get; private set; }
        /// <summary>
        /// Index 4 is the centre of the 3×3 sample set.
        /// </summary>
        internal DVector3 GetCenterVertexPos => PlanetSpaceVertexSamples[4];
        /// <summary>
        /// The centre sample's direction scaled to the bare globe radius, which is the centre point
        /// with its terrain height removed.
        /// </summary>
        internal DVector3 GetSeaLevelAnchor => DVector3.Normalize(GetCenterVertexPos) * GlobeRef.Radius;
        internal bool UseWaterMesh { get; private set; }
        internal bool HasWater { get; set; }

        // Flags for Nodes
        private bool HasChildren { get; set; }
        internal bool IsAboveHorizonToCamera { get; private set; }
        /// <summary>
        /// Closest sample distance divided by the patch's approximate width. A value below 1 counts
        /// as close enough to split.
        /// </summary>
        internal double DistanceToWidthRatio { get; private set; }
        internal QuadStitchRules StitchRules { get; set; }

        // Physics
        internal StaticHandle PhysicsHandle { get; set; }
        #endregion

        #region Constructor
        // QuadNode does not add parameters to contructor, because the Node is passed off to the Child constructor. 
        internal QuadNode(Planet planetRef, Globe globeRef, int quadLevel, QuadNode parentNode)
        {
            // Assign static thread safe variables
            QuadLevel = quadLevel;
            PlanetRef = planetRef;
            GlobeRef = globeRef;
            ParentNode = parentNode;
            GetMesh = new QuadMesh();
            StitchRules = new QuadStitchRules();
            PhysicsHandle = PhysicsEntity.StaticHandleNull;

            // Create Collections and Arrays
            NeighbourNodeArray = new Dictionary<Enum_NodeTypeNeighbour, QuadNode>();
            ChildNodeArray = new Dictionary<Enum_NodeTypeChild, QuadNode>();
            EdgeBlendTargets = new Dictionary<Enum_NodeTypeNeighbour, Enum_NodeTypeNeighbour>();
        }

        // Second part to the Quad Constructor to take parameters
        internal void Initialize(DVector3 planeNormalVector, DVector3 uVector, DVector3 vVector, QuadNodeExtents extents)
        {
            PlaneNormalVector = planeNormalVector;
            UVector = uVector;
            VVector = vVector;
            Extents = extents;

            // Set the Position of the of Centre of this Quad.
            PositionP = PlaneNormalVector + (UVector * (Extents.North + Extents.Width / 2));
            PositionP += VVector * (Extents.West + (Extents.Width / 2));

            // Keep for Max Quad Size, Plane Centre Point Reference.
            PositionP = PositionP.ProjectUnitPlaneToUnitSphere()* GlobeRef.Radius;
            PositionS = GlobeRef.PositionS + PositionP;

            // Performance Info/ Log-ging..
            Manager.Developer.Planet_QuadCreated(GlobeRef.PlanetID, QuadLevel);

            // Water Check To Help With Rendering Spped/ Depth Colouring
            UseWaterMesh = QuadLevel < Globe.WaterThreshold;

            // Generate Mesh
            var hAttributes = new HeightmapDefinition();
            {
                // Spacing between grid samples in plane units. Example: Width 2 with a grid size
                // of 33 gives 2/32 = 0.0625.
                hAttributes.Stride = extents.Width / (QuadMesh.MeshGridSize - 1);
                hAttributes.PlaneNormalVector = planeNormalVector;
                hAttributes.UVector = uVector;
                hAttributes.VVector = vVector;
                hAttributes.Extents = Extents;
                hAttributes.QuadLevel = QuadLevel;
                hAttributes.PlanetRadius = GlobeRef.Radius;
                hAttributes.UseWaterMesh = UseWaterMesh;
            }
            var heightmapSamples = Manager.Scene.HeightMapGenerator.GenerateHeightmapSamples(hAttributes);
            // Picks the nine reference points from the same samples that the mesh is built from.
            CollectHeightmapSamples(heightmapSamples);
            GetMesh.Initialize(this, heightmapSamples);

            // If no Neighbours, then add all to empty array
            if (NeighbourNodeArray.Count == 0)
            {
                // Neighbours set through SetNeighbourNode before Initialize are kept. Otherwise
                // these null entries let UpdateNeighbour assign all four sides by indexer.
                NeighbourNodeArray.Add(Enum_NodeTypeNeighbour.node_n, null);
                NeighbourNodeArray.Add(Enum_NodeTypeNeighbour.node_e, null);
                NeighbourNodeArray.Add(Enum_NodeTypeNeighbour.node_s, null);
                NeighbourNodeArray.Add(Enum_NodeTypeNeighbour.node_w, null);
            }

            SetZoneStatus();
        }

        /// <summary>
        /// Hashing the level plus the position string gives the same id whenever a node at the same
        /// place and level is rebuilt after a merge.
        /// </summary>
        private void SetZoneStatus()
        {
            // If it's a valid zone, then track it
            if (Manager.Scene.ZoneLOD.IsValidZone(QuadLevel))
            {
                // Setup Metadata for the Zone System
                NodeHash = BaseUtils.CalculateMD5Hash(QuadLevel.ToString() + PositionP.ToString());
                PlanetRef.QuadNodeCreated(this);
            }
            else
                NodeHash = Guid.Empty;
        }

        #endregion
        #region Methods

        #region Print Objects
        /// <summary>
        /// Recursively adds this subtree's counts to the report. A node counts as having a mesh
        /// only while its buffers exist.
        /// </summary>
        internal void Debug_Report(QuadNodeReport report)
        {
            report.Nodes_Total += 1;
            if (HasChildren && GetMesh.BuffersCreated)
                report.Nodes_WithChildAndMesh += 1;

            if (GetMesh.BuffersCreated)
                report.Nodes_WithMesh += 1;
            else
                report.Nodes_WithOutMesh += 1;

            // ZoneLevelCount has five slots, so only levels 0 to 4 are counted per level.
            if (QuadLevel < 5)
                report.ZoneLevelCount[QuadLevel] += 1;

            if (HasChildren)
            {
                foreach (QuadNode c in ChildNodeArray.Values)
                    c.Debug_Report(report);
            }
        }
        #endregion
        /// <summary>
        /// Refreshes the distance and horizon state, then splits or merges this node. It then
        /// recurses into the children, including ones just created, or on a leaf recreates the mesh
        /// buffers that Split released.
        /// </summary>
        internal void LoopUpdate_SignificantMovement(DVector3 camLocationPS)
        {
            // Calculate Distance from Vertices
            DVector3 closestVertex = GetDistanceFrom(camLocationPS);
            // Width is in unit-plane units, so multiplying by Radius approximates the patch width.
            // Example: Width 0.25 and Radius 6000 give 1500. A closest point 1200 away gives 0.8
            // and allows a split, while 3000 away gives 2.0 and forces a merge.
            DistanceToWidthRatio = ClosestPoint / (Extents.Width * GlobeRef.Radius);
            // Both values must be computed before ShouldSplit and ShouldMerge, which read them.
            IsAboveHorizonToCamera = CalculateIsAboveHorizonToCamera(camLocationPS, closestVertex);

            // Split quads into octants if close to location
            if (ShouldSplit())
                Split();
            // or, collapse quad into a single node if outside camera bounds
            else if (ShouldMerge())
                Merge();

            if (HasChildren)
            {
                foreach (var child in ChildNodeArray.Values)
                    child.LoopUpdate_SignificantMovement(camLocationPS);
            }
            else
            {
                // A leaf that was just merged, or never had buffers, gets them here. A node with
                // children gets none.
                if (!GetMesh.BuffersCreated)
                    GetMesh.CreateBuffers();
            }
        }
        /// <summary>
        /// Must run on a parent before its children, as the recursion does, because each child
        /// reads its parent's neighbours. Cross-edge neighbours come from the adjacent quadrant of
        /// the parent's neighbour, and inner ones from siblings. GetChildNode returns an unsplit
        /// neighbour itself, so that slot then holds a coarser node.
        /// </summary>
        internal void UpdateNeighbour()
        {
            if (ParentNode != null)
            {
                #region Setting Neighbour Nodes
                switch (Extents.enNodeType)
                {
                    // Example: the north-east child's northern neighbour is the south-east child
                    // of the parent's northern neighbour. Its southern neighbour is its own
                    // sibling node_se.
                    case Enum_NodeTypeChild.node_ne:
                        NeighbourNodeArray[Enum_NodeTypeNeighbour.node_n] = ParentNode.GetNeighbourNode(Enum_NodeTypeNeighbour.node_n).GetChildNode(Enum_NodeTypeChild.node_se);
                        NeighbourNodeArray[Enum_NodeTypeNeighbour.node_e] = ParentNode.GetNeighbourNode(Enum_NodeTypeNeighbour.node_e).GetChildNode(Enum_NodeTypeChild.node_nw);
                        NeighbourNodeArray[Enum_NodeTypeNeighbour.node_s] = ParentNode.GetChildNode(Enum_NodeTypeChild.node_se);
                        NeighbourNodeArray[Enum_NodeTypeNeighbour.node_w] = ParentNode.GetChildNode(Enum_NodeTypeChild.node_nw);
                        break;
                    case Enum_NodeTypeChild.node_nw:
                        NeighbourNodeArray[Enum_NodeTypeNeighbour.node_n] = ParentNode.GetNeighbourNode(Enum_NodeTypeNeighbour.node_n).GetChildNode(Enum_NodeTypeChild.node_sw);
                        NeighbourNodeArray[Enum_NodeTypeNeighbour.node_e] = ParentNode.GetChildNode(Enum_NodeTypeChild.node_ne);
                        NeighbourNodeArray[Enum_NodeTypeNeighbour.node_s] = ParentNode.GetChildNode(Enum_NodeTypeChild.node_sw);
                        NeighbourNodeArray[Enum_NodeTypeNeighbour.node_w] = ParentNode.GetNeighbourNode(Enum_NodeTypeNeighbour.node_w).GetChildNode(Enum_NodeTypeChild.node_ne);
                        break;
                    case Enum_NodeTypeChild.node_se:
                        NeighbourNodeArray[Enum_NodeTypeNeighbour.node_n] = ParentNode.GetChildNode(Enum_NodeTypeChild.node_ne);
                        NeighbourNodeArray[Enum_NodeTypeNeighbour.node_e] = ParentNode.GetNeighbourNode(Enum_NodeTypeNeighbour.node_e).GetChildNode(Enum_NodeTypeChild.node_sw);
                        NeighbourNodeArray[Enum_NodeTypeNeighbour.node_s] = ParentNode.GetNeighbourNode(Enum_NodeTypeNeighbour.node_s).GetChildNode(Enum_NodeTypeChild.node_ne);
                        NeighbourNodeArray[Enum_NodeTypeNeighbour.node_w] = ParentNode.GetChildNode(Enum_NodeTypeChild.node_sw);
                        break;
                    case Enum_NodeTypeChild.node_sw:
                        NeighbourNodeArray[Enum_NodeTypeNeighbour.node_n] = ParentNode.GetChildNode(Enum_NodeTypeChild.node_nw);
                        NeighbourNodeArray[Enum_NodeTypeNeighbour.node_e] = ParentNode.GetChildNode(Enum_NodeTypeChild.node_se);
                        NeighbourNodeArray[Enum_NodeTypeNeighbour.node_s] = ParentNode.GetNeighbourNode(Enum_NodeTypeNeighbour.node_s).GetChildNode(Enum_NodeTypeChild.node_nw);
                        NeighbourNodeArray[Enum_NodeTypeNeighbour.node_w] = ParentNode.GetNeighbourNode(Enum_NodeTypeNeighbour.node_w).GetChildNode(Enum_NodeTypeChild.node_se);
                        break;
                    default:
                        break;
                }
                #endregion
            }

            if (HasChildren)
            {
                foreach (var c in ChildNodeArray.Values)
                    c.UpdateNeighbour();
            }
            else
            {
                // Very important. If we find out that any of the neighbours are not on same level, we need to "stitch" appropriat side.
                var stitching = new QuadStitchRules();
                // A higher level means a larger, unsplit neighbour, so that edge must be stitched
                // to the neighbour's coarser vertex spacing.
                stitching.s_east = NeighbourNodeArray[Enum_NodeTypeNeighbour.node_e].QuadLevel > QuadLevel;
                stitching.s_west = NeighbourNodeArray[Enum_NodeTypeNeighbour.node_w].QuadLevel > QuadLevel;
                stitching.s_north = NeighbourNodeArray[Enum_NodeTypeNeighbour.node_n].QuadLevel > QuadLevel;
                stitching.s_south = NeighbourNodeArray[Enum_NodeTypeNeighbour.node_s].QuadLevel > QuadLevel;

                // Normals and indices are redone on the first pass and whenever the set of coarser
                // sides changes.
                if (!FirstUpdateNormalized || StitchRules != stitching)
                {
                    // At MaxQuadLevel the touching edge of each neighbour comes from
                    // EdgeBlendTargets, which needs SetNeighbourNode for all four sides. Below
                    // that level the opposite side is used, so the east edge meets the neighbour's
                    // west edge.
                    if (QuadLevel == GlobeRef.MaxQuadLevel)
                    {
                        GetMesh.UpdateNormals(NeighbourNodeArray[Enum_NodeTypeNeighbour.node_e], Enum_NodeTypeNeighbour.node_e, EdgeBlendTargets[Enum_NodeTypeNeighbour.node_e], Extents.enNodeType);
                        GetMesh.UpdateNormals(NeighbourNodeArray[Enum_NodeTypeNeighbour.node_s], Enum_NodeTypeNeighbour.node_s, EdgeBlendTargets[Enum_NodeTypeNeighbour.node_s], Extents.enNodeType);
                        GetMesh.UpdateNormals(NeighbourNodeArray[Enum_NodeTypeNeighbour.node_n], Enum_NodeTypeNeighbour.node_n, EdgeBlendTargets[Enum_NodeTypeNeighbour.node_n], Extents.enNodeType);
                        GetMesh.UpdateNormals(NeighbourNodeArray[Enum_NodeTypeNeighbour.node_w], Enum_NodeTypeNeighbour.node_w, EdgeBlendTargets[Enum_NodeTypeNeighbour.node_w], Extents.enNodeType);
                    }
                    else
                    {
                        GetMesh.UpdateNormals(NeighbourNodeArray[Enum_NodeTypeNeighbour.node_e], Enum_NodeTypeNeighbour.node_e, Enum_NodeTypeNeighbour.node_w, Extents.enNodeType);
                        GetMesh.UpdateNormals(NeighbourNodeArray[Enum_NodeTypeNeighbour.node_s], Enum_NodeTypeNeighbour.node_s, Enum_NodeTypeNeighbour.node_n, Extents.enNodeType);
                        GetMesh.UpdateNormals(NeighbourNodeArray[Enum_NodeTypeNeighbour.node_n], Enum_NodeTypeNeighbour.node_n, Enum_NodeTypeNeighbour.node_s, Extents.enNodeType);
                        GetMesh.UpdateNormals(NeighbourNodeArray[Enum_NodeTypeNeighbour.node_w], Enum_NodeTypeNeighbour.node_w, Enum_NodeTypeNeighbour.node_e, Extents.enNodeType);
                    }

                    FirstUpdateNormalized = true;

                    // Pushes the updated normals only when the leaf currently has GPU buffers.
                    if (GetMesh.BuffersCreated)
                        GetMesh.SetVertexBuffer();

                    StitchRules = stitching;
                    // Swaps in the index set that matches the new rules.
                    Manager.Scene.QuadStitcher.UpdateNodeStitch(GetMesh, StitchRules);
                }
            }
        }
        /// <summary>
        /// Sets one side's neighbour and which edge of that neighbour touches this node.
        /// </summary>
        internal void SetNeighbourNode(Enum_NodeTypeNeighbour enNType, Enum_NodeTypeNeighbour enEdgeTarget, QuadNode nNode)
        {
            NeighbourNodeArray[enNType] = nNode;
            EdgeBlendTargets[enNType] = enEdgeTarget;
        }
        /// <summary>
        /// Follows ParentNode links up to the ancestor at quadLevel. Example: a level 2 node asked
        /// for level 4 returns its grandparent. Asked for level 1, it returns null because levels
        /// only rise going up.
        /// </summary>
        internal static QuadNode GetParentNode(QuadNode qNode, int quadLevel)
        {
            if (qNode.QuadLevel == quadLevel)
                return qNode;

            if (qNode.QuadLevel > quadLevel)
                return null;

            return GetParentNode(qNode.ParentNode, quadLevel);
        }

        /// <summary>
        /// Falls back to this node when the quadrant is absent, so neighbour lookups land on the
        /// nearest existing node instead of failing.
        /// </summary>
        private QuadNode GetChildNode(Enum_NodeTypeChild enNType)
        {
            if (ChildNodeArray.ContainsKey(enNType))
                return ChildNodeArray[enNType];

            return this;
        }
        /// <summary>
        /// Throws only when the side has no entry at all; a null entry is returned as is.
        /// </summary>
        private QuadNode GetNeighbourNode(Enum_NodeTypeNeighbour enNType)
        {
            if (NeighbourNodeArray.ContainsKey(enNType))
                return NeighbourNodeArray[enNType];

            throw new Exception("Neighbour Node Not Found!");
        }

        #region Spliting and Merging
        /// <summary>
        /// Only an unsplit node above level 0 that is both close and above the horizon splits.
        /// </summary>
        private bool ShouldSplit()
        {
            var shouldSplit = false;
            shouldSplit = !HasChildren && QuadLevel > 0;

            // Check if the quad is close enough to stil quad.
            shouldSplit = shouldSplit && IsMeshCloseAndVisible();

            return shouldSplit;
        }
        /// <summary>
        /// Creates one child per quadrant at one level lower, each added before its Initialize
        /// runs. It then releases this node's buffers, which LoopUpdate_SignificantMovement
        /// recreates only if the node becomes a leaf again.
        /// </summary>
        private void Split()
        {
            HasChildren = true;

            var rawChildNodes = Extents.Split();
            foreach (var dim in rawChildNodes)
            {
                var c = new QuadNode(PlanetRef, GlobeRef, QuadLevel - 1, this);
                ChildNodeArray.Add(dim.enNodeType, c);
                c.Initialize(PlaneNormalVector, UVector, VVector, dim);
            }
            GetMesh.DestroyBuffers();
        }
        /// <summary>
        /// Uses the negation of the split test, so a node merges as soon as it stops qualifying for
        /// a split.
        /// </summary>
        private bool ShouldMerge()
        {
            var shouldMerge = false;
            shouldMerge = HasChildren
                            && !IsMeshCloseAndVisible();

            return shouldMerge;
        }
        private void Merge()
        {
            DisposeSubNodes();
        }
        #endregion
        /// <summary>
        /// Both conditions come from the latest LoopUpdate_SignificantMovement pass.
        /// </summary>
        private bool IsMeshCloseAndVisible()
        {
            var isMeshCloseAndVisible = false;

            isMeshCloseAndVisible = IsAboveHorizonToCamera
                                  && DistanceToWidthRatio < 1;

            return isMeshCloseAndVisible;
        }
        private void CollectHeightmapSamples(HeightmapSample[] heightmapSamples)
        {
            // For an odd grid size, the middle of the row-major array is the centre vertex.
            // Example: a 33×33 grid has 1089 samples, and index 544 = 16·33 + 16.
            var center = heightmapSamples.Length / 2;
            // With a grid size of 33 the indices are: N-centre 16, NE 32, W-centre 528, E-centre
            // 560, SW 1056, S-centre 1072 and SE 1088.
            PlanetSpaceVertexSamples = new DVector3[9]
            {
                heightmapSamples[0].Vector, // NW
                heightmapSamples[(QuadMesh.MeshGridSize/2)].Vector, // N-Centre
                heightmapSamples[(QuadMesh.MeshGridSize-1)].Vector, // NE

                heightmapSamples[(QuadMesh.MeshGridSize/2) * QuadMesh.MeshGridSize].Vector, // W-Centre
                heightmapSamples[center].Vector, // Centre
                heightmapSamples[(QuadMesh.MeshGridSize/2)* QuadMesh.MeshGridSize + (QuadMesh.MeshGridSize-1)].Vector, // E-Centre

                heightmapSamples[(QuadMesh.MeshGridSize)*(QuadMesh.MeshGridSize-1)].Vector, // SW
                heightmapSamples[(QuadMesh.MeshGridSize)*(QuadMesh.MeshGridSize-1) + QuadMesh.MeshGridSize/2].Vector, // S-Centre
                heightmapSamples[(QuadMesh.MeshGridSize)*(QuadMesh.MeshGridSize) - 1].Vector // SE
            };

            // Stores the mesh width for this planet and level once, while the stored value is
            // still 0. The width is the sum of segment lengths along the first row.
            if (Manager.Developer.PlanetStats[GlobeRef.PlanetID].dQuadStats[QuadLevel].qMeshWidth == 0)
            {
                double qmw = 0;
                for(int i =0; i < (QuadMesh.MeshGridSize-1); i++)
                {
                    qmw += DVector3.Distance(heightmapSamples[(i)].Vector, heightmapSamples[(i + 1)].Vector);
                }
                Manager.Developer.PlanetStats[GlobeRef.PlanetID].dQuadStats[QuadLevel].qMeshWidth = qmw;
            }
        }
        private DVector3 GetDistanceFrom(DVector3 LocationPS)
        {
            double minDistanceSquared = double.MaxValue;
            DVector3 result = PlanetSpaceVertexSamples[0];
            foreach (DVector3 v in PlanetSpaceVertexSamples)
            {
                double tempDistanceSquared = DVector3.DistanceSquared(LocationPS, v);
                if(tempDistanceSquared < minDistanceSquared)
                {
                    minDistanceSquared = tempDistanceSquared;
                    result = v;
                }
            }

            // The square root is taken once on the minimum, since comparing squared distances
            // picks the same vertex.
            ClosestPoint = Math.Sqrt(minDistanceSquared);
            return result;
        }
        /// <summary>
        /// Compares the angle at the planet centre between camera and closest vertex with
        /// acos(0.8·R / camera distance). Example: R 1000 and a camera 2000 away give acos(0.4),
        /// about 66°. With the camera nearer than 0.8·R the argument exceeds 1, Math.Acos returns
        /// NaN and the result is false.
        /// </summary>
        private bool CalculateIsAboveHorizonToCamera(DVector3 camLocationPS, DVector3 closestVertex)
        {
            var v1 = DVector3.Normalize(camLocationPS);
            var v2 = DVector3.Normalize(closestVertex);
            var maxAngle = Math.Acos((GlobeRef.Radius * 0.8) / DVector3.Distance(DVector3.Zero, camLocationPS));
            var angle = Math.Acos(DVector3.Dot(v1,v2));

            return maxAngle > angle;
        }
        /// <summary>
        /// GetMesh is null after Dispose, and that case reports the node as not visible.
        /// </summary>
        private bool IsVisibleToCamera(CameraData camera)
        {
            bool result = false;
            if (GetMesh != null)
                result = GetMesh.IsVisibleToCamera(camera);
            return result;
        }
        /// <summary>
        /// Draws only this node's own mesh and does not recurse into children.
        /// </summary>
        internal void Draw_Terrain(CameraData camera)
        {
            if (IsAboveHorizonToCamera
                && IsVisibleToCamera(camera))
                GetMesh.Draw_Terrain(camera);
        }
        internal void Draw_Bounding(CameraData camera)
        {
            if (IsAboveHorizonToCamera
                && IsVisibleToCamera(camera))
                GetMesh.Draw_BoundingBox(camera);
        }

        /// <summary>
        /// Collects picks only from leaves that are above the horizon.
        /// </summary>
        internal void GetMousePicks(ref List<MousePickResult> results)
        {
            if (HasChildren)
            {
                foreach (var qn in ChildNodeArray.Values)
                    qn.GetMousePicks(ref results);
            }
            else
            {
                if(IsAboveHorizonToCamera)
                    GetMesh.GetMousePicks(ref results);
            }
        }

        /// <summary>
        /// Adds every leaf whose mesh reports a hit, with no horizon filter.
        /// </summary>
        internal void GetRayCollisions(ref List<QuadNode> results, ref Ray ray)
        {
            if (HasChildren)
            {
                foreach (var qn in ChildNodeArray.Values)
                    qn.GetRayCollisions(ref results, ref ray);
            }
            else
            {
                if(GetMesh.PerformRayCast(ref ray))
                    results.Add(this);
            }
        }

        #region Disposal
        /// <summary>
        /// Releases the mesh and unregisters zone nodes, which are those with a non-empty NodeHash.
        /// It then disposes the whole subtree and lowers the planet's node counts.
        /// </summary>
        public void Dispose()
        {
            if (GetMesh != null)
            {
                GetMesh.Dispose();
                GetMesh = null;
            }

            if(NodeHash != Guid.Empty)
                PlanetRef.QuadNodeDestroyed(this);

            DisposeSubNodes();
            NeighbourNodeArray.Clear();
            Manager.Developer.PlanetStats[PlanetRef.PlanetID].NumberOfQuadNodes--;

            Manager.Developer.PlanetStats[PlanetRef.PlanetID].dQuadStats[QuadLevel].qNodeCount--;
        }
        /// <summary>
        /// Clears HasChildren first. It iterates over a copy of the keys so that entries can be
        /// written during the loop.
        /// </summary>
        private void DisposeSubNodes()
        {
            HasChildren = false;

            foreach (var child in ChildNodeArray.Keys.ToList())
            {
                ChildNodeArray[child].Dispose();
                ChildNodeArray[child] = null;
            }
            ChildNodeArray.Clear();
        }

        
        #endregion
        
        #endregion
    }
}
