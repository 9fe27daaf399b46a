/*
 * Keeps the client-side state of one planet: its metadata, its globe, a dictionary of zones keyed
 * by quad node hash, and a map from remote avatar to zone. Zones are added and removed by the
 * globe's LOD callbacks, QuadNodeCreated and QuadNodeDestroyed. LoopUpdate_SigMove moves each zone
 * through new, loading, render and hidden based on distance, and sends a contents request when a
 * zone starts loading. The server's answer fills the zone through LoadZoneContents. Task callbacks
 * update models and avatars through the same dictionaries. Each frame, TestCurrentPhysicsZone
 * casts a ray to pick the physics zone, and DrawZones issues the draw events in passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Galaxy.Common.Network.Packets;
using Galaxy.Common.Utils;
using Galaxy.Viewer.Scene;
using Galaxy.Viewer.Cameras;
using Galaxy.Viewer.Building;
using Galaxy.Viewer.TaskEvents;
using Galaxy.Viewer.Avatar;
using Galaxy.Viewer.Input;
using Galaxy.Viewer.GUI;


namespace Galaxy.Viewer.Universe
{
    internal class Planet
    {
        internal Guid PlanetID { get { return PlanetMeta.PlanetID; } }

        internal NetData_PlanetMeta PlanetMeta { get; }

        internal NetResponse_SceneRegister Settings { get; set; }

        internal SolarSystem StarSystem { get; }

        /// <summary>
        /// Absolute position in double precision. Zone rays and globe updates are computed relative
        /// to it.
        /// </summary>
        internal DVector3 PositionS { get; set; }

        internal Globe GlobeRef { get; set; }


        internal Controller_Atmos Con_Atmos;

        /// <summary>
        /// Collects the update and draw event handlers that DrawZones and LoopUpdate_Frame invoke.
        /// </summary>
        internal Controller_DrawGroup DrawGroup;

        /// <summary>
        /// Keyed by QuadNode.NodeHash, which is also each zone's ZoneHash. The loop callbacks and
        /// network tasks both touch it, so most writers lock it.
        /// </summary>
        private readonly Dictionary<Guid, ZoneBase> ZoneArray;

        /// <summary>
        /// Maps a remote avatar's user ID to the hash of the zone that holds it. Position and
        /// appearance updates for unknown IDs are dropped.
        /// </summary>
        private readonly Dictionary<Guid, Guid> AvatarFastLookUp;



        /// <summary>
        /// The nearest zone at avatar LOD level, chosen in LoopUpdate_SigMove.
        /// </summary>
        internal ZoneBase CurrentAvatarZone { get; private set; }


        /// <summary>
        /// The LARGE-level zone under the player avatar, chosen in TestCurrentPhysicsZone.
        /// </summary>
        internal ZoneBase CurrentPhysicsZone { get; private set; }



        /// <summary>
        /// Extra pickers that GetMousePicks_Rough runs before the globe's own picking.
        /// </summary>
        internal Delegate_GetMousePicksRough Event_MousePicks;



        #region Creation, Destroying


        internal Planet(SolarSystem starRef, NetData_PlanetMeta pPlanet)
        {
            StarSystem = starRef;
            PlanetMeta = pPlanet;
            DrawGroup = new Controller_DrawGroup();

            ZoneArray = new Dictionary<Guid, ZoneBase>();
            AvatarFastLookUp = new Dictionary<Guid, Guid>();

            // A planet named "Earth" gets a fixed position from these constants. A planet named
            // "Moon" shares Earth's X and is offset along Z. Every other planet sits at the
            // origin.
            double earthSemiMajorAxis = 2.992e+08;
            double earthSemiMinorAxis = 3.63396e+07;
            DVector3 posEarth = new DVector3(earthSemiMajorAxis, 0, 0);
            DVector3 posMoon = new DVector3(earthSemiMajorAxis, 0, earthSemiMinorAxis);

            if (pPlanet.Name == "Earth") { PositionS = posEarth; return; }
            if (pPlanet.Name == "Moon") { PositionS = posMoon; return; }
            PositionS = DVector3.Zero;
        }


        /// <summary>
        /// Must run before the loop, zone and draw methods, because they all dereference GlobeRef.
        /// </summary>
        internal void CreatePlanetGlobe()
        {
            Manager.Developer.Planet_AddStatObject(PlanetID, PlanetMeta.Name);

            GlobeRef = Manager.Scene.CreateGlobe(this, PlanetID, PositionS, PlanetMeta.Radius);

            Con_Atmos = new Controller_Atmos();
        }
        #endregion


        #region Network / Fill Contents


        /// <summary>
        /// Leave requests (UserEntering false) are always accepted. An entering request is accepted
        /// only while its zone is still tracked and still in zs_loading, so contents for a zone
        /// that was removed or has already loaded are rejected.
        /// </summary>
        internal bool ZoneContentsRequestValid(NetRequest_ZoneContents zoneRequest)
        {
            if (!zoneRequest.UserEntering) { return true; }
            if (!ZoneArray.ContainsKey(zoneRequest.ZoneHash)) { return false; }
            if (ZoneArray[zoneRequest.ZoneHash].GetZoneState != Enum_ZoneState.zs_loading) { return false; }
            return true;
        }


        /// <summary>
        /// Models are added first, then avatars, and only then is the zone switched to zs_render.
        /// Avatars_Add throws if the zone is no longer in ZoneArray.
        /// </summary>
        internal void LoadZoneContents(BaseTaskEventArgs e)
        {
            NetResponse_ZoneContents zoneContents = e.PassObject as NetResponse_ZoneContents;

            foreach (var worldModel in zoneContents.List_Models)
            {
                Models_AddOrUpdate(worldModel);
            }

            foreach (var avUpdate in zoneContents.List_Avatars)
            {
                Avatars_Add(zoneContents.ZoneHash, avUpdate);
            }

            ZoneArray[zoneContents.ZoneHash].GetZoneState = Enum_ZoneState.zs_render;
        }
        #endregion


        #region Handle Server Requests


        /// <summary>
        /// GetZone(Guid) throws for an unknown zone hash. If the model already exists with the same
        /// asset, it is updated in place and its physics update is queued. If the asset changed,
        /// the old model is removed and a new one is built. If the model is not found, a new one is
        /// added.
        /// </summary>
        private void Models_AddOrUpdate(Net_ModelInfoBasic pWorldModel)
        {
            var zoneRef = GetZone(pWorldModel.ZoneHash);


            if (GetWorldModel(pWorldModel.ModelID, out WorldModel wldOld))
            {
                //Check if model changed, remove and re-add?
                if (wldOld.PropBasic.ModelAssetID == pWorldModel.ModelAssetID)
                {
                    wldOld.UpdateFromProps(zoneRef.AnchorPos, pWorldModel, true);
                    Manager.TaskQueue.QueueTask_LoopUpdate(new TaskQueueWorkItem(wldOld.mBuildZone.Physics.UpdatePhysicsModel, wldOld));
                    return;
                }
                else
                {
                    zoneRef.Model_Remove(wldOld);
                }
            }

            zoneRef.Model_Add(new WorldModel(pWorldModel, zoneRef));
        }

        /// <summary>
        /// TaskID carries the model ID here. The zone is found from the model's own ZoneHash.
        /// </summary>
        internal void Models_RemoveModel(BaseTaskEventArgs e)
        {
            if (GetWorldModel(e.TaskID, out WorldModel worldModel))
            {
                ZoneBase zoneRef = GetZone(worldModel.PropBasic.ZoneHash);
                if (zoneRef != null) { zoneRef.Model_Remove(worldModel); }
            }
        }


        /// <summary>
        /// Writing to the lookup by index overwrites an existing entry, so a user already present
        /// is simply moved to ZoneID. The stat text is refreshed from the lookup count, for example
        /// 1234 entries show as "1,234".
        /// </summary>
        private void Avatars_Add(Guid ZoneID, Net_AvatarRemote pUpdate)
        {
            AvatarRemote newAvatar = new AvatarRemote(pUpdate);

            lock (ZoneArray)
            {
                if (ZoneArray.ContainsKey(ZoneID))
                {
                    lock (AvatarFastLookUp) { AvatarFastLookUp[pUpdate.UserID] = ZoneID; }
                    Manager.Scene.Stat_RemoteAvatars.StatValue = AvatarFastLookUp.Count.ToString("#,##0");
                    ZoneArray[ZoneID].Avatar_Add(newAvatar, pUpdate.Position, pUpdate.Rotation);
                }
                else { throw new Exception("Avatar zone not part of array while adding remote avatar to render loop."); }
            }
        }

        /// <summary>
        /// Updates for avatars that are not in the lookup, or whose zone has been removed, are
        /// ignored.
        /// </summary>
        internal void Avatars_UpdatePosition(BaseTaskEventArgs e)
        {
            Net_AvatarPosUpdate posData = e.PassObject as Net_AvatarPosUpdate;

            if (!AvatarFastLookUp.ContainsKey(posData.AvatarID)) { return; }

            Guid zoneID = AvatarFastLookUp[posData.AvatarID];
            if (!ZoneArray.ContainsKey(zoneID)) { return; }

            ZoneArray[zoneID].Avatar_UpdateLocation(posData);
        }


        /// <summary>
        /// Handles three cases. Leaving a known zone for an unknown or empty zone takes the avatar
        /// out, prints "out of range", disposes it and drops its lookup entry. Entering a known
        /// zone with no avatar found in the leaving zone builds a fresh avatar through Avatars_Add.
        /// Moving between two known zones reuses the avatar and repoints its lookup entry.
        /// </summary>
        internal void Avatars_ChangeZone(BaseTaskEventArgs e)
        {
            Net_AvatarZoneChange zoneChange = e.PassObject as Net_AvatarZoneChange;

            AvatarRemote oldAvatar = null;

            // oldAvatar stays null unless the leaving zone is tracked and actually holds this
            // user. That null is what routes the entering branch to Avatars_Add.
            if (zoneChange.Zone_Leaving != Guid.Empty && ZoneArray.ContainsKey(zoneChange.Zone_Leaving))
            {
                if (ZoneArray[zoneChange.Zone_Leaving].Avatar_Get(zoneChange.Avatar.UserID, out oldAvatar))
                {
                    ZoneArray[zoneChange.Zone_Leaving].Avatar_Remove(zoneChange.Avatar.UserID);
                }

                if (zoneChange.Zone_Entering == Guid.Empty || !ZoneArray.ContainsKey(zoneChange.Zone_Entering))
                {
                    if (oldAvatar != null) { Manager.Chat.PrintChatMessage(Enum_ChatMsgType.World, oldAvatar.UserName + " is out of range"); oldAvatar.Dispose(); }
                    lock (AvatarFastLookUp)
                    {
                        AvatarFastLookUp.Remove(zoneChange.Avatar.UserID);
                        Manager.Scene.Stat_RemoteAvatars.StatValue = AvatarFastLookUp.Count.ToString("#,##0");
                    }
                }
            }

            if (zoneChange.Zone_Entering != Guid.Empty && ZoneArray.ContainsKey(zoneChange.Zone_Entering))
            {
                if (oldAvatar == null) //Avatar came into view
                {
                    Avatars_Add(zoneChange.Zone_Entering, zoneChange.Avatar);
                    return;
                }

                //Normal zone switch
                ZoneArray[zoneChange.Zone_Entering].Avatar_Add(oldAvatar, zoneChange.Avatar.Position, zoneChange.Avatar.Rotation);
                lock (AvatarFastLookUp) { AvatarFastLookUp[zoneChange.Avatar.UserID] = zoneChange.Zone_Entering; }
            }
        }


        internal void Avatars_UpdateRemoteAppearance(BaseTaskEventArgs e)
        {
            NetUpdate_RemoteSceneAppearance appearance = e.PassObject as NetUpdate_RemoteSceneAppearance;

            if (!AvatarFastLookUp.ContainsKey(appearance.AvatarID)) { return; }

            Guid zoneID = AvatarFastLookUp[appearance.AvatarID];
            if (!ZoneArray.ContainsKey(zoneID)) { return; }

            ZoneArray[zoneID].Avatar_UpdateAppearance(appearance);
        }


        #endregion



        #region Getters from Databases

        /// <summary>
        /// Builds a ray from the planet interior out through the target position, then resolves the
        /// zone it hits.
        /// </summary>
        internal ZoneBase GetZone(DVector3 absTargetPos, int targetZone)
        {
            Ray testRay = GetPlanetRay(absTargetPos);
            return GetZone(ref testRay, targetZone);
        }

        /// <summary>
        /// Returns the first hit node that is both a tracked zone and at targetZone. If nothing is
        /// hit it returns null. Otherwise it climbs from the first hit node to its ancestor at
        /// targetZone and returns that node's QuadZone, which may itself be null.
        /// </summary>
        internal ZoneBase GetZone(ref Ray testRay, int targetZone)
        {
            List<QuadNode> lstZoneNodes = new List<QuadNode>();
            GlobeRef.GetRayCollisions(ref lstZoneNodes, ref testRay);
            
            foreach (QuadNode qTest in lstZoneNodes)
            {
                if (ZoneArray.ContainsKey(qTest.NodeHash) && qTest.QuadLevel == targetZone) { return ZoneArray[qTest.NodeHash]; }
            }

            if (lstZoneNodes.Count == 0) { return null; }

            //Keep searching parents until user's LOD is found
            var compNode = QuadNode.GetParentNode(lstZoneNodes[0], targetZone);
            return compNode?.QuadZone;
        }

        /// <summary>
        /// Unlike the ray-based overloads, this one throws instead of returning null when the hash
        /// is unknown.
        /// </summary>
        internal ZoneBase GetZone(Guid zoneHash)
        {
            if (ZoneArray.ContainsKey(zoneHash)) { return ZoneArray[zoneHash]; }
            else { throw new Exception("Manager.Build.GetBuildingZone from Zone Hash failed to find any results"); }
        }


        /// <summary>
        /// Linear scan over every zone under the ZoneArray lock; the first zone that holds the
        /// model wins.
        /// </summary>
        internal bool GetWorldModel(Guid ModelID, out WorldModel WrlModel)
        {
            lock (ZoneArray)
            {
                foreach (var zoneRef in ZoneArray)
                {
                    if (zoneRef.Value.Model_Get(ModelID, out WrlModel)) { return true; }
                }
            }

            WrlModel = null;
            return false;
        }


        /// <summary>
        /// Returns a new list, so callers can iterate it without holding the ZoneArray lock.
        /// </summary>
        internal List<AvatarRemote> GetRemoteAvatars()
        {
            List<AvatarRemote> avList = new List<AvatarRemote>();

            lock (ZoneArray)
            {
                foreach (var zRef in ZoneArray.Values)
                {
                    if (zRef.AvatarCount > 0) { zRef.Avatar_GetAll(ref avList); }
                }
            }

            return avList;
        }
        #endregion



        #region Loop Callbacks

        internal void LoopUpdate_Frame(GameTime elapsed)
        {
            DrawGroup.EventUpdate?.Invoke(elapsed);

            TestCurrentPhysicsZone();
        }


        /// <summary>
        /// The globe receives the avatar position relative to the globe for every planet. Zone
        /// state and avatar zone handling run only for the planet currently shown.
        /// </summary>
        internal void LoopUpdate_SigMove(GameTime gameTime)
        {
            GlobeRef.Update_Globe(Manager.Avatar.PlayerAvatar.AvatarPositionS - GlobeRef.PositionS);

            if (PlanetID != Manager.Scene.CurrentPlanetID) { return; } //Rest is too heavy a processing if not on the visible view

            Manager.Scene.Stat_CameraAlt.StatValue = GlobeRef.CameraAltitude.ToString("#,##0.00") + " Meters (ASL)";

            //// Review ZoneArray to see if there are any ZoneNodes that should be sent to Server to find what's in the zone
            
            Guid[] keys;
            double closestAvatarZone = double.MaxValue;
            ZoneBase closestZone, closestAZoneRef = null;

            // The keys are copied under the lock, so the state pass below runs without holding it
            // while network callbacks add or remove zones.
            lock (ZoneArray) { keys = ZoneArray.Keys.ToArray(); } //lock -> copy keys -> exit lock
            foreach (var key in keys)
            {
                closestZone = ZoneArray[key];
                // Tracks the avatar-level zone with the smallest TerrainRef.ClosestPoint seen in
                // this pass.
                if (Manager.Scene.ZoneLOD.IsAvatarZone(closestZone.ZoneLevel) && closestZone.TerrainRef.ClosestPoint < closestAvatarZone)
                {
                    closestAZoneRef = closestZone;
                    closestAvatarZone = closestZone.TerrainRef.ClosestPoint;
                }

                //Ready for rendering?
                if (closestZone.GetZoneState == Enum_ZoneState.zs_render)
                {
                    // A zone switches state only when the ratio is strictly above or below
                    // RenderRange. A ratio exactly at RenderRange leaves a rendered or hidden zone
                    // as it is.
                    if (closestZone.TerrainRef.DistanceToWidthRatio > Manager.Scene.ZoneLOD.mZoneRules[closestZone.ZoneLevel].RenderRange)
                    {
                        closestZone.GetZoneState = Enum_ZoneState.zs_hidden;
                    }
                }
                else if (closestZone.GetZoneState == Enum_ZoneState.zs_hidden)
                {
                    if (closestZone.TerrainRef.DistanceToWidthRatio < Manager.Scene.ZoneLOD.mZoneRules[closestZone.ZoneLevel].RenderRange)
                    {
                        closestZone.GetZoneState = Enum_ZoneState.zs_render;
                    }
                }
                else if (closestZone.GetZoneState == Enum_ZoneState.zs_new)
                {
                    //Contents mostly revolved around render range, check load range
                    if (closestZone.TerrainRef.DistanceToWidthRatio < Manager.Scene.ZoneLOD.mZoneRules[closestZone.ZoneLevel].LoadRange)
                    {
                        // The state is set to zs_loading before the request is sent, so later
                        // passes skip this zone until LoadZoneContents marks it zs_render.
                        closestZone.GetZoneState = Enum_ZoneState.zs_loading;

                        NetRequest_ZoneContents zRequest = new NetRequest_ZoneContents()
                        {
                            ZoneHash = closestZone.ZoneHash,
                            CacheTime = 0,
                            UserEntering = true,
                            IsAvatarZone = Manager.Scene.ZoneLOD.IsAvatarZone(closestZone.ZoneLevel)
                        };
                        Manager.Scene.CreateZoneRequest(zRequest);
                    }
                }
                //Loading: Do nothing.
            }

            //For handling zone in/zone out avatar assignments
            if (closestAZoneRef != null)
            {
                // On the first pass CurrentAvatarZone is null, so AvatarZoneChanged receives a
                // null old zone. The new zone is stored only after the notification.
                if (CurrentAvatarZone == null || closestAZoneRef.ZoneHash != CurrentAvatarZone.ZoneHash)
                {
                    Manager.Scene.SceneAvatars.AvatarZoneChanged(closestAZoneRef, CurrentAvatarZone);
                    CurrentAvatarZone = closestAZoneRef;
                }
            }
        }
        #endregion



        #region LOD System calls


        internal void QuadNodeCreated(QuadNode quadNode)
        {
            // ZoneWidth for a LOD level is filled once, from the developer stats for the first
            // node created at that level; later nodes see a non-zero width.
            if (Manager.Scene.ZoneLOD.mZoneRules[quadNode.QuadLevel].ZoneWidth == 0) 
            { Manager.Scene.ZoneLOD.mZoneRules[quadNode.QuadLevel].ZoneWidth = Convert.ToSingle(Manager.Developer.PlanetStats[PlanetID].dQuadStats[quadNode.QuadLevel].qMeshWidth); }

            lock (ZoneArray)
            {
                if (!ZoneArray.ContainsKey(quadNode.NodeHash))
                {
                    // A non-LARGE node becomes a ZoneModels attached to the zone of its LARGE
                    // ancestor, so that ancestor's zone must already exist. At MICRO level the
                    // zone also adds its terrain through Physics.
                    if (quadNode.QuadLevel != Manager.Scene.ZoneLOD.LOD_LEVEL_LARGE)
                    {
                        ZoneBase zBase = QuadNode.GetParentNode(quadNode, Manager.Scene.ZoneLOD.LOD_LEVEL_LARGE).QuadZone;
                        ZoneModels zObjs = new ZoneModels(quadNode, zBase);
                        ZoneArray.Add(quadNode.NodeHash, zObjs);
                        quadNode.QuadZone = zObjs;

                        if (zObjs.ZoneLevel == Manager.Scene.ZoneLOD.LOD_LEVEL_MICRO) { zObjs.Physics.AddTerrain(zObjs); }
                    }

                    // LARGE nodes become ZonePhysics zones with no parent zone.
                    if (quadNode.QuadLevel == Manager.Scene.ZoneLOD.LOD_LEVEL_LARGE)
                    {
                        //Level 2s are the basic building zones for terrain, also used for avatar rendrering
                        ZonePhysics zBase = new ZonePhysics(quadNode, null);
                        ZoneArray.Add(quadNode.NodeHash, zBase);
                        quadNode.QuadZone = zBase;
                    }
                }
            }

            //Setup callback for mesh loading lines if not them
            if (quadNode.QuadLevel == Manager.Scene.ZoneLOD.LOD_LEVEL_LARGE)
            {
                // UnloadZone removes this handler again when the LARGE zone goes away.
                GlobeRef.Event_DrawPropLines += quadNode.GetMesh.Draw_PropLines;
            }
        }

        internal void QuadNodeDestroyed(QuadNode quadNode)
        {
            UnloadZone(quadNode.QuadZone);
        }
        #endregion



        #region Unload functions


        /// <summary>
        /// Unhooks prop-line drawing, unloads the zone, removes it from ZoneArray, and tells the
        /// server the user is leaving. That leave request is always accepted by
        /// ZoneContentsRequestValid.
        /// </summary>
        private void UnloadZone(ZoneBase obZone)
        {
            if (obZone.TerrainRef.QuadLevel == Manager.Scene.ZoneLOD.LOD_LEVEL_LARGE && obZone.TerrainRef.GetMesh != null)
            {
                GlobeRef.Event_DrawPropLines -= obZone.TerrainRef.GetMesh.Draw_PropLines;
            }
            obZone.UnloadZone();

            lock (ZoneArray) { if (ZoneArray.ContainsKey(obZone.ZoneHash)) { ZoneArray.Remove(obZone.ZoneHash); } }

            NetRequest_ZoneContents zRequest = new NetRequest_ZoneContents()
            {
                ZoneHash = obZone.ZoneHash,
                UserEntering = false,
            };
            Manager.Scene.CreateZoneRequest(zRequest);

            if (obZone.ZoneLevel == Manager.Scene.ZoneLOD.LOD_LEVEL_LARGE)
            {
                //Purpose: Remove avatars who are no longer in scene.
                //Sometimes, the server sends 2 zone changes one after the other, overriding the data needing to associate with the zone.  Side effect, avatar persists into unloaded level 2 zones.

                lock (AvatarFastLookUp)
                {
                    // Collects the matching keys into an array before removing them, so the
                    // dictionary is not changed while it is being enumerated.
                    foreach (Guid kvp in AvatarFastLookUp.Where(kvp => kvp.Value == obZone.ZoneHash).Select(kvp => kvp.Key).ToArray())
                    {
                        AvatarFastLookUp.Remove(kvp);                      
                    }
                    Manager.Scene.Stat_RemoteAvatars.StatValue = AvatarFastLookUp.Count.ToString("#,##0");
                }
            }
        }
        #endregion


        #region Current Zone determinecheck
        

        /// <summary>
        /// All vectors are taken relative to the camera. VectorCamera therefore reduces to the unit
        /// direction from the planet centre to the target. The ray starts inside the planet, a
        /// sixth of the globe radius out along that direction, and points outward through the
        /// surface under the target.
        /// </summary>
        private Ray GetPlanetRay(DVector3 absTargetPos)
        {
            DVector3 camPos = Manager.Cameras.GetCameraData.PositionS; 
            DVector3 VectorPlayPos = absTargetPos - camPos;
            DVector3 VectorPlanetCenter = this.PositionS - camPos;
            DVector3 VectorCamera = VectorPlayPos - VectorPlanetCenter;
            VectorCamera.Normalize();

            return new Ray((Vector3)(VectorPlanetCenter + (VectorCamera * (GlobeRef.Radius / 6.0))), (Vector3)VectorCamera);
        }

        /// <summary>
        /// Keeps the current physics zone while its mesh is still hit by the ray from the planet
        /// towards the avatar. Otherwise it looks up the LARGE zone under the avatar. No switch
        /// happens when no zone is found or when AvatarHeight is 0. On a switch, PhysicsZoneChanged
        /// receives the new and old zones before the new one is stored.
        /// </summary>
        private void TestCurrentPhysicsZone()
        {
            Ray testRay = GetPlanetRay(Manager.Avatar.PlayerAvatar.AvatarPositionS);

            //If still within old zone, keep it zone id untouched, otherwise do a new lookup
            if (CurrentPhysicsZone != null && CurrentPhysicsZone.TerrainRef.GetMesh != null)
            {
                if (CurrentPhysicsZone.TerrainRef.GetMesh.PerformRayCast(ref testRay)) { return; }
            }

            ZoneBase newTestZone = GetZone(ref testRay, Manager.Scene.ZoneLOD.LOD_LEVEL_LARGE);
            if (newTestZone == null || Manager.Avatar.PlayerAvatar.AvatarHeight == 0.0f) { return; }

            if (CurrentPhysicsZone == null || (newTestZone != null && CurrentPhysicsZone.ZoneHash != newTestZone.ZoneHash))
            {
                if (newTestZone != null)
                {
                    Manager.Scene.SceneAvatars.PhysicsZoneChanged(newTestZone, CurrentPhysicsZone);
                    CurrentPhysicsZone = newTestZone;
                }
            }
        }
        #endregion 


        #region Changing planet settings

        /// <summary>
        /// Settings must already be assigned, because the detail texture is written into it. The
        /// globe's textures are set from the updated metadata, then rebuilt once through
        /// UpdateTextures.
        /// </summary>
        internal void PlanetSettingsChanged(NetRequest_UpdatePlanet pNewSettings)
        {
            PlanetMeta.TexSnow = pNewSettings.TexSnow;
            PlanetMeta.TexRock = pNewSettings.TexRock;
            PlanetMeta.TexGrass = pNewSettings.TexGrass;
            PlanetMeta.TexSand = pNewSettings.TexSand;
            PlanetMeta.TexWater = pNewSettings.TexWater;


            PlanetMeta.PreviewImgID = pNewSettings.ImageID;
            PlanetMeta.ThumbImgID = pNewSettings.ThumbID;
            Settings.TexDetail = pNewSettings.TexDetail;

            GlobeRef.Texture_Water = PlanetMeta.TexWater;
            GlobeRef.Texture_Sand = PlanetMeta.TexSand;
            GlobeRef.Texture_Grass = PlanetMeta.TexGrass;
            GlobeRef.Texture_Rock = PlanetMeta.TexRock;
            GlobeRef.Texture_Snow = PlanetMeta.TexSnow;
            GlobeRef.Texture_Detail = Settings.TexDetail;

            GlobeRef.UpdateTextures();
        }
        #endregion


        #region Mouse Functions


        /// <summary>
        /// Both the extra pickers and the globe append to the same list.
        /// </summary>
        internal void GetMousePicks_Rough(ref List<MousePickResult> lstResults)
        {
            Event_MousePicks?.Invoke(ref lstResults);
            GlobeRef.GetMousePicks(ref lstResults);
        }
        #endregion

    

        #region Drawing calls

        /// <summary>
        /// Draw order: standard geometry, then the player avatar, then debug click boxes, then
        /// sprites, which are batched only when any are registered. In the second pass the depth
        /// buffer is cleared, so the on-top items draw over everything else; wireframe items switch
        /// the rasterizer to wire and then restore it.
        /// </summary>
        internal void DrawZones(CameraData camera)
        {
            #region Skydome and terrain draw calls
            DrawGroup.EventDraw_Standard?.Invoke(camera);
            #endregion

            #region Draw Avatar
            //Draw Avatar if in zoneview
            Manager.Avatar.PlayerAvatar.Draw_Model(camera);
            if (Manager.Settings.Set_Debug.ModelClickBoundingBoxes)
            {
                DrawGroup.EventDraw_ClickAABB?.Invoke(camera);
                Manager.Avatar.PlayerAvatar.Draw_ClickAABB(camera);
            }
            #endregion

            if (DrawGroup.Count_SpriteBatch > 0)
            {
                UIGlobals.SpriteBatchAlpha.Begin(SpriteSortMode.Deferred, null, null, null);
                DrawGroup.EventDraw_SpriteBatch?.Invoke(camera);
                UIGlobals.SpriteBatchAlpha.End();
            }

            #region Draw Second Pass items    
            if (DrawGroup.SecondPass)
            {
                Program.GameCore.GraphicsDevice.RasterizerState = UIGlobals.Rasterizer_Current;
                Program.GameCore.GraphicsDevice.Clear(ClearOptions.DepthBuffer, Color.Black, 1.0f, 0);
                DrawGroup.EventDraw_Ontop?.Invoke(camera);

                if (DrawGroup.Count_Wireframe > 0)
                {
                    Program.GameCore.GraphicsDevice.RasterizerState = UIGlobals.Rasterizer_Wire;
                    DrawGroup.EventDraw_Wireframe?.Invoke(camera);
                    Program.GameCore.GraphicsDevice.RasterizerState = UIGlobals.Rasterizer_Current;
                }
            }
            #endregion
        }
        #endregion
    }
}
