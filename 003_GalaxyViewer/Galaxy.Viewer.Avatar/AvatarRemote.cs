/*
 * Displays another user's avatar, moving it smoothly between network position updates. SetPosition
 * stores each incoming sample under a lock. Update then promotes samples into a start/end pair and
 * interpolates position and facing over the time between their timestamps. A name tag is resolved
 * asynchronously from the user service and drawn above the head bone.
 */
using System;
using System.Linq;
using System.Diagnostics;
using Galaxy.Common.Utils;
using Galaxy.Common.Assets;
using Microsoft.Xna.Framework;
using Galaxy.Viewer.Cameras;
using Galaxy.Common.Network.Packets;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.Input;

namespace Galaxy.Viewer.Avatar
{
    #region [Remote Player Character]



    internal class AvatarRemote : AvatarBase
    {
        #region [Class Members]



        /// <summary>
        /// Setting UserName remeasures the name tag, so a later name resolution recenters the text.
        /// </summary>
        private string _user_name;
        internal int DrawIndex_NameTag;

        private Vector2 tag_text_position;
        private Vector2 tag_text_center;
        private Vector3 tag_screen_space;
        private Matrix TagTransform;
        private Matrix TagOffsetTranslation;
        /// <summary>
        /// Height of the name tag above the head bone, in model units.
        /// </summary>
        private static readonly float TagHeight;

        internal Net_UserData UserAccountInfo;



        internal Guid UserID { get; }
        internal string UserName
        {
            get { return _user_name; }
            set
            {
                _user_name = value;
                CreateNameTag();
            }
        }



        /// <summary>
        /// Distance within which a location transition snaps to its end state.
        /// </summary>
        private const double Transition_Margin = 0.01d;

        private bool Trans_Location;
        private bool Trans_Rotation;

        /// <summary>
        /// Set by SetPosition when a sample arrives and consumed by Update only once no transition
        /// is running. Samples that arrive mid-transition therefore overwrite each other, and only
        /// the newest one is used next.
        /// </summary>
        private bool FreshData;

        private double LerpFullTime;
        private double LerpTime;

        private RemoteAvatarState AvatarState_Start;
        private RemoteAvatarState AvatarState_End;
        private RemoteAvatarState AvatarState_Latest;

        private readonly object Lock_AvatarState;
        /// <summary>
        /// Single stopwatch shared by every remote avatar, so all sample timestamps are
        /// milliseconds on one clock.
        /// </summary>
        private static readonly Stopwatch Timer;



        #endregion



        #region [Constructor]



        static AvatarRemote()
        {
            TagHeight = 0.3f;

            Timer = new Stopwatch();
            Timer.Start();
        }

        /// <summary>
        /// The name shows "Unknown User" until the user-info request answers through
        /// Event_NameResolved. All three states start at the zero position so the first SetPosition
        /// snaps.
        /// </summary>
        internal AvatarRemote(Net_AvatarRemote pRemote) : base(pRemote.Appearance.Model)
        {
            UserID = pRemote.UserID;
            SceneAppearance = pRemote.Appearance;

            UserName = "Unknown User";

            Lock_AvatarState = new object();
            AvatarState_Start = new RemoteAvatarState(DVector3.Zero, 0f, 0);
            AvatarState_End = new RemoteAvatarState(DVector3.Zero, 0f, 0);
            AvatarState_Latest = new RemoteAvatarState(DVector3.Zero, 0f, 0);

            Manager.Users.RequestUserInfo(UserID, Event_NameResolved);
        }



        #endregion



        #region [Load]



        /// <summary>
        /// Name tag and attachments are set up only after the model, because the tag transform
        /// reads head bones.
        /// </summary>
        protected override void FinalizeModel()
        {
            base.FinalizeModel();

            CreateNameTag();

            SetAttachments(SceneAppearance.Attachments);

        }

        /// <summary>
        /// Responses for any other user ID are ignored.
        /// </summary>
        private void Event_NameResolved(BaseTaskEventArgs e)
        {
            var userData = e.RequestObject as Net_UserData;

            if (userData.UserID == UserID)
            {
                UserAccountInfo = userData;
                UserName = userData.UserName;
            }
        }

        internal void SetAttachments(Net_AttachmentData[] attachments)
        {
            var iterateDictionary = AvatarAttachments.Keys.ToList();

            //run through our incoming attachments. If they already exist in our local collection, update that accordingly
            //if not, create them. Then, iterate the original dictionary to see anything that might have been left behind. Remove excess
            foreach (var attachment in attachments)
            {
                if (iterateDictionary.Contains(attachment.AttachmentID)) iterateDictionary.Remove(attachment.AttachmentID);

                Attachment_AddOrUpdate(attachment);
            }

            foreach (var removedAttach in iterateDictionary) Attachment_Remove(removedAttach);

            //finally, force a position update to make sure everythings at the right place
            UpdateAttachments(WorldPositionS, AbsoluteRotation);
        }

        /// <summary>
        /// The first sample, detected by a start position still at zero, and any teleport snap the
        /// avatar straight there. In both cases start, end and latest become the same state. Other
        /// samples just wait for Update to pick them up.
        /// </summary>
        internal void SetPosition(DVector3 AnchorPos, Vector3 vAvatarRelative, float fRotation, bool teleport)
        {
            lock (Lock_AvatarState)
            {
                AvatarState_Latest.PositionS = GalaxyMathHelper.ZoneToAbs(Manager.Scene.CurrentPlanet.PositionS, AnchorPos, vAvatarRelative);
                AvatarState_Latest.Rotation = fRotation;
                AvatarState_Latest.TimeStamp = Timer.ElapsedMilliseconds;

                if (AvatarState_Start.PositionS == DVector3.Zero | teleport)
                {
                    AvatarState_Start = AvatarState_Latest;
                    AvatarState_End = AvatarState_Latest;

                    AvatarPositionS = AvatarState_Latest.PositionS;
                    FacingY = fRotation;
                    WorldRotation = Matrix.CreateFromAxisAngle(Vector3.Up, fRotation);
                }

                FreshData = true;
            }
        }



        #endregion



        #region [Functions - Movement]



        /// <summary>
        /// Each sample pair becomes one transition. Its length is the timestamp gap clamped to
        /// 0.1–1100 ms; samples at 1000 and 1250 ms give 250 ms, so a 16 ms frame advances the lerp
        /// by 0.064. The 0.1 floor keeps equal timestamps, as after a snap, from dividing by zero.
        /// </summary>
        internal override void Update(GameTime gTime)
        {
            //Always run our base update
            base.Update(gTime);

            /// <summary>
            /// Well since we gotta wait for updates anyway, lets take all that time to estimate it better!
            /// Using the timestamps we should be able to get a relevant LerpTime from these remote avatars.
            /// Keeping track of diff timestamps should always give us our packet send interval
            /// </summary>

            if (Trans_Location || Trans_Rotation)
            {
                LerpTime += gTime.ElapsedGameTime.TotalMilliseconds;
                // Clamping LerpTime keeps the lerp amount from passing 1, so the avatar never
                // overshoots the end sample.
                if (LerpTime > LerpFullTime) LerpTime = LerpFullTime;

                var amount = LerpTime / LerpFullTime;

                if (Trans_Location) Transition_Location(amount);
                if (Trans_Rotation) Transition_Rotation(amount);

                AbsoluteRotation = WorldRotation * RotationBaseMatrix;
                Update_AxisBounding(false);
                UpdateAttachments(WorldPositionS, AbsoluteRotation);

                // The walk animation plays while the location moves, and idle resumes once no
                // transition or fresh data remains.
                if (Trans_Location && CurrentActionState != Enum_AvatarActionState.Walking)
                {
                    SetAnimationState(Enum_AvatarActionState.Walking);
                }
            }
            else if(FreshData)
            {
                lock (Lock_AvatarState)
                {
                    AvatarState_Start = AvatarState_End;
                    AvatarState_End = AvatarState_Latest;
                    FreshData = false;
                }

                LerpFullTime = GalaxyMathHelper.Clamp((double)(AvatarState_End.TimeStamp - AvatarState_Start.TimeStamp), 0.1d, 1100d);
                LerpTime = 0d;
                Trans_Location = true;
                Trans_Rotation = true;
            }
            else if (CurrentActionState != Enum_AvatarActionState.Idle)
            {
                SetAnimationState(Enum_AvatarActionState.Idle);
            }

            // Bones exist only after geometry loads. The tag sits TagHeight above the head bone in
            // world space.
            if (GeometryLoaded)
            {
                var NameBone = GetBones[(int)Enum_AttachPoint.Head];
                TagTransform = TagOffsetTranslation * NameBone.Transform_Abs * WorldBaseMatrix;
            }
        }

        /// <summary>
        /// Interpolates from the start sample, not the current position. Once within
        /// Transition_Margin of the end, it snaps there and ends the location transition.
        /// </summary>
        private void Transition_Location(double amount)
        {
            var distance = DVector3.Distance(AvatarPositionS, AvatarState_End.PositionS);
            if (distance > Transition_Margin)
            {
                AvatarPositionS = DVector3.Lerp(AvatarState_Start.PositionS, AvatarState_End.PositionS, amount);
            }
            else
            {
                AvatarPositionS = AvatarState_End.PositionS;
                Trans_Location = false;
            }
        }

        /// <summary>
        /// Facing is interpolated linearly as a raw angle and snaps to the end angle within 0.01.
        /// </summary>
        private void Transition_Rotation(double amount)
        {
            if (!GalaxyMathHelper.NearlyEqual(FacingY, AvatarState_End.Rotation, 0.01f))
            {
                FacingY = MathHelper.Lerp(AvatarState_Start.Rotation, AvatarState_End.Rotation, (float)amount);
                WorldRotation = Matrix.CreateFromAxisAngle(Vector3.Up, FacingY);
            }
            else
            {
                WorldRotation = Matrix.CreateFromAxisAngle(Vector3.Up, AvatarState_End.Rotation);
                FacingY = AvatarState_End.Rotation;
                Trans_Rotation = false;
            }
        }



        #endregion



        #region [Rendering]



        /// <summary>
        /// Same as the player pick, but tagged as a remote-avatar pick.
        /// </summary>
        internal bool TestMousePick_Rough(out MousePickResult result)
        {
            result = null;

            if (!GeometryLoaded) return false;
            if (TestMousePick_Rough(out result, Enum_MousePickType.PickAvatarRemote)) return true;

            return false;
        }

        /// <summary>
        /// Stores half the text size so DrawNameTag can center the string on the projected point.
        /// </summary>
        private void CreateNameTag()
        {
            tag_text_center = UIGlobals.UITheme.Font_Small.GetFont.MeasureString(UserName) * 0.5f;
            TagOffsetTranslation = Matrix.CreateTranslation(new Vector3(0, TagHeight, 0));
        }

        /// <summary>
        /// Projects the tag's origin to screen space and offsets it to center the text, 10 pixels
        /// up, in whole pixels. The tag is drawn only when the projected depth is below 1.
        /// </summary>
        internal void DrawNameTag(CameraData camera)
        {
            tag_screen_space = Program.GameCore.GraphicsDevice.Viewport.Project(Vector3.Zero, camera.Projection, camera.View, TagTransform);
            tag_text_position.X = (int)(tag_screen_space.X - tag_text_center.X);
            tag_text_position.Y = (int)tag_screen_space.Y - 10;

            if (tag_screen_space.Z < 1f) UIGlobals.SpriteBatchAlpha.DrawString(UIGlobals.UITheme.Font_Small.GetFont, _user_name, tag_text_position, Color.White);
        }



        #endregion
    }



    #endregion
}
