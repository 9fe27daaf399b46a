/*
 * Runs the scene for the current solar system. It builds each globe as six cube-face quad-tree
 * roots with linked edges, routes scene packets from the world server, sends zone-content requests
 * one queue entry at a time, and shares vertex and index buffers by reference count. The
 * constructor registers the frame, movement and draw callbacks, and Initialize registers network,
 * DRS and chat hooks. SetStarSystemRef has to run before LoginSequence_BuildSolarSystem and before
 * any of those callbacks fire, because they read CurrentStarSystem and CurrentPlanet without null
 * checks.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using BepuPhysics.Collidables;

using Galaxy.Common.Assets;
using Galaxy.Common.Utils;
using Galaxy.Common.Network;
using Galaxy.Common.Network.Packets;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Galaxy.Viewer.GUI;
using Galaxy.Viewer.Mesh;
using Galaxy.Viewer.Developer;
using Galaxy.Viewer.Universe;
using Galaxy.Viewer.Cameras;

namespace Galaxy.Viewer.Scene
{
    internal class Manager_Scene : ManagerBase
    {
        //Lookup table to assist in cube side creation
        private readonly IDictionary<Vector3, Vector3[]> FaceOrientations;

        //Neighbour Stitching
        internal readonly QuadStitching QuadStitcher;

        //HeightGenerator, Shared Between Globes
        internal readonly IHeightmapGenerator HeightMapGenerator;

        //Skybox Instance
        internal SkyBox GetSkyBox;

        //Packet Management
        internal PEncoder_Scene PacketEncoder;
        /// <summary>
        /// Pending zone-content requests, oldest first. Enqueue and dequeue happen under
        /// Lock_Requests, because CreateZoneRequest and the response handler can both reach the
        /// queue.
        /// </summary>
        private readonly Queue<NetRequest_ZoneContents> mRequestQueue;
        private readonly object Lock_Requests;
        /// <summary>
        /// True while a sent request is waiting for its response. CreateZoneRequest starts sending
        /// only when this is false. Otherwise World_ZoneContentsResponse continues the chain by
        /// calling MakeZoneRequest when the reply arrives.
        /// </summary>
        private bool RequestWaiting;

        //Level of Detail
        internal Controller_ZoneLOD ZoneLOD;

        //Current Solar system
        internal Guid CurrentPlanetID;
        /// <summary>
        /// Set together with CurrentPlanet in SetStarSystemRef. CurrentPlanet is looked up in this
        /// system's PlanetList by CurrentPlanetID.
        /// </summary>
        internal SolarSystem CurrentStarSystem;
        internal Planet CurrentPlanet;

        //Static Model Rendering
        internal ModelSeed SeedRenderer { get; private set; }

        //Stat entries
        private int UniqueIndexBuffers;
        /// <summary>
        /// The buffer stats are created in Initialize, not in the constructor. RequestBuffer and
        /// ReleaseBuffer write them, so neither may run before Initialize. UniqueIndexBuffers above
        /// counts the distinct index buffers that are alive.
        /// </summary>
        private StatEntry Stat_VBuff, Stat_IBuff;
        internal StatEntry Stat_CameraAlt, Stat_RemoteAvatars;
        private StatEntry Stat_MeshRendered;
        /// <summary>
        /// Counted up by other code and published by LoopUpdate_Frame, which then resets it to
        /// zero. ModelsRenderedLastFrame keeps the last published value, so the stat string is
        /// rebuilt only when the count changes.
        /// </summary>
        internal int ModelsRendered;
        private int ModelsRenderedLastFrame;

        //Scene Avatars
        internal Controller_SceneAvatars SceneAvatars;

        //Vertex & Index Buffers
        private readonly List<GalaxyBufferSet> Buffers;
        /// <summary>
        /// Guards the Buffers list and every RefCount change, so lookup, sharing and disposal
        /// decisions see one consistent list.
        /// </summary>
        private readonly object Lock_Buffer;

        /// <summary>
        /// Creates the controllers, the face lookup table and the stat entries, then subscribes the
        /// update and draw callbacks. The callbacks are registered before any planet is set, so
        /// they depend on SetStarSystemRef running before they are first raised.
        /// </summary>
        internal Manager_Scene()
        {
            ZoneLOD = new Controller_ZoneLOD();
            SceneAvatars = new Controller_SceneAvatars(this);
            QuadStitcher = new QuadStitching();
            HeightMapGenerator = new HeightmapGenerator();
            SeedRenderer = new ModelSeed();
            PacketEncoder = new PEncoder_Scene();
            mRequestQueue = new Queue<NetRequest_ZoneContents>();
            Buffers = new List<GalaxyBufferSet>();
            Lock_Buffer = new object();
            Lock_Requests = new object();

            //Lookup table to assist in converting a normal vector into a valid normal vector plus rotated version
            FaceOrientations = new Dictionary<Vector3, Vector3[]>
            {
                { Vector3.Up, new[] { Vector3.Backward, Vector3.Right } },
                { Vector3.Left, new[] { Vector3.Down, Vector3.Backward } },
                { Vector3.Right, new[] { Vector3.Down, Vector3.Forward } },
                { Vector3.Forward, new[] { Vector3.Down, Vector3.Left } },
                { Vector3.Backward, new[] { Vector3.Down, Vector3.Right } },
                { Vector3.Down, new[] { Vector3.Forward, Vector3.Right } }
            };

            //Stats
            Stat_CameraAlt = Manager.Developer.AddStat("Avatar", "Camera Altitude");
            Stat_MeshRendered = Manager.Developer.AddStat("Mesh", "Models Rendered");
            Stat_RemoteAvatars = Manager.Developer.AddStat("Avatar", "Remote Avatars");

            //Event Subscriptions
            Manager.TaskEvents.SubscribeUpdate(Enum_UpdateType.SigMovement, Enum_UpdateEventSort.Scene, LoopUpdate_SigMove);
            Manager.TaskEvents.SubscribeUpdate(Enum_UpdateType.Frame, Enum_UpdateEventSort.Scene, LoopUpdate_Frame);
            // Avatars get their own frame and per-second updates under the SceneAvatars sort key,
            // separate from this manager's planet frame update.
            Manager.TaskEvents.SubscribeUpdate(Enum_UpdateType.Frame, Enum_UpdateEventSort.SceneAvatars, SceneAvatars.LoopUpdate_Frame);
            Manager.TaskEvents.SubscribeUpdate(Enum_UpdateType.TimeSecond, Enum_UpdateEventSort.SceneAvatars, SceneAvatars.LoopUpdate_Second);
            Manager.TaskEvents.SubscribeDraw(Enum_MasterDrawSort.Scene, true, MasterDraw_Scene);
        }
        /// <summary>
        /// Hooks this manager into the world packet stream, the world DRS sequence and the
        /// "quadtree report" chat command. It also creates the vertex and index buffer stats.
        /// </summary>
        internal override void Initialize()
        {
            //Subscribe to the network
            Manager.Network.Subscribe_WorldPackets(Enum_Service.Scene, Handle_WorldPacket);

            //Subscribe to DRS events
            Manager.Gatekeeper.DRS_World.Subscribe(1, Enum_DRSOrder.Normal, Planet_DRSRequest);

            //Register a chat command
            Manager.Chat.Command_Add("quadtree report", Console_QuadTreeReport);

            //References
            Stat_VBuff = Manager.Developer.AddStat("Mesh", "Vertex Buffers");
            Stat_IBuff = Manager.Developer.AddStat("Mesh", "Index Buffers");
        }
        /// <summary>
        /// Triggered after successful login
        /// </summary>
        internal override void PostLogin()
        {
            //Create a sphere collision seed!
            SeedRenderer.BuildSeed();
        }

        #region "DRS Event"
        /// <summary>
        /// DRS step that registers with the scene by sending the avatar's appearance tagged
        /// ServerRegReply. The DRS task is completed only when the server's ServerRegReply packet
        /// reaches World_SceneRegister.
        /// </summary>
        private void Planet_DRSRequest()
        {
            //Register with the scene, sending a copy of your appearance
            Manager.Network.Planet_Send(PacketEncoder.Build_MyAppearance(Manager.Avatar.SceneAppearance, Enum_PackScene.ServerRegReply), false);
        }
        #endregion

        #region "Core Operations"
        /// <summary>
        /// Switches the scene to another planet. Requests still queued for the old planet are
        /// dropped so they are never sent. Avatars are reset for the new location.
        /// </summary>
        internal void SetStarSystemRef(Guid planetID, SolarSystem currentStarSystem)
        {
            CurrentPlanetID = planetID;
            CurrentStarSystem = currentStarSystem;
            // Relies on planetID being a key of the system's PlanetList.
            CurrentPlanet = CurrentStarSystem.PlanetList[planetID];

            //Clear any unfinished requests
            mRequestQueue.Clear();

            //Reset the scene avatar system
            SceneAvatars.TeleportReset();
        }
        /// <summary>
        /// Needs SetStarSystemRef to have run first, since it dereferences CurrentStarSystem. The
        /// star's globe is created before each planet's globe.
        /// </summary>
        internal void LoginSequence_BuildSolarSystem()
        {
            //Skybox
            GetSkyBox = new SkyBox();

            //Create Globes
            CurrentStarSystem.CreateStarGlobe();

            foreach (Planet curPlanet in CurrentStarSystem.PlanetList.Values)
            {
                curPlanet.CreatePlanetGlobe();
            }
        }
        /// <summary>
        /// Builds a globe whose depth limit comes from the radius. Each globe gets its own
        /// LayeredHeightGenerator, not the shared HeightMapGenerator. The textures are assigned
        /// before SetCubeFaces because SetCubeFaces calls Globe.UpdateTextures, which pushes the
        /// texture Guids into the shaders. A null planet means the star, which gets the sun texture
        /// on every layer.
        /// </summary>
        internal Globe CreateGlobe(Planet planet, Guid planetID, DVector3 positionS, double radius)
        {
            //Create a height generator
            IHeightGenerator genHeight = new LayeredHeightGenerator();

            //Now create a globe
            var curGlobe = new Globe(planetID, positionS, radius, genHeight);

            //Build stat entries for this planet
            for (var i = 0; i <= curGlobe.MaxQuadLevel; i++)
            {
                // One stats slot per quad level, from 0 through MaxQuadLevel inclusive. Globe
                // computes that level as Convert.ToInt32(15 +
                // 2*(radius-1737400)/(6371000-1737400)). For example, radius 1737400 gives 15 and
                // 16 slots, while radius 6371000 gives 17 and 18 slots. PlanetStats must already
                // hold an entry for planetID.
                Manager.Developer.PlanetStats[planetID].dQuadStats.Add(i, new QuadStats());
            }

            if (planet != null)
            {
                //Textures
                curGlobe.Texture_Water = planet.PlanetMeta.TexWater;
                curGlobe.Texture_Sand = planet.PlanetMeta.TexSand;
                curGlobe.Texture_Grass = planet.PlanetMeta.TexGrass;
                curGlobe.Texture_Rock = planet.PlanetMeta.TexRock;
                curGlobe.Texture_Snow = planet.PlanetMeta.TexSnow;

                //Planet Settings
                if (planet.Settings != null)
                {
                    // Texture_Detail is left as Guid.Empty when there are no settings.
                    // Globe.UpdateTextures then skips the xTexDetail parameter.
                    curGlobe.Texture_Detail = planet.Settings.TexDetail;
                }
            }
            else
            {
                //Use the sun texture everywhere
                curGlobe.Texture_Grass = Manager.Assets.GetDefaultID.tex_sun;
                curGlobe.Texture_Sand = Manager.Assets.GetDefaultID.tex_sun;
                curGlobe.Texture_Rock = Manager.Assets.GetDefaultID.tex_sun;
                curGlobe.Texture_Snow = Manager.Assets.GetDefaultID.tex_sun;
                curGlobe.Texture_Water = Manager.Assets.GetDefaultID.tex_sun;
            }

            //Now create the faces of the globe
            curGlobe.SetCubeFaces(CreateGlobeCubeFaces(planet, curGlobe));

            return curGlobe;
        }
        /// <summary>
        /// Creates six root nodes, each allowed down to globe.MaxQuadLevel with no parent, and
        /// links their shared edges. The links come in symmetric pairs, 24 calls for the cube's 12
        /// edges. In each call the second argument is the edge of the neighbour that faces back:
        /// faceUp's node_e goes to faceRight with node_n, and faceRight's node_n goes to faceUp
        /// with node_e. Changing one link means changing its partner as well.
        /// </summary>
        private List<QuadNode> CreateGlobeCubeFaces(Planet planet, Globe globe)
        {
            var globeFaces = new List<QuadNode>();

            //Create the Six sides of the Cube
            var faceUp = new QuadNode(planet, globe, globe.MaxQuadLevel, null);
            var faceDown = new QuadNode(planet, globe, globe.MaxQuadLevel, null);
            var faceLeft = new QuadNode(planet, globe, globe.MaxQuadLevel, null);
            var faceRight = new QuadNode(planet, globe, globe.MaxQuadLevel, null);
            var faceForw = new QuadNode(planet, globe, globe.MaxQuadLevel, null);
            var faceBackw = new QuadNode(planet, globe, globe.MaxQuadLevel, null);

            // The order of this list is the order in which Globe updates, picks and reports the
            // faces.
            globeFaces.Add(faceUp);
            globeFaces.Add(faceDown);
            globeFaces.Add(faceLeft);
            globeFaces.Add(faceRight);
            globeFaces.Add(faceForw);
            globeFaces.Add(faceBackw);

            //Set the neighbours:
            faceUp.SetNeighbourNode(Enum_NodeTypeNeighbour.node_n, Enum_NodeTypeNeighbour.node_n, faceBackw);
            faceUp.SetNeighbourNode(Enum_NodeTypeNeighbour.node_s, Enum_NodeTypeNeighbour.node_n, faceForw);
            faceUp.SetNeighbourNode(Enum_NodeTypeNeighbour.node_e, Enum_NodeTypeNeighbour.node_n, faceRight);
            faceUp.SetNeighbourNode(Enum_NodeTypeNeighbour.node_w, Enum_NodeTypeNeighbour.node_n, faceLeft);

            // faceDown's edges meet the south edges of faceForw, faceBackw, faceRight and
            // faceLeft, mirroring those faces' node_s links back to faceDown below.
            faceDown.SetNeighbourNode(Enum_NodeTypeNeighbour.node_n, Enum_NodeTypeNeighbour.node_s, faceForw);
            faceDown.SetNeighbourNode(Enum_NodeTypeNeighbour.node_s, Enum_NodeTypeNeighbour.node_s, faceBackw);
            faceDown.SetNeighbourNode(Enum_NodeTypeNeighbour.node_e, Enum_NodeTypeNeighbour.node_s, faceRight);
            faceDown.SetNeighbourNode(Enum_NodeTypeNeighbour.node_w, Enum_NodeTypeNeighbour.node_s, faceLeft);

            // faceBackw's east edge meets faceLeft's west edge, and its west edge meets
            // faceRight's east edge. This matches faceLeft's node_w and faceRight's node_e links
            // back to faceBackw.
            faceBackw.SetNeighbourNode(Enum_NodeTypeNeighbour.node_n, Enum_NodeTypeNeighbour.node_n, faceUp);
            faceBackw.SetNeighbourNode(Enum_NodeTypeNeighbour.node_s, Enum_NodeTypeNeighbour.node_s, faceDown);
            faceBackw.SetNeighbourNode(Enum_NodeTypeNeighbour.node_e, Enum_NodeTypeNeighbour.node_w, faceLeft);
            faceBackw.SetNeighbourNode(Enum_NodeTypeNeighbour.node_w, Enum_NodeTypeNeighbour.node_e, faceRight);

            // faceForw's north edge meets faceUp's south edge, and its south edge meets faceDown's
            // north edge. Its east and west edges meet faceRight's west edge and faceLeft's east
            // edge.
            faceForw.SetNeighbourNode(Enum_NodeTypeNeighbour.node_n, Enum_NodeTypeNeighbour.node_s, faceUp);
            faceForw.SetNeighbourNode(Enum_NodeTypeNeighbour.node_s, Enum_NodeTypeNeighbour.node_n, faceDown);
            faceForw.SetNeighbourNode(Enum_NodeTypeNeighbour.node_e, Enum_NodeTypeNeighbour.node_w, faceRight);
            faceForw.SetNeighbourNode(Enum_NodeTypeNeighbour.node_w, Enum_NodeTypeNeighbour.node_e, faceLeft);

            // faceLeft's and faceRight's north and south edges touch the west and east edges of
            // faceUp and faceDown, closing the remaining pairs.
            faceLeft.SetNeighbourNode(Enum_NodeTypeNeighbour.node_n, Enum_NodeTypeNeighbour.node_w, faceUp);
            faceLeft.SetNeighbourNode(Enum_NodeTypeNeighbour.node_s, Enum_NodeTypeNeighbour.node_w, faceDown);
            faceLeft.SetNeighbourNode(Enum_NodeTypeNeighbour.node_e, Enum_NodeTypeNeighbour.node_w, faceForw);
            faceLeft.SetNeighbourNode(Enum_NodeTypeNeighbour.node_w, Enum_NodeTypeNeighbour.node_e, faceBackw);

            faceRight.SetNeighbourNode(Enum_NodeTypeNeighbour.node_n, Enum_NodeTypeNeighbour.node_e, faceUp);
            faceRight.SetNeighbourNode(Enum_NodeTypeNeighbour.node_s, Enum_NodeTypeNeighbour.node_e, faceDown);
            faceRight.SetNeighbourNode(Enum_NodeTypeNeighbour.node_e, Enum_NodeTypeNeighbour.node_w, faceBackw);
            faceRight.SetNeighbourNode(Enum_NodeTypeNeighbour.node_w, Enum_NodeTypeNeighbour.node_e, faceForw);

            //Now initialize each face of the globe
            InitGlobeFace(Vector3.Up, faceUp);
            // The node held in faceBackw is oriented along Vector3.Forward (0,0,-1), and faceForw
            // along Vector3.Backward (0,0,1). The neighbour links above are written in terms of
            // these variables, so any change of normals must keep the links consistent with them.
            InitGlobeFace(Vector3.Down, faceDown);
            InitGlobeFace(Vector3.Forward, faceBackw);
            InitGlobeFace(Vector3.Backward, faceForw);
            InitGlobeFace(Vector3.Left, faceLeft);
            InitGlobeFace(Vector3.Right, faceRight);

            return globeFaces;
        }
        /// <summary>
        /// Turns a cube normal into a root node spanning -1..1 on two axes. FaceOrientations
        /// supplies two axes that are perpendicular to the normal and to each other. For Vector3.Up
        /// (0,1,0) the axes are Backward (0,0,1) and Right (1,0,0). The lookup uses exact Vector3
        /// keys, so only the six unit axes are accepted; any other vector throws
        /// KeyNotFoundException.
        /// </summary>
        private void InitGlobeFace(Vector3 normalVector, QuadNode face)
        {
            Vector3[] curFace = FaceOrientations[normalVector];

            var fAxisA = curFace[0];
            var fAxisB = curFace[1];

            //Create the node for this face of the cube
            face.Initialize(
                (DVector3)normalVector,
                (DVector3)fAxisA,
                (DVector3)fAxisB,
                new QuadNodeExtents(Enum_NodeTypeChild.node_root, -1, 1, -1, 1));
        }

        #endregion

        #region "Packet Switch"
        /// <summary>
        /// Routes packets to their matching private functions
        /// </summary>
        /// <param name="packet"></param>
        private void Handle_WorldPacket(NetworkPacket packet)
        {
            // The raw packet type is read as an Enum_PackScene value. Any value not handled below
            // reaches the default branch and throws back into the network caller.
            switch ((Enum_PackScene)packet.PacketType)
            {
                case Enum_PackScene.ServerRegReply:
                    World_SceneRegister(packet);
                    break;
                case Enum_PackScene.AvatarPosUpdate:
                    SceneAvatars.UpdateRemoteAvatarPosition(packet);
                    break;
                case Enum_PackScene.ZoneContentsRep:
                    World_ZoneContentsResponse(packet);
                    break;
                case Enum_PackScene.AvatarChangeZone:
                    SceneAvatars.UpdateRemoteAvatarZone(packet);
                    break;
                case Enum_PackScene.RemoteAppearUpd:
                    SceneAvatars.UpdateRemoteAvatarAppearance(packet);
                    break;

                case Enum_PackScene.SettingsUpdate:
                    World_SettingsUpdate(packet);
                    break;
                case Enum_PackScene.RefreshSettings:
                    World_RefreshSettings(packet);
                    break;

                default:
                    throw new Exception($"{nameof(Manager_Scene)} received unidentified message type: {packet.PacketType.ToString()}");
            }
        }
        /// <summary>
        /// Decodes the zone contents and defers the load to the task queue's loop update. The
        /// delegate binds to the CurrentPlanet instance current at this moment. It then tries to
        /// send the next queued request.
        /// </summary>
        private void World_ZoneContentsResponse(NetworkPacket packet)
        {
            NetResponse_ZoneContents responsePacket = PacketEncoder.ReadResponse_ZoneContents(packet);

            //Queue the zone content problem
            Manager.TaskQueue.QueueTask_LoopUpdate(new TaskQueueWorkItem(CurrentPlanet.LoadZoneContents, responsePacket));

            //Make another request?
            MakeZoneRequest();
        }
        /// <summary>
        /// Stores the server's planet settings on CurrentPlanet and then reports the world DRS task
        /// as successful.
        /// </summary>
        private void World_SceneRegister(NetworkPacket packet)
        {
            CurrentPlanet.Settings = PacketEncoder.ReadResponse_SceneRegister(packet);
            
            //Done
            Manager.Gatekeeper.WorldDRS_TaskComplete(true, "");
        }
        #endregion

        #region "Zone Contents Request Handling"
        /// <summary>
        /// Queues a request and, if nothing is in flight, starts sending at once. When a request is
        /// pending, this one waits in the queue until a response triggers MakeZoneRequest.
        /// </summary>
        internal void CreateZoneRequest(NetRequest_ZoneContents request)
        {
            lock (Lock_Requests)
            {
                mRequestQueue.Enqueue(request);
            }

            if (!RequestWaiting)
            {
                MakeZoneRequest();
            }
        }
        /// <summary>
        /// Sends queued requests until it sends one marked UserEntering or the queue empties.
        /// Dequeued requests that CurrentPlanet rejects as invalid are dropped. For a queue [A, B
        /// entering, C], A is sent, the method recurses and sends B, then stops; C goes out only
        /// after the next zone-contents response. Each run of consecutive non-entering requests
        /// adds one recursion level per request.
        /// </summary>
        private void MakeZoneRequest()
        {
            if (mRequestQueue.Count == 0)
            {
                RequestWaiting = false;
                return;
            }

            NetRequest_ZoneContents request;
            lock (Lock_Requests)
            {
                //Grab the next request
                request = GetNextZoneRequest();

                //Request valid?
                while (request != null)
                {
                    if (CurrentPlanet.ZoneContentsRequestValid(request))
                    {
                        break;
                    }
                    else
                    {
                        request = GetNextZoneRequest();
                    }
                }
            }

            //Make the request?
            if (request != null)
            {
                //Yessir
                RequestWaiting = true;
                Manager.Network.Planet_Send(PacketEncoder.BuildRequest_ZoneContents(request), false);

                //Cascade the next request?
                if (!request.UserEntering)
                {
                    MakeZoneRequest();
                }
            }
            else
            {
                //Nothing left
                RequestWaiting = false;
            }
        }
        /// <summary>
        /// Returns null on an empty queue instead of throwing. The caller holds Lock_Requests.
        /// </summary>
        private NetRequest_ZoneContents GetNextZoneRequest()
        {
            return (mRequestQueue.Count == 0) ? null : mRequestQueue.Dequeue();
        }
        #endregion

        #region "Vertex/Index Buffer Management"
        /// <summary>
        /// Returns a buffer set for this geometry and UV transform, sharing where possible. An
        /// existing set with the same geometry and UVs gets RefCount+1 and is returned as is. Only
        /// the first set with this geometry is compared: if its UVs differ, a new set is built that
        /// borrows its index buffer, and the scan ends. With no geometry match, a fresh index
        /// buffer is made. Example: G at scale (1,1), then G at (1,1) again returns the same set; G
        /// at scale (2,2) adds a second set sharing the indices, and UniqueIndexBuffers stays at 1.
        /// </summary>
        internal GalaxyBufferSet RequestBuffer(Asset_Geometry geometry, Vector2 uvOffset, Vector2 uvScale)
        {
            lock (Lock_Buffer)
            {
                //Buffer we could reuse Indices from
                GalaxyBufferSet reuseBuffer = null;

                //First see if there's a usable buffer already
                foreach (GalaxyBufferSet curBuffer in Buffers)
                {
                    //Reference the correct model?
                    if (curBuffer.GeometryRef == geometry.GetAssetID)
                    {
                        //Same UV values?
                        if (curBuffer.UV_Offset == uvOffset && curBuffer.UV_Scale == uvScale)
                        {
                            //Increase and return
                            curBuffer.RefCount++;
                            return curBuffer;
                        }
                        else
                        {
                            //Reuse candidate
                            reuseBuffer = curBuffer;
                            break;
                        }
                    }
                }

                //Create a new buffer to return
                var newBuffer = new GalaxyBufferSet(geometry, uvOffset, uvScale);

                //Create a new index buffer?
                if (reuseBuffer == null)
                {
                    newBuffer.CreateIndexBuffer(geometry.arrIndices);

                    //Update stats
                    UniqueIndexBuffers++;
                    // Counts index buffers actually created, not borrowed, so the stat matches
                    // what ReleaseBuffer later disposes.
                    Stat_IBuff.StatValue = UniqueIndexBuffers.ToString();
                }
                else
                {
                    //Assign the index buffer
                    newBuffer.Indices = reuseBuffer.Indices;
                }

                //Save the entry
                Buffers.Add(newBuffer);

                //Update stats
                Stat_VBuff.StatValue = Buffers.Count.ToString();

                return newBuffer;
            }
        }
        /// <summary>
        /// Drops one reference. A null argument is ignored, so callers may pass an unset part
        /// buffer. At exactly zero references the set leaves the list, and its index buffer is
        /// disposed only if no remaining set has the same geometry. This works because sets of one
        /// geometry borrow that index buffer in RequestBuffer.
        /// </summary>
        internal void ReleaseBuffer(GalaxyBufferSet releaseBuffer)
        {
            if (releaseBuffer == null)
            {
                return;
            }

            lock (Lock_Buffer)
            {
                //Decrease ref count
                releaseBuffer.RefCount--;

                //Clean up if zero remain
                if (releaseBuffer.RefCount == 0)
                {
                    //Remove the reference
                    Buffers.Remove(releaseBuffer);

                    //Update stats
                    Stat_VBuff.StatValue = Buffers.Count.ToString();

                    //Final Reference to the index buffer?
                    bool dispIndiceBuffer = true;
                    // Any surviving set with this geometry may still be drawing with the shared
                    // index buffer, so the index buffer must outlive this set.
                    foreach (GalaxyBufferSet curBuffer in Buffers)
                    {
                        //same model?
                        if (curBuffer.GeometryRef == releaseBuffer.GeometryRef)
                        {
                            dispIndiceBuffer = false;
                            break;
                        }
                    }

                    //Dispose the buffers
                    releaseBuffer.DisposeBuffers(dispIndiceBuffer);

                    //Update stats?
                    if (dispIndiceBuffer)
                    {
                        UniqueIndexBuffers--;
                        Stat_IBuff.StatValue = UniqueIndexBuffers.ToString();
                    }
                }
            }
        }
        /// <summary>
        /// The new buffer is requested before the old one is released. With identical geometry and
        /// UVs, the RefCount rises first, so the release cannot reach zero and dispose the set
        /// being reused. With only the UVs changed, the new set borrows the old indices, so the
        /// release sees a same-geometry survivor and keeps them.
        /// </summary>
        internal void ReplaceBuffer(BaseMeshPart part)
        {
            //Dispose the old one
            GalaxyBufferSet disposeBuffer = part.Buffers;

            //Request the new one
            part.Buffers = RequestBuffer(
                part.AssetGeometry,
                part.AssetMeshPart.UV_Offset,
                part.AssetMeshPart.UV_Scale);

            //Now dispose
            ReleaseBuffer(disposeBuffer);
        }
        #endregion

        #region "Loop Update"
        /// <summary>
        /// Publishes the model count only when it changes. "#,##0" renders 12345 as "12,345". The
        /// count is then reset before the planet's frame update.
        /// </summary>
        internal void LoopUpdate_Frame(GameTime elapsed)
        {
            //Stat check
            if (ModelsRendered != ModelsRenderedLastFrame)
            {
                Stat_MeshRendered.StatValue = ModelsRendered.ToString("#,##0");
                ModelsRenderedLastFrame = ModelsRendered;
            }
            ModelsRendered = 0;

            //Planet Frame Update
            CurrentPlanet.LoopUpdate_Frame(elapsed);
        }
        /// <summary>
        /// Significant-movement updates rebuild terrain detail only while the EnableTerrainLOD
        /// debug setting is on. Otherwise the quad trees stay as they are.
        /// </summary>
        private void LoopUpdate_SigMove(GameTime elapsed)
        {
            //Build terrain
            if (Manager.Settings.Set_Debug.EnableTerrainLOD)
            {
                CurrentStarSystem.LoopUpdate_SignificantMovement(elapsed);
            }
        }
        #endregion

        #region 'ChatCommands'
        /// <summary>
        /// Walks CurrentPlanet's globe and prints the node counts. It reads ZoneLevelCount[0] to
        /// [4], so the report needs at least five level entries.
        /// </summary>
        private void Console_QuadTreeReport(string[] cmd)
        {
            //Console command requested: quadtree report
            var report = new QuadNodeReport();
            CurrentPlanet.GlobeRef.Debug_Report(report);

            //Report numbers
            Manager.Chat.PrintChatMessage(Enum_ChatMsgType.Console, "Total Nodes: " + report.Nodes_Total.ToString());
            Manager.Chat.PrintChatMessage(Enum_ChatMsgType.Console, "With Mesh: " + report.Nodes_WithMesh.ToString());
            Manager.Chat.PrintChatMessage(Enum_ChatMsgType.Console, "WithOut Mesh: " + report.Nodes_WithOutMesh.ToString());

            // Nodes that have both children and a mesh are printed as a warning when there are
            // any, and as plain console output when there are none.
            if (report.Nodes_WithChildAndMesh == 0)
            {
                Manager.Chat.PrintChatMessage(Enum_ChatMsgType.Console, "With Child And Mesh: " + report.Nodes_WithChildAndMesh.ToString());
            }
            else
            {
                Manager.Chat.PrintChatMessage(Enum_ChatMsgType.Warning, "With Child And Mesh: " + report.Nodes_WithChildAndMesh.ToString());
            }

            for (var i = 0; i < 5; i++)
            {
                Manager.Chat.PrintChatMessage(Enum_ChatMsgType.Console, "Zone Count " + i.ToString() + ": " + report.ZoneLevelCount[i].ToString());
            }
        }
        #endregion

        #region "Scene Appearance"
        /// <summary>
        /// Sends the new appearance to the planet server. Registration in Planet_DRSRequest goes
        /// through the same encoder with a different packet type.
        /// </summary>
        internal void UpdateSceneAppearance(Net_SceneAppearance pAppearance)
        {
            //Update the server with the new appearance information
            Manager.Network.Planet_Send(PacketEncoder.Build_MyAppearance(pAppearance, Enum_PackScene.MSG_PSCENE_UPDATE_APPEARANCE), false);
        }
        #endregion
        
        #region "Planet Settings"
        internal void UpdatePlanetSettings(NetRequest_UpdatePlanet pRequest)
        {
            //Update the server with the new Planet settings
            Manager.Network.Planet_Send(PacketEncoder.BuildRequest_SettingsUpdate(pRequest, false), false);
        }
        /// <summary>
        /// Decodes the server's reply to UpdatePlanetSettings and passes its result code to the
        /// planet settings form.
        /// </summary>
        private void World_SettingsUpdate(NetworkPacket packet)
        {
            var pPacket = PacketEncoder.ReadResponse_Generic(packet);

            //Dispatch packet to form
            (Manager.GUI.Form_GetInstance(Form_PlanetSettings.form_name) as Form_PlanetSettings).ServerResponse(pPacket.ResultCode);
        }        
        /// <summary>
        /// Applies settings pushed by the server. A packet for a different planet than
        /// CurrentPlanet is ignored, welcome message included.
        /// </summary>
        private void World_RefreshSettings(NetworkPacket packet)
        {
            //Pass these settings over
            NetRequest_UpdatePlanet pPacket = PacketEncoder.ReadRequest_SettingsUpdate(packet);

            //Sanity check the planet
            if (pPacket.PlanetID == CurrentPlanet.PlanetID)
            {
                //Reload any changed settings
                CurrentPlanet.PlanetSettingsChanged(pPacket);

                //Update the planet welcome message
                Manager.Gatekeeper.WelcomeMsg = pPacket.WelcomeMsg;
            }
        }
        #endregion

        #region "Draw"
        /// <summary>
        /// The skybox is drawn before depth testing is set to Default, and then the star, every
        /// planet globe and finally CurrentPlanet's zones are drawn. Globe.Draw_Globe draws its
        /// prop lines with depth off and restores Default afterwards, so the globes that follow
        /// still depth-test.
        /// </summary>
        private void MasterDraw_Scene()
        {
            //apply rasterizer state
            UIGlobals.GFXDivice.RasterizerState = UIGlobals.Rasterizer_Current;

            //Skybox
            GetSkyBox.Draw(Manager.Cameras.GetCameraData);

            //enable depth checks
            UIGlobals.GFXDivice.DepthStencilState = DepthStencilState.Default;

            //draw the star and every planet in the system
            CurrentStarSystem.StarGlobe.Draw_Globe(Manager.Cameras.GetCameraData);
            foreach (Planet curPlanet in CurrentStarSystem.PlanetList.Values)
            {
                curPlanet.GlobeRef.Draw_Globe(Manager.Cameras.GetCameraData);
            }

            //Traverse each zone on the Planet
            CurrentPlanet.DrawZones(Manager.Cameras.GetCameraData);
        }
        #endregion

        #region "Shutdown"
        /// <summary>
        /// Only the seed renderer built in PostLogin is disposed here.
        /// </summary>
        internal override void ManagerShutdown()
        {
            //Static Geometry
            SeedRenderer.Dispose();
        }
        #endregion
    }
}
