using System;
using System.Linq;
using Galaxy.Common.Network;
using Galaxy.Common.Network.Packets;
using Galaxy.Common.Utils;
using Galaxy.Viewer;
using Galaxy.Viewer.Avatar;
using Galaxy.Viewer.Cameras;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.GUI.Controls;
using Galaxy.Viewer.Scene;
using Microsoft.Xna.Framework;
using Xunit;

namespace Galaxy.Tests.Viewer
{
    public partial class ViewerJobTests
    {
        /// <summary>
        /// Steps frames one update each (as the keyboard handler is called once an update), calling the move first,
        /// until the avatar, once standing still, is that far (metres) from where it stood; its move in the physics zone's space
        /// </summary>
        private Vector3 MoveAvatar(Action<AvatarPlayer> move, float distance)
        {
            // The zone is taken before the move, so both ends are converted with the same anchor
            // even if the physics zone changes during the walk.
            AvatarPlayer player = Manager.Avatar.PlayerAvatar;
            ZoneBase zone = Manager.Scene.CurrentPlanet.CurrentPhysicsZone;
            DVector3 start = StandStill();
            // With fixed time step off, each stepped frame runs one update and one move call. The
            // finally turns it back on even when the wait times out.
            Program.GameCore.IsFixedTimeStep = false;
            try
            {
                // The move is requested each frame until the avatar is strictly farther than
                // distance from where it stood.
                Viewer.RunUntil(() => { move(player); return DVector3.Distance(start, player.AvatarPositionS) > distance; }, "the avatar to move", 60);
            }
            finally { Program.GameCore.IsFixedTimeStep = true; }
            DVector3 planet = Manager.Scene.CurrentPlanet.PositionS;
            // Both positions are made relative to the same planet and anchor, so their difference
            // is the move alone. For example, zone points (10,0,5) and (11.5,0,5) give (1.5,0,0).
            return GalaxyMathHelper.AbsToZone(planet, zone.AnchorPos, player.AvatarPositionS) - GalaxyMathHelper.AbsToZone(planet, zone.AnchorPos, start);
        }

        private DVector3 StandStill()
        {
            DVector3 position = Manager.Avatar.PlayerAvatar.AvatarPositionS;
            // Consecutive frames are compared. Less than 1e-4 m between two frames counts as
            // standing still, and the last position read is returned.
            Viewer.RunUntil(() => { DVector3 last = position; position = Manager.Avatar.PlayerAvatar.AvatarPositionS; return DVector3.Distance(last, position) < 1e-4; }, "the avatar to stand still");
            return position;
        }

        /// <summary>
        /// The vertical part is dropped before normalising, so slopes do not lower the direction
        /// checks. The move therefore needs a horizontal part.
        /// </summary>
        private static Vector3 Horizontal(Vector3 v) => Vector3.Normalize(new Vector3(v.X, 0, v.Z));

        [Fact]
        public void J04_Move_WalksWhereTheAvatarFaces_StrafesAndTurns_OnTheTerrain()
        {
            InWorld();
            // MoveAvatar reads the physics zone, so it must exist first.
            Viewer.RunUntil(() => Manager.Scene.CurrentPlanet.CurrentPhysicsZone != null, "the avatar's physics zone");
            AvatarPlayer player = Manager.Avatar.PlayerAvatar;
            Assert.Equal(Enum_AvatarInputMode.WalkingCapsule, player.AvatarInputMode);
            // While a window holds input focus, the keys go to it and not to the avatar.
            Assert.False(Manager.GUI.HasInputFocus, "a window holds the keys the arrows would move the avatar with");
            // This is the distance from the planet's centre, compared again at the end to show the
            // avatar stayed on the ground.
            double altitude = DVector3.Distance(player.AvatarPositionS, Manager.Scene.CurrentPlanet.PositionS);

            Vector3 walked = MoveAvatar(p => p.MoveForward(1f / 60), 1.5f);
            // A dot product above 0.95 means within about 18 degrees of the facing.
            Assert.True(Vector3.Dot(Horizontal(walked), Vector3.Normalize(player.AvatarFacing)) > 0.95f, "walked " + walked + ", facing " + player.AvatarFacing);
            Assert.True(Math.Abs(walked.Y) < 0.5f, "walked off the ground: " + walked);

            // right of the facing, with the arrow keys set to step sideways
            Vector3 stepped = MoveAvatar(p => p.MoveRight(1f / 60), 1f);
            // Cross(facing, Up) points to the right. Facing (0,0,-1) gives (1,0,0).
            Assert.True(Vector3.Dot(Horizontal(stepped), Vector3.Cross(player.AvatarFacing, Vector3.Up)) > 0.95f, "stepped " + stepped);

            // A quarter turn (π/2), so the next walk should be at right angles to the first.
            Viewer.OnLoop(() => player.ChangeYaw(MathHelper.PiOver2));
            Vector3 turned = MoveAvatar(p => p.MoveForward(1f / 60), 1f);
            Assert.True(Vector3.Dot(Horizontal(turned), Vector3.Normalize(player.AvatarFacing)) > 0.95f, "walked " + turned + " after turning, facing " + player.AvatarFacing);
            // A dot product below 0.1 means nearly perpendicular to the first walk.
            Assert.True(Vector3.Dot(Horizontal(turned), Horizontal(walked)) < 0.1f, "the turn did not change the way: " + turned);

            // still on the ground of the planet, a few metres from where it stood
            Assert.InRange(DVector3.Distance(player.AvatarPositionS, Manager.Scene.CurrentPlanet.PositionS) - altitude, -1d, 1d);
        }

        private static double Altitude() => DVector3.Distance(Manager.Avatar.PlayerAvatar.AvatarPositionS, Manager.Scene.CurrentPlanet.PositionS);

        // where the avatar's model is drawn: its feet
        private static double FeetAltitude() => DVector3.Distance(Manager.Avatar.PlayerAvatar.WorldPositionS, Manager.Scene.CurrentPlanet.PositionS);

        [Fact]
        public void J04b_JumpAndFly_RiseOffTheTerrain()
        {
            InWorld();
            Viewer.RunUntil(() => Manager.Scene.CurrentPlanet.CurrentPhysicsZone != null, "the avatar's physics zone");
            // The ground altitude is taken at rest, so the jump and landing are measured against a
            // still avatar.
            StandStill();
            double ground = Altitude();
            // The feet are tracked separately from the avatar position. The fly and walk checks
            // below compare the drawn model's height.
            double feet = FeetAltitude();

            // Ctrl held: the jump is asked for on the next update, and the avatar rises and comes down again
            Viewer.OnLoop(() => UIGlobals.KeyJump = true);
            // top keeps the highest altitude seen during the jump.
            double top = ground;
            // The key is cleared in the first callback, so the jump is seen for one update only.
            Viewer.RunUntil(() => { UIGlobals.KeyJump = false; top = Math.Max(top, Altitude()); return top > ground + 0.5; }, "the jump");
            // Landed means back within 5 cm of the starting altitude.
            Viewer.RunUntil(() => Math.Abs(Altitude() - ground) < 0.05, "the landing");

            UIWindow bar = ViewerFixture.Window(Bar_Top.form_name);
            GUI_MenuItem fly = ViewerFixture.Control<GUI_MenuItem>(bar, m => m.cText == "Fly");
            Viewer.OnLoop(() => fly.Event_OnClick(fly));
            // The click switches the mode within the same loop call.
            Assert.Equal(Enum_AvatarInputMode.FreeCamera, Manager.Avatar.PlayerAvatar.AvatarInputMode);
            Viewer.RunUntil(() => true, "a flying frame");
            // Starting to fly must not move the feet more than 5 cm.
            Assert.InRange(FeetAltitude() - feet, -0.05, 0.05);
            MoveAvatar(p => p.MoveUp(1f / 60), 3f);
            // One more frame lets the last requested step up take effect before the height is
            // read.
            Viewer.RunUntil(() => true, "the last step up");
            double flying = Altitude();
            int frames = 0;
            // Ten frames with no input: flying must hold the height within 1 cm, and it must be at
            // least 1.5 m above the ground.
            Viewer.RunUntil(() => ++frames == 10, "ten frames");
            Assert.True(flying > ground + 1.5 && Math.Abs(Altitude() - flying) < 0.01, "flying up did not stay up: " + (Altitude() - ground));

            // walking again sets the avatar back on the ground below it, where flying starts from next time
            GUI_MenuItem walk = ViewerFixture.Control<GUI_MenuItem>(bar, m => m.cText == "Walk");
            Viewer.OnLoop(() => walk.Event_OnClick(walk));
            // Walking again drops the avatar until its feet are back within 5 cm of where they
            // stood.
            Viewer.RunUntil(() => Math.Abs(FeetAltitude() - feet) < 0.05, "the avatar to stand on the ground below");
            Viewer.OnLoop(() => fly.Event_OnClick(fly));
            Viewer.RunUntil(() => true, "a flying frame");
            Assert.InRange(FeetAltitude() - feet, -0.05, 0.05);
            // The avatar is left walking, the mode J04 asserts at its start.
            Viewer.OnLoop(() => walk.Event_OnClick(walk));
        }

        private static double CameraDistance() => DVector3.Distance(Manager.Cameras.GetCameraData.PositionS, Manager.Avatar.PlayerAvatar.WorldPositionS);

        [Fact]
        public void J04c_CameraControl_ZoomSliderMovesTheCameraOut_ResetBringsItBack()
        {
            InWorld();
            StandStill();
            UIWindow bar = ViewerFixture.Window(Bar_Top.form_name);
            GUI_MenuItem item = ViewerFixture.Control<GUI_MenuItem>(bar, m => m.cText == "Camera Control");
            Viewer.OnLoop(() => item.Event_OnClick(item));
            UIWindow form = ViewerFixture.Window(Form_Camera.form_name);
            Assert.True(form.cVisible);
            // The distance is taken at rest, with the camera's default zoom.
            double near = CameraDistance();

            // the Zoom slider pressed and dragged to the right, as the mouse handler hands it to the GUI
            GUI_Slider zoom = ViewerFixture.Controls(form).OfType<GUI_Slider>().ElementAt(2);
            // The press is 10 px into the slider and the drag goes 90 px to its right, both 8 px
            // below its top.
            Point from = new Point(zoom.cAbsLeft + 10, zoom.cAbsTop + 8), to = new Point(zoom.cAbsLeft + 100, zoom.cAbsTop + 8);
            // Hovering first lets the GUI know the control under the pointer before the press, as
            // the mouse handler does.
            Viewer.OnLoop(() => { Manager.GUI.Input_Hover(from); Manager.GUI.Input_Click(from, true, false); });
            Viewer.OnLoop(() => { Manager.GUI.Input_Hover(to); Manager.GUI.Input_Drag(to); });
            // The camera must end up more than three times as far from the feet.
            Viewer.RunUntil(() => CameraDistance() > near * 3, "the camera to move out");
            Viewer.OnLoop(() => Manager.GUI.Input_Click(to, true, true));

            Viewer.Click(ViewerFixture.Control<GUI_Button>(form, b => b.cText == "Reset"));
            // Reset must bring the camera within 5% of the first distance.
            Viewer.RunUntil(() => Math.Abs(CameraDistance() - near) < near * 0.05, "the camera back where it was");
            // Clicking the menu item again closes Camera Control.
            Viewer.OnLoop(() => item.Event_OnClick(item));
        }

        [Fact]
        public void J20_OtherAvatars_PositionFromOneUserShowsOnTheOther_WithNameTag_AndContentsListTheViewersAvatar()
        {
            InWorld();
            // Waits for zs_render, so the zone's hash and anchor are known before Bob uses them.
            Viewer.RunUntil(() => Manager.Scene.CurrentPlanet.CurrentAvatarZone?.GetZoneState == Enum_ZoneState.zs_render, "the avatar zone's contents");
            ZoneBase zone = Manager.Scene.CurrentPlanet.CurrentAvatarZone;
            PEncoder_Scene scene = new PEncoder_Scene();

            // Leaving the using logs Bob out, which the last wait depends on.
            using (TestPeer bob = TestPeer.LogIn(Viewer, "Bob Jones", "Secret12", true))
            {
                // Bob loads the zone and hears of the viewer's avatar in it
                bob.Planet.SendMessage(scene.BuildRequest_ZoneContents(new NetRequest_ZoneContents { ZoneHash = zone.ZoneHash, UserEntering = true, IsAvatarZone = true }));
                NetResponse_ZoneContents contents = scene.ReadResponse_ZoneContents(bob.Expect(true, Enum_Service.Scene, (byte)Enum_PackScene.ZoneContentsRep));
                Assert.Contains(contents.List_Avatars, a => a.UserID == Manager.Users.GetUserAccount.UserID);

                // Bob's position in the zone shows his avatar, with his name, in the viewer
                Vector3 here = GalaxyMathHelper.AbsToZone(Manager.Scene.CurrentPlanet.PositionS, zone.AnchorPos, Manager.Avatar.PlayerAvatar.AvatarPositionS);
                // Only this first update names the zone. The next one carries none.
                bob.Planet.SendMessage(scene.Build_PosUpdate(new Net_AvatarPosUpdate { ZoneID = zone.ZoneHash, AvPosition = here + new Vector3(2, 0, 0) }, false));
                AvatarRemote remote = null;
                // The name may arrive after the avatar, so both are awaited together.
                Viewer.RunUntil(() => (remote = Manager.Scene.CurrentPlanet.GetRemoteAvatars().SingleOrDefault(a => a.UserID == bob.UserID)) != null && remote.UserName == "Bob Jones", "Bob's avatar with his name");

                // and it follows where he goes next
                Vector3 there = here + new Vector3(2, 0, 6);
                bob.Planet.SendMessage(scene.Build_PosUpdate(new Net_AvatarPosUpdate { AvPosition = there, FromTeleport = true }, false));
                // ZoneToAbs with the same planet and anchor turns the zone position back into the
                // viewer's absolute space, within 1 cm.
                DVector3 expected = GalaxyMathHelper.ZoneToAbs(Manager.Scene.CurrentPlanet.PositionS, zone.AnchorPos, there);
                Viewer.RunUntil(() => DVector3.Distance(remote.AvatarPositionS, expected) < 0.01, "Bob's avatar to move");

                // the viewer's own moves reach Bob
                MoveAvatar(p => p.MoveForward(1f / 60), 0.5f);
                // as a position, or as a zone change when the move crossed into another zone
                NetworkPacket heard = null;
                // Either packet counts, because the walk may or may not cross a zone border.
                Viewer.RunUntil(() => (heard = bob.Received(true, Enum_Service.Scene, (byte)Enum_PackScene.AvatarPosUpdate, (byte)Enum_PackScene.AvatarChangeZone)) != null, "the viewer's position at Bob");
                // The mover's ID sits in a different field for each packet type.
                Guid mover = heard.PacketType == (byte)Enum_PackScene.AvatarPosUpdate ? scene.Read_PosUpdate(heard, true).AvatarID : scene.Read_AvatarZoneChange(heard).Avatar.UserID;
                Assert.Equal(Manager.Users.GetUserAccount.UserID, mover);
            }

            // Bob's logout must remove his avatar from the viewer.
            Viewer.RunUntil(() => Manager.Scene.CurrentPlanet.GetRemoteAvatars().Count == 0, "Bob's avatar to leave when he logs out");
        }
    }
}
