/*
 * Drives the locally controlled avatar, in one of two movement modes picked by AvatarInputMode.
 * Movement keys add to two per-frame input buffers. LoopUpdate_Frame then either sends the walk
 * input to the planet's physics zone or applies the flight input itself. Physics hands results
 * back through Update_FromPhysics. Every path that moves or turns the avatar ends by updating the
 * bounding box, camera, scene-avatar notification and attachments. Fly speed and side-step are
 * copied from settings and refreshed when settings change.
 */
using System;
using System.Collections.Generic;
using Vector2 = System.Numerics.Vector2;
using Galaxy.Common.Utils;
using Galaxy.Common.Assets;
using Microsoft.Xna.Framework;
using Galaxy.Viewer.Cameras;
using Galaxy.Common.Network.Packets;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.Input;
using Galaxy.Viewer.Developer;

namespace Galaxy.Viewer.Avatar
{
    #region [Directional Player Character]



    /// <summary>
    /// Player avatar. Flight input is held as a signed distance per axis, and walk input as unit
    /// steps that the physics zone turns into motion.
    /// </summary>
    internal class AvatarPlayer : AvatarBase
    {
        #region [Class Memebers]



        /// <summary>
        /// Developer stats are registered once per type in the static constructor and are shared by
        /// every instance.
        /// </summary>
        private static readonly StatEntry Stat_PosX;
        private static readonly StatEntry Stat_PosY;
        private static readonly StatEntry Stat_PosZ;
        private static readonly StatEntry Stat_ModelOffset;



        private Vector3 KeyInput_FreeFlight; //Our input is for velocity, so it needs to be a Vector3
        private Vector2 KeyInput_WalkCapsule;
        internal Enum_AvatarInputMode AvatarInputMode; //R&D mode to toggle between free flight and bepu capsule

        private bool RotationChanged;
        private float FlySpeed;
        private bool UseSideStep;



        /// <summary>
        /// Setting the position refreshes the four developer stats, but only while the developer
        /// panel shows the group these stats belong to. The check uses Stat_PosX's group for all
        /// four because all are registered under "Avatar".
        /// </summary>
        internal override DVector3 AvatarPositionS
        {
            get { return base.AvatarPositionS; }
            set
            {
                base.AvatarPositionS = value;

                if (Manager.Developer.SelectedIndex == Stat_PosX.StatGroupIndex)
                {
                    Stat_PosX.StatValue = value.X.ToString("#,##0.00");
                    Stat_PosY.StatValue = value.Y.ToString("#,##0.00");
                    Stat_PosZ.StatValue = value.Z.ToString("#,##0.00");
                    Stat_ModelOffset.StatValue = ModelOffset.Y.ToString("#,##0.00");
                }
            }
        }



        #endregion



        #region [Constructor]



        static AvatarPlayer()
        {
            Stat_PosX = Manager.Developer.AddStat("Avatar", "Planet Space X");
            Stat_PosY = Manager.Developer.AddStat("Avatar", "Planet Space Y");
            Stat_PosZ = Manager.Developer.AddStat("Avatar", "Planet Space Z");

            Stat_ModelOffset = Manager.Developer.AddStat("Avatar", "Model Offset");
        }

        /// <summary>
        /// The start position is the planet position plus an offset from the gatekeeper. The same
        /// call writes the starting altitude through its out parameter. Subscribes to settings
        /// changes so the cached fly speed and side-step flag stay current.
        /// </summary>
        internal AvatarPlayer(Net_SceneAppearance appearance) : base(appearance.Model)
        {
            KeyInput_FreeFlight = Vector3.Zero;
            KeyInput_WalkCapsule = new Vector2(0, 0);
            AvatarInputMode = Enum_AvatarInputMode.WalkingCapsule;

            SceneAppearance = appearance;
            AvatarPositionS = Manager.Scene.CurrentPlanet.PositionS + Manager.Gatekeeper.CalculateInitialPositionP(out _Altitude);
            FacingY = 0f;

            FlySpeed = (float)Manager.Settings.Set_General.CameraFlySpeedPerSecond;
            UseSideStep = Manager.Settings.Set_General.UseSideStep;

            Manager.Settings.Event_SettingsChanged += OnSettingsChanged;
        }



        #endregion



        #region [Functions - Loading]



        /// <summary>
        /// Eye level is read from the Y of the first bounding corner of the first mesh.
        /// RotationChanged is set so the next free-flight update rebuilds the rotation even if the
        /// position has not moved. Attachments are applied only now that the model exists.
        /// </summary>
        protected override void FinalizeModel()
        {
            base.FinalizeModel();

            Manager.Cameras.AvatarEyeLevel = GetMeshList[0].PartBounding.BoundingCorners[0].Y;
            RotationChanged = true;
            Manager.Cameras.SetAvatarPosition(AbsoluteRotation, WorldPositionS, _Altitude, true);

            foreach (var attachment in Manager.Avatar.Attachments) Attachment_AddOrUpdate(attachment.Value);
        }

        /// <summary>
        /// Places the avatar at a planet-relative position, with up taken from that direction and
        /// altitude set to the ground height under it. Passing true makes the camera and scene jump
        /// rather than follow, and TeleportReset runs after the new position is in place.
        /// </summary>
        internal void SetPositionDirect(DVector3 positionP, float rotation)
        {
            WorldUp = DVector3.Normalize(positionP);
            FacingY = rotation;
            RotationChanged = true;

            var pos = Manager.Scene.CurrentPlanet.PositionS;
            _Altitude = Manager.Scene.CurrentPlanet.GlobeRef.GetGroundHeight(WorldUp);
            AvatarPositionS = pos + positionP;

            FinalizePositionUpdate(true);
            Manager.Scene.SceneAvatars.TeleportReset();
        }



        #endregion



        #region [Functions - Update and Bepu Physics]



        /// <summary>
        /// The base update runs first, then exactly one movement path, then the camera advances by
        /// the frame time in seconds.
        /// </summary>
        internal void LoopUpdate_Frame(GameTime gameTime)
        {
            Update(gameTime);

            if (AvatarInputMode == Enum_AvatarInputMode.WalkingCapsule)
            {
                Update_BepuCapsule(gameTime);
            }
            else
            {
                Update_FreeFlight(gameTime);
            }

            Manager.Cameras.UpdateCamera((float)gameTime.ElapsedGameTime.TotalSeconds);
        }



        /// <summary>
        /// Horizontal flight moves along the avatar's forward and right axes, then projects the
        /// result back onto a sphere around the planet at the current altitude. Example: an offset
        /// of (0,100,0) with altitude 100 gives up (0,1,0) and a position of planet+(0,100,0). Only
        /// X and Z of the flight input are read, because vertical motion changes _Altitude
        /// directly.
        /// </summary>
        private void Update_FreeFlight(GameTime gTime)
        {
            var Pos = Manager.Scene.CurrentPlanet.PositionS;
            var offsetPos = AvatarPositionS - Pos;

            if (KeyInput_FreeFlight.X != 0)
            {
                offsetPos += UpdateTranslation(offsetPos, AbsoluteRotation.Forward, KeyInput_FreeFlight.X);
            }

            if (KeyInput_FreeFlight.Z != 0)
            {
                offsetPos += UpdateTranslation(offsetPos, AbsoluteRotation.Right, KeyInput_FreeFlight.Z);
            }

            // Both buffers are cleared so input never carries over into the next frame, whichever
            // mode is active.
            KeyInput_FreeFlight = Vector3.Zero;
            KeyInput_WalkCapsule = Vector2.Zero;

            _GroundHeight = Manager.Scene.CurrentPlanet.GlobeRef.GetGroundHeight(offsetPos);
            // Altitude is never allowed below the ground height under the avatar.
            if (_Altitude < _GroundHeight) _Altitude = _GroundHeight;
            WorldUp = DVector3.Normalize(offsetPos);

            offsetPos = Pos + (WorldUp * _Altitude);

            // The rotation and downstream updates are skipped when neither the position nor the
            // facing changed.
            if (AvatarPositionS != offsetPos || RotationChanged)
            {
                AvatarPositionS = offsetPos;

                WorldRotation = Matrix.CreateFromAxisAngle(Vector3.Up, FacingY);
                AbsoluteRotation = WorldRotation * RotationBaseMatrix;

                FinalizePositionUpdate(false);
                RotationChanged = false;
            }
        }

        /// <summary>
        /// The walk input goes to the physics zone as an unnormalised sum of unit steps; forward
        /// plus left gives (-1,1). The buffers are cleared only once a zone has received them.
        /// </summary>
        private void Update_BepuCapsule(GameTime gTime)
        {
            if (Manager.Scene.CurrentPlanet.CurrentPhysicsZone != null)
            {
                Manager.Scene.CurrentPlanet.CurrentPhysicsZone.Physics.UpdatePlayerGoals((float)gTime.ElapsedGameTime.TotalSeconds, KeyInput_WalkCapsule);
                KeyInput_WalkCapsule = Vector2.Zero;
                KeyInput_FreeFlight = Vector3.Zero;
            }
        }

        /// <summary>
        /// Physics callback with a zone anchor and a position relative to it, converted to absolute
        /// space. Up is the direction of the anchor, not of the avatar itself.
        /// </summary>
        internal void Update_FromPhysics(DVector3 anchor, Vector3 position)
        {
            AvatarPositionS = GalaxyMathHelper.ZoneToAbs(Manager.Scene.CurrentPlanet.PositionS, anchor, position);
            _Altitude = DVector3.Distance(AvatarPositionS, Manager.Scene.CurrentPlanet.PositionS) - AvatarHeight / 2; //the feet, where flying goes on from

            WorldRotation = Matrix.CreateFromAxisAngle(Vector3.Up, FacingY);
            AbsoluteRotation = WorldRotation * RotationBaseMatrix;

            WorldUp = DVector3.Normalize(anchor);

            FinalizePositionUpdate(false);
        }

        /// <summary>
        /// Shared tail of every move. The bounding box is refreshed before the camera and
        /// attachments read WorldPositionS.
        /// </summary>
        private void FinalizePositionUpdate(bool jumpDirect)
        {
            Update_AxisBounding(false);
            Manager.Cameras.SetAvatarPosition(AbsoluteRotation, WorldPositionS, _Altitude, jumpDirect);
            Manager.Scene.SceneAvatars.PlayerPositionChanged(jumpDirect);

            UpdateAttachments(WorldPositionS, AbsoluteRotation);
        }



        #endregion



        #region [Functions - Movement]



        /// <summary>
        /// Holding Shift switches the animation to running. Forward subtracts from flight X while
        /// backward adds, and UpdateTranslation applies that sign along AbsoluteRotation.Forward.
        /// </summary>
        internal void MoveForward(float frameTime)
        {
            var state = UIGlobals.KeyShift ? Enum_AvatarActionState.Running : Enum_AvatarActionState.Walking;
            SetAnimationState(state);

            KeyInput_FreeFlight.X -= FlySpeed * frameTime;
            KeyInput_WalkCapsule += new Vector2(0, 1);
        }

        internal void MoveBackward(float frameTime)
        {
            SetAnimationState(Enum_AvatarActionState.Walking);

            KeyInput_FreeFlight.X += FlySpeed * frameTime;
            KeyInput_WalkCapsule += new Vector2(0, -1);
        }

        /// <summary>
        /// With side-step off, left and right turn the avatar at 0.8 rad per second instead; a
        /// 0.016 s frame turns it 0.0128 rad.
        /// </summary>
        internal void MoveLeft(float frameTime)
        {
            if (UseSideStep)
            {
                KeyInput_FreeFlight.Z += FlySpeed * frameTime;
                KeyInput_WalkCapsule += new Vector2(-1, 0);
            }
            else
            {
                ChangeYaw(0.8f * frameTime);
            }
        }

        internal void MoveRight(float frameTime)
        {
            if (UseSideStep)
            {
                KeyInput_FreeFlight.Z -= FlySpeed * frameTime;
                KeyInput_WalkCapsule += new Vector2(1, 0);
            }
            else
            {
                ChangeYaw(0.8f * -frameTime);
            }
        }

        /// <summary>
        /// Up and down change altitude directly at fly speed. Update_FreeFlight then raises the
        /// value back to ground height if needed.
        /// </summary>
        internal void MoveUp(float frameTime)
        {
            _Altitude += FlySpeed * frameTime;
        }

        internal void MoveDown(float frameTime)
        {
            _Altitude -= FlySpeed * frameTime;
        }

        /// <summary>
        /// Cycles camera mode 0 → 1 → 0; any mode above 1 wraps to 0.
        /// </summary>
        internal static void ToggleCameraView()
        {
            var switchValue = (int)Manager.Cameras.CameraMode + 1;
            if (switchValue > 1) switchValue = 0;

            Manager.Cameras.CameraMode = (Enum_CameraMode)switchValue;
        }

        internal static void ChangePitch(float amount)
        {
            Manager.Cameras.UpdatePitch(amount);
        }

        /// <summary>
        /// In walking mode the turn is applied at once, with the same steps as
        /// FinalizePositionUpdate(false). In flight it is deferred through RotationChanged to the
        /// next Update_FreeFlight.
        /// </summary>
        internal void ChangeYaw(float amount)
        {
            if (amount == 0) return;

            FacingY += amount;

            if (AvatarInputMode == Enum_AvatarInputMode.WalkingCapsule)
            {
                WorldRotation = Matrix.CreateFromAxisAngle(Vector3.Up, FacingY);
                AbsoluteRotation = WorldRotation * RotationBaseMatrix;

                Update_AxisBounding(false);
                Manager.Cameras.SetAvatarPosition(AbsoluteRotation, WorldPositionS, _Altitude, false);
                Manager.Scene.SceneAvatars.PlayerPositionChanged(false);
                UpdateAttachments(WorldPositionS, AbsoluteRotation);
            }
            else
            {
                RotationChanged = true;
            }
        }



        #endregion



        #region [Rendering]



        /// <summary>
        /// Returns false with a null result until geometry has loaded. Otherwise it defers to the
        /// base pick, tagged as a self-pick.
        /// </summary>
        internal bool TestMousePick_Rough(out MousePickResult obResult)
        {
            obResult = null;

            if (!GeometryLoaded) return false;
            if (TestMousePick_Rough(out obResult, Enum_MousePickType.PickAvatarSelf)) return true;

            return false;
        }

        /// <summary>
        /// Appends every rough hit from any attachment to the caller's list.
        /// </summary>
        internal void AttachmentTestMousePick_Rough(ref List<MousePickResult> lstResults)
        {
            foreach (var attachment in AvatarAttachments.Values)
            {
                if (attachment.TestMousePick_Rough(out MousePickResult foundResult)) lstResults.Add(foundResult);
            }
        }

        /// <summary>
        /// Stops at the first attachment that reports an accurate hit.
        /// </summary>
        internal bool AttachTestMousePick_Accurate(MousePickResult pIntersect)
        {
            foreach (var attachment in AvatarAttachments.Values)
            {
                if (attachment.TestMousePick_Accurate(pIntersect)) return true;
            }

            return false;
        }

        /// <summary>
        /// The camera decides whether the player's own model is drawn.
        /// </summary>
        internal override void Draw_Model(CameraData camera)
        {
            if (Manager.Cameras.RenderAvatar) base.Draw_Model(camera);
        }



        #endregion



        #region [Interfaces]



        private void OnSettingsChanged()
        {
            FlySpeed = (float)Manager.Settings.Set_General.CameraFlySpeedPerSecond;
            UseSideStep = Manager.Settings.Set_General.UseSideStep;
        }



        #endregion
    }



    #endregion
}
