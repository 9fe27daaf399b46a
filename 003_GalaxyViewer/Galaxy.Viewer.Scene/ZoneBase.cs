namespace Galaxy.Viewer.Scene
{
    using System;
    using System.Collections.Generic;
    using Galaxy.Common.Utils;
    using Galaxy.Viewer.Avatar;
    using Galaxy.Viewer.Building;
    using Galaxy.Viewer.Input;
    using Galaxy.Viewer.Modifiers;
    using Galaxy.Viewer.Physics;
    using Galaxy.Viewer.TaskEvents;
    using Microsoft.Xna.Framework;
    using Galaxy.Common.Network.Packets;

    /// <summary>
    /// Base of every zone, tied to one terrain quad node. A zone without its own collider points
    /// ZoneAnchor at a nearby collider zone, and Avatars, Physics and AnchorPos resolve through
    /// that anchor.
    /// </summary>
    internal abstract class ZoneBase
    {
        #region Protected Members

        protected Enum_ZoneState zoneState;
        protected int UpdateIndexPhysics;

        #endregion

        #region Internal Members

        internal Guid ZoneHash => TerrainRef.NodeHash;
        internal int ZoneLevel => TerrainRef.QuadLevel;

        internal QuadNode TerrainRef { get; set; }
        internal DVector3 TerrainPos => TerrainRef.GetCenterVertexPos;
        /// <summary>
        /// Every zone sharing an anchor measures relative positions from the same sea level point,
        /// the one on the anchor's terrain.
        /// </summary>
        internal DVector3 AnchorPos => ZoneAnchor.TerrainRef.GetSeaLevelAnchor;
        internal ZoneBase ZoneAnchor { get; set; } //The Zone anchor helps us locate zones that are not colliders but may need to use the model data of the closest zone collidier

        /// <summary>
        /// These casts are null when the anchor zone is not of that type.
        /// </summary>
        internal ZoneAvatar Avatars => ZoneAnchor as ZoneAvatar;
        internal ZonePhysics Physics => ZoneAnchor as ZonePhysics;

        internal readonly Controller_DrawGroup DrawGroup;

        internal Enum_ZoneState GetZoneState
        {
            get => zoneState;
            set
            {
                // Only a real state change re-runs the attach check.
                if (zoneState != value)
                {
                    zoneState = value;
                    CheckEventAttachState();
                }
            }
        }

        #endregion

        #region Private Members

        protected bool ActiveEventsAttached { get; set; }
        private readonly Dictionary<Guid, WorldModel> mWorldModels;

        #endregion

        #region Accessors

        public int ModelCount => mWorldModels.Count;
        /// <summary>
        /// The base count is always 0. ZoneAvatar overrides it with its list size.
        /// </summary>
        internal virtual int AvatarCount { get; }
        #endregion

        #region Base Methods

        internal ZoneBase(QuadNode terrainRef, ZoneBase anchorZone)
        {
            TerrainRef = terrainRef;
            // A null anchor makes the zone its own anchor.
            ZoneAnchor = anchorZone != null ? anchorZone : this;
            mWorldModels = new Dictionary<Guid, WorldModel>();
            // This is set through the property. In the zs_new state the attach check can never
            // attach, so it does not need the DrawGroup created on the next line.
            GetZoneState = Enum_ZoneState.zs_new;
            DrawGroup = new Controller_DrawGroup(terrainRef.PlanetRef.DrawGroup);
        }

        /// <summary>
        /// Events are attached only while rendering, and only when the zone is level 3 or holds at
        /// least one model or avatar. ActiveEventsAttached makes the subscribe and unsubscribe
        /// happen once per transition, so Event_MousePicks never gets the handler twice.
        /// </summary>
        protected void CheckEventAttachState()
        {
            bool shouldAttach = zoneState == Enum_ZoneState.zs_render && (ZoneLevel == 3 || ModelCount > 0 || AvatarCount > 0);
            if (shouldAttach != ActiveEventsAttached)
            {
                ActiveEventsAttached = shouldAttach;

                if (shouldAttach)
                {
                    // Only physics zones step a simulation. The returned index is kept for the
                    // matching unsubscribe.
                    if (this is ZonePhysics)
                    {
                        UpdateIndexPhysics = DrawGroup.SubscribeUpdate(UpdateZonePhysics);
                    }

                    TerrainRef.PlanetRef.Event_MousePicks += GetMousePicks_Rough;
                    DrawGroup.EnsureParentAttached();
                }
                else
                {
                    if (this is ZonePhysics)
                    {
                        DrawGroup.UnsubscribeUpdate(UpdateIndexPhysics);
                    }

                    TerrainRef.PlanetRef.Event_MousePicks -= GetMousePicks_Rough;
                    DrawGroup.ParentDetatch();
                }
            }
        }

        /// <summary>
        /// Callers check DrawIndex_Model == 0 before calling this, because the model and AABB draws
        /// are not guarded here. The update and mod subscriptions skip any index that is already
        /// non-zero, because Model_Add may already have subscribed the update.
        /// </summary>
        internal void StandardModelDrawAttach(WorldModel WrlModel)
        {
            //Add draw models
            WrlModel.DrawIndex_Model = DrawGroup.Subscribe(WrlModel.Draw_Model, WrlModel.DrawMode);
            WrlModel.DrawIndex_AABB = DrawGroup.Subscribe(WrlModel.Draw_ClickAABB, Enum_DrawMode.ClickAABB);
            if (WrlModel.UpdateIndex == 0)
            {
                WrlModel.UpdateIndex = DrawGroup.SubscribeUpdate(WrlModel.Update);
            }

            //Submit all applied mods
            foreach (Mod_Base pMod in WrlModel.GetAppliedMods.Values)
            {
                if (pMod.SubAsset.DrawMode != Enum_DrawMode.None && pMod.DrawIndex == 0)
                {
                    pMod.DrawIndex = DrawGroup.Subscribe(pMod.Draw, pMod.SubAsset.DrawMode);
                }
                if (pMod.SubAsset.AttachUpdate && pMod.UpdateIndex == 0)
                {
                    pMod.UpdateIndex = DrawGroup.SubscribeUpdate(pMod.Update);
                }
            }
        }

        internal void StandardModelDrawDetach(WorldModel WrlModel)
        {
            //Remove draw models
            WrlModel.DrawIndex_Model = DrawGroup.Unsubscribe(WrlModel.DrawIndex_Model);
            // The seed draw is also dropped here, in case the geometry never finished loading.
            WrlModel.DrawIndex_Seed = DrawGroup.Unsubscribe(WrlModel.DrawIndex_Seed);
            WrlModel.DrawIndex_AABB = DrawGroup.Unsubscribe(WrlModel.DrawIndex_AABB);
            WrlModel.UpdateIndex = DrawGroup.UnsubscribeUpdate(WrlModel.UpdateIndex);

            //Remove all applied mods
            foreach (Mod_Base pMod in WrlModel.GetAppliedMods.Values)
            {
                // Only mods that actually hold a subscription are unsubscribed.
                if (pMod.DrawIndex > 0)
                {
                    pMod.DrawIndex = DrawGroup.Unsubscribe(pMod.DrawIndex);
                }

                if (pMod.UpdateIndex > 0)
                {
                    pMod.UpdateIndex = DrawGroup.UnsubscribeUpdate(pMod.UpdateIndex);
                }
            }
        }

        internal void Model_Add(WorldModel WrlModel)
        {
            // A ModelID that is already present throws instead of being replaced.
            if (!mWorldModels.ContainsKey(WrlModel.PropBasic.ModelID))
            {
                mWorldModels.Add(WrlModel.PropBasic.ModelID, WrlModel);
                // The update is subscribed before any geometry exists. StandardModelDrawAttach
                // later sees the non-zero index and does not subscribe again.
                WrlModel.UpdateIndex = DrawGroup.SubscribeUpdate(WrlModel.Update);

                if (WrlModel.GeometryLoaded)
                {
                    //If model playes geometry is already loaded, lets add draws immediatly
                    Model_ReadyToRender(WrlModel);
                }
                else if (!WrlModel.IsEditClone)
                {
                    //If this is a basic cloned model for the editor, seed geometry will never be available. Skip attaching the draw
                    //Submit the model seed draw to fill the gaps with compact geometry
                    WrlModel.DrawIndex_Seed = DrawGroup.Subscribe(WrlModel.Draw_ModelSeed, Enum_DrawMode.Standard);
                }

                // Runs after the insert so ModelCount includes the new model.
                CheckEventAttachState();
            }
            else
            {
                throw new Exception("Attempted to add world model to zone twice!");
            }
        }

        internal void Model_Remove(WorldModel WrlModel)
        {
            // Models not in this zone are ignored and not disposed.
            if (mWorldModels.ContainsKey(WrlModel.PropBasic.ModelID))
            {
                StandardModelDrawDetach(WrlModel);
                mWorldModels.Remove(WrlModel.PropBasic.ModelID);
                Physics.RemovePhysicsModel(WrlModel);

                CheckEventAttachState();

                //Make sure to dispose of the model after all events have been removed
                WrlModel.Dispose();
            }
        }

        internal bool Model_Get(Guid MeshID, out WorldModel WrlModel)
        {
            if (mWorldModels.ContainsKey(MeshID))
            {
                WrlModel = mWorldModels[MeshID];
                return true;
            }
            else
            {
                WrlModel = null;
            }

            return false;
        }

        internal void Model_ReadyToRender(WorldModel WrlModel)
        {
            // A zero model draw index means the model is not attached yet. A repeated call
            // therefore adds neither physics nor draws a second time.
            if (WrlModel.DrawIndex_Model == 0)
            {
                //Check if the model is supposed to be collidable
                if (WrlModel.DrawMode == Enum_DrawMode.Standard)
                {
                    // Only Standard draw mode models get a collider.
                    Physics.AddPhysicsModel(WrlModel);
                }

                //Subscribe draw events for geometry
                StandardModelDrawAttach(WrlModel);

                //No longer render the mesh seed
                WrlModel.DrawIndex_Seed = DrawGroup.Unsubscribe(WrlModel.DrawIndex_Seed);
            }
        }

        /// <summary>
        /// The old instance is detached and its physics removed, but it is not disposed here. The
        /// new instance is attached only if its model draw index is still 0.
        /// </summary>
        internal void Model_SwapInstance(WorldModel NewModelInstance)
        {
            //Find the old version and unsubscribe it from the draw thread
            if (mWorldModels.ContainsKey(NewModelInstance.PropBasic.ModelID))
            {
                WorldModel pOldModel = mWorldModels[NewModelInstance.PropBasic.ModelID];
                Physics.RemovePhysicsModel(pOldModel);

                //Detach draw events for old model instance
                StandardModelDrawDetach(pOldModel);
            }

            //Attach draw events for new model instance
            if (NewModelInstance.DrawIndex_Model == 0)
            {
                StandardModelDrawAttach(NewModelInstance);

                //Check if the model is supposed to be collidable
                if (NewModelInstance.DrawMode == Enum_DrawMode.Standard)
                {
                    Physics.AddPhysicsModel(NewModelInstance);
                }
            }

            //Overwrite the model in the model list with the swapped instance
            mWorldModels[NewModelInstance.PropBasic.ModelID] = NewModelInstance;
            CheckEventAttachState();
        }

        /// <summary>
        /// Only ZoneAvatar and its subclasses accept avatars. The base version always throws.
        /// </summary>
        internal virtual bool Avatar_Add(AvatarRemote NewAvatar, Vector3 vPos_Relative, float fRotation)
        {
            throw new Exception("DEBUG AVATAR ADDED TO VIRTUAL METHOD IN ZONE BASE CLASS");
        }

        internal virtual void Avatar_Remove(Guid AvatarID) { }

        internal virtual bool Avatar_Get(Guid UserID, out AvatarRemote obAvatar)
        {
            obAvatar = null;
            return false;
        }

        internal virtual void Avatar_GetAll(ref List<AvatarRemote> AvatarList) { }

        internal virtual void Avatar_UpdateLocation(Net_AvatarPosUpdate broadcast) { }

        internal virtual void Avatar_UpdateAppearance(NetUpdate_RemoteSceneAppearance pUpdate) { }

        internal virtual void UpdateZonePhysics(GameTime elapsed) { }

        internal virtual void GetMousePicks_Rough(ref List<MousePickResult> lstResults)
        {
            //Invoked through the planet's Event_MousePicks. Performs mouse clicking when camera is occupying dynamic zone
            //Calls down to all models
            if (ModelCount > 0)
            {
                foreach (KeyValuePair<Guid, WorldModel> kPair in mWorldModels)
                {
                    if (kPair.Value.TestMousePick_Rough(out MousePickResult ptrResult))
                    {
                        lstResults.Add(ptrResult);
                    }
                }
            }
        }

        internal virtual void UnloadZone()
        {
            //This function must be called by all dynamically loaded zones deriving from ZoneBase to ensure that
            //body memory is freed when the zone is unloaded safely. Zone states of zs_render detach events and 
            //remove the dynamic body.
            GetZoneState = Enum_ZoneState.zs_unloaded; //This sets the state and removes events if needed

            // Terrain is removed only when a terrain static was registered. RemoveTerrain then
            // resets the handle.
            if (TerrainRef.PhysicsHandle != PhysicsEntity.StaticHandleNull)
            {
                //Call down to procedural zones to remove their generated terrain
                Physics.RemoveTerrain(this);
            }

            // If the state setter already detached the events, this call changes nothing.
            CheckEventAttachState();

            //If the zone contained models (like primitives), unload their graphic resources and drawing controls from the graphics device
            foreach (WorldModel pModel in mWorldModels.Values)
            {
                pModel.Dispose();
            }
            mWorldModels.Clear();
        }
        #endregion
    }
}
