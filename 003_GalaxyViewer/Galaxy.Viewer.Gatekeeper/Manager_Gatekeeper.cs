/*
 * Runs the viewer's login and teleport sequence across the universe and world (planet)
 * connections. Universe_Login prepares the progress bar and queues the universe connection. The
 * universe handshake and login response are handled in Handle_UniversePacket. After a successful
 * login, the universe DRS controller is stepped through UniverseDRS_TaskComplete and then triggers
 * a teleport to the default planet. AttemptTeleport either moves the avatar locally or stores the
 * target in the Teleport fields and looks up its star system. The lookup callback connects to the
 * world server, whose handshake and login lead to WorldConnected, the world DRS controller and
 * finally Load_Scene. Failures go through Universe_LoginResult or World_LoginResult, which show
 * the error on CurrentScreen and release the login wait cursor.
 */
using System;
using Microsoft.Xna.Framework;
using Galaxy.Common.Network;
using Galaxy.Common.Network.Packets;
using Galaxy.Common.Utils;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.Network;
using Galaxy.Viewer.Universe;
using Galaxy.Viewer.Utils;

namespace Galaxy.Viewer.Gatekeeper
{
    internal class Manager_Gatekeeper : ManagerBase
    {
        /// <summary>
        /// Receives progress and error messages. It is the login screen during login and is
        /// replaced by a new Screen_Teleport for each teleport that is not part of login.
        /// </summary>
        internal IScreen CurrentScreen;

        internal readonly PEncoder_Gatekeeper PacketEncoder;
        /// <summary>
        /// Total progress for the whole sequence, set in Universe_Login and written as the final
        /// value in Load_Scene.
        /// </summary>
        private int ProgressMaxValue;
        private Guid WaitToken_LogIn;

        internal readonly Controller_DRS DRS_Universe;
        internal readonly Controller_DRS DRS_World;

        // Teleporting
        private Guid TeleportPlanetID;
        /// <summary>
        /// The teleport target fields are set in AttemptTeleport and read later, after the
        /// asynchronous star-system lookup and world connect, in TeleportSolarSystemMetaReturn,
        /// WorldConnected and Load_Scene.
        /// </summary>
        private DVector3 TeleportPositionP;
        private float TeleportRotation;
        private SolarSystem TeleportStarSystem;

        private GalaxyVersion VersionGalaxy;
        private GalaxyVersion VersionPlanet;
        private Guid DefaultPlanetID;
        private string _welcome;
        /// <summary>
        /// The setter prints to chat only when the text changes, so assigning the same welcome
        /// message again adds no duplicate chat line.
        /// </summary>
        internal string WelcomeMsg
        {
            get => _welcome;
            set
            {
                if (_welcome != value)
                {
                    _welcome = value;
                    Manager.Chat.PrintChatMessage(Enum_ChatMsgType.World, _welcome);
                }
            }
        }

        internal Manager_Gatekeeper() 
        {
            PacketEncoder = new PEncoder_Gatekeeper();
            DRS_Universe = new Controller_DRS();
            DRS_World = new Controller_DRS();
        }

        internal override void Initialize()
        {
            // Gatekeeper packets from both connections are routed to the two handlers below.
            Manager.Network.Subscribe_UniversePackets(Enum_Service.Gatekeeper, Handle_UniversePacket);
            Manager.Network.Subscribe_WorldPackets(Enum_Service.Gatekeeper, Handle_WorldPacket);
        }

        internal void Universe_Login(Screen_Login loginScreen, string name, string pass)
        {
            WaitToken_LogIn = Manager.GUI.Cursors.AddWaitCursorToken();

            // reset and prep progress bar
            CurrentScreen = loginScreen;
            // The fixed 15 matches the three SetProgress(5.0f, …) calls in this class: at login
            // start, on universe login success and before the default-planet teleport. Each DRS
            // controller adds its own maximum on top.
            ProgressMaxValue = 15;
            ProgressMaxValue += DRS_Universe.GetProgressMax();
            ProgressMaxValue += DRS_World.GetProgressMax();
            CurrentScreen.MainProgress.SetProgressMax(Convert.ToSingle(ProgressMaxValue));
            CurrentScreen.MainProgress.SetProgress(5.0f, false);
            CurrentScreen.MainProgress.cVisible = true;

            // set account and connect
            Manager.Users.GetUserAccount.Name = name;
            Manager.Users.GetUserAccount.Password = pass;
            // The connection runs on a background task; the server's handshake then arrives in
            // Handle_UniversePacket.
            Manager.TaskQueue.QueueTask_Background(new TaskQueueWorkItem(Manager.Network.Universe_Connect));
        }

        internal void Universe_LoginResult(bool success, string message)
        {
            Manager.Network.VerifyUniverseConnection(success);
            if (success)
            {
                CurrentScreen.MainProgress.SetProgress(5.0f, true);
                Manager.Chat.PrintChatMessage(Enum_ChatMsgType.Universe, message);
                // Both task lists are sorted here, before any universe task runs. The world list
                // is only run later, in WorldDRS_Start.
                DRS_Universe.SortList();
                DRS_World.SortList();
                UniverseDRS_Start();
            }
            else
            {
                CurrentScreen.ShowErrorMessage(message);
                // On failure the login wait cursor is released so the user can retry; the progress
                // bar is not hidden.
                Manager.GUI.Cursors.RemoveWaitCursorToken(WaitToken_LogIn);
            }
        }

        internal void World_LoginResult(bool success, string message)
        {
            Manager.Network.VerifyWorldConnection(success);
            if (success)
            {
                // set from login response, we'll overwrite it on a teleport accepted response
                WelcomeMsg = message; 
                WorldConnected();
            }
            else
            {
                CurrentScreen.ShowErrorMessage(message);
                Manager.GUI.Cursors.RemoveWaitCursorToken(WaitToken_LogIn);
            }
        }

        private void Handle_UniversePacket(NetworkPacket packet)
        {
            switch ((Enum_PackGatekeeper)packet.PacketType)
            {
                case Enum_PackGatekeeper.ClientConnect:
                    // The handshake must match this exact string; any other reply fails the login
                    // without sending credentials.
                    if (packet.PReader.Read_String() == "HELO:UNI:ALPHA")
                    {
                        var request = new NetRequest_UserLogin()
                        {
                            UserName = Manager.Users.GetUserAccount.Name,
                            Password = Manager.Users.GetUserAccount.Password,
                            ViewerVersion = GalaxyVersion.ParseString(BaseUtils.Version.ToString())
                        };

                        Manager.Network.Universe_Send(PacketEncoder.BuildRequest_UserLogin(request));
                    }
                    else
                        Universe_LoginResult(false, "Unexpected handshake response from Universe server");
                    break;

                case Enum_PackGatekeeper.UserLogin:
                    var response = PacketEncoder.ReadResponse_UserLogin(packet);
                    if (response.Success)
                    {
                        // The security token stored here is sent later as SecToken in the planet
                        // login request.
                        Manager.Users.SetUserAccount(response.UserID,
                            response.SecToken,
                            (Enum_UserLevel)response.UserLevel,
                            response.ThumbID);

                        Manager.Economy.SetInitialBalance(response.BankBalance);

                        VersionGalaxy = response.ServerVersion;
                        // The default planet becomes the teleport target once the universe DRS
                        // tasks finish.
                        DefaultPlanetID = response.DefaultPlanet;
                        Universe_LoginResult(true, response.Message);
                    }
                    else
                        Universe_LoginResult(false, response.Message);
                    break;

                default:
                    // Any packet type other than the two handled ones throws.
                    throw new Exception($"Gatekeeper Manager received unidentified Universe message type: {packet.PacketType}");
            }
        }

        private void Handle_WorldPacket(NetworkPacket packet)
        {
            switch ((Enum_PackGatekeeper)packet.PacketType)
            {
                // handle handshake
                case Enum_PackGatekeeper.ClientConnect:
                    if (packet.PReader.Read_String() == "HELO:PLT:ALPHA")
                    {
                        var request = new NetRequest_UserPlanetLogin()
                        {
                            UserID = Manager.Users.GetUserAccount.UserID,
                            UserName = Manager.Users.GetUserAccount.Name,
                            SecToken = Manager.Users.GetUserAccount.SecToken_Network,
                            ViewerVersion = GalaxyVersion.ParseString(BaseUtils.Version.ToString())
                        };
                        Manager.Network.Planet_Send(PacketEncoder.BuildRequest_Viewer2PlanetLogin(request), true);
                    }
                    else
                        World_LoginResult(false, "Unexpected handshake response from planet server");
                    break;

                case Enum_PackGatekeeper.UserLogin:
                    var response = PacketEncoder.ReadResponse_Viewer2PlanetLogin(packet);
                    if (response.Success)
                    {
                        VersionPlanet = response.ServerVersion;
                        World_LoginResult(true, response.Message);
                    }
                    else
                        World_LoginResult(false, response.Message);
                    break;

                default:
                    throw new Exception($"Gatekeeper Manager received unidentified World message type: {packet.PacketType}");
            }
        }

        private void UniverseDRS_Start()
        {
            // RunNext returning true is treated as the end of the universe tasks; otherwise the
            // sequence continues when UniverseDRS_TaskComplete is called.
            if (DRS_Universe.RunNext())
            {
                CurrentScreen.MainProgress.SetProgress(5.0f, true);
                // isLogin is true, so the login screen keeps showing progress instead of a
                // teleport screen opening.
                AttemptTeleport(DefaultPlanetID, DVector3.Zero, 0f, true);
            }
        }

        internal void UniverseDRS_TaskComplete(bool success, string error)
        {
            // Completions that arrive while the controller is inactive are dropped.
            if (!DRS_Universe.Active) return;

            if (success)
            {
                CurrentScreen.MainProgress.SetProgress(DRS_Universe.CurrentTaskProgChunk, true);
                UniverseDRS_Start();
            }
            else
                Universe_LoginResult(false, error);
        }

        internal void AttemptTeleport(Guid planetID, DVector3 positionP, float rotation, bool isLogin = false)
        {
            // no change
            if (Manager.Scene.CurrentPlanetID == planetID)
            {
                AttemptTeleportLocal(positionP, rotation, false);
                return;
            }

            // different planet
            TeleportPlanetID = planetID;
            TeleportPositionP = positionP;
            TeleportRotation = rotation;

            // During login the existing screen and mode are kept. Other teleports switch to
            // teleport mode and open a fresh Screen_Teleport as CurrentScreen for progress.
            if (!isLogin)
            {
                Program.GameCore.ScreenMode = Enum_ScreenMode.Teleport;
                CurrentScreen = new Screen_Teleport();
                Manager.GUI.Form_Open(CurrentScreen as UIWindow);
            }

            // The lookup completes asynchronously in TeleportSolarSystemMetaReturn, which reads
            // the fields stored above.
            Manager.Universe.GetStarSystemByPlanet(planetID, TeleportSolarSystemMetaReturn);
        }

        internal void AttemptTeleportLocal(DVector3 positionP, float rotation, bool addOffset)
        {
            // A zero position means no specific spot, and it is replaced by the computed starting
            // position on the current planet.
            if (positionP == DVector3.Zero)
            {
                positionP = CalculateInitialPositionP(out _);
            }

            if (addOffset)
            {
                // drop it down so user isn't floating, also thumb is facing +Z to be away from planet
                var adjust = new Vector3(0f, Manager.Avatar.PlayerAvatar.AvatarHeight / 2 + 0.3f, 0f);

                var pSurface = DVector3.Normalize(positionP);
                var rot = GalaxyMathHelper.UpdateBaseRotation(Matrix.Identity, pSurface);

                positionP += DVector3.Transform(adjust, rot);
            }

            Manager.Avatar.PlayerAvatar.SetPositionDirect(positionP, rotation);

            Manager.Scene.CurrentStarSystem.LoopUpdate_SignificantMovement(null);
        }

        internal void TeleportSolarSystemMetaReturn(BaseTaskEventArgs e)
        {
            var solarSys = e.RequestObject as NetResponse_SolarSystem;
            // A missing star or an empty planet list is reported as a world login failure, which
            // stops the teleport.
            if (!solarSys.StarData.Exists || solarSys.PlanetData.Length < 1)
            {
                World_LoginResult(false, "Star System or Planet not found!");
                return;
            }

            TeleportStarSystem = new SolarSystem(solarSys);
            // The stored planet ID indexes the new system's planet list, and that planet's
            // metadata is used to open the world connection.
            Manager.Network.World_Connect(TeleportStarSystem.PlanetList[TeleportPlanetID].PlanetMeta);
        }

        private void WorldConnected()
        {
            // reset stats
            Manager.Network.TeleportAccepted();
            Manager.Developer.PlanetStats.Clear();
            Manager.Scene.SetStarSystemRef(TeleportPlanetID, TeleportStarSystem);
            // The scene's star system reference is set before the world tasks and Load_Scene run.
            WorldDRS_Start();
        }

        private void WorldDRS_Start()
        {
            // When RunNext reports the world tasks finished, scene building is queued on the
            // loop-update queue.
            if (DRS_World.RunNext())
                Manager.TaskQueue.QueueTask_LoopUpdate(new TaskQueueWorkItem(Load_Scene));
        }

        internal void WorldDRS_TaskComplete(bool success, string error)
        {
            if (!DRS_World.Active) return;

            if (success)
            {
                CurrentScreen.MainProgress.SetProgress(DRS_World.CurrentTaskProgChunk, true);
                WorldDRS_Start();
            }
            else
                World_LoginResult(false, error);
        }

        /// <summary>
        /// The configured start location gives only a direction. The result is that normal scaled
        /// by the ground height plus a fixed (-1, 1, 1) offset. A start of (0, 0, 10) with ground
        /// height 100 gives (0, 0, 1) × 100 + (-1, 1, 1) = (-1, 1, 101).
        /// </summary>
        internal DVector3 CalculateInitialPositionP(out double GroundHeight)
        {
            // reset position
            var posP = Manager.Settings.Set_General.CameraStartingLocation;
            var normal = DVector3.Normalize(posP);
            GroundHeight = Manager.Scene.CurrentPlanet.GlobeRef.GetGroundHeight(posP);

            posP = normal * GroundHeight + new DVector3(-1, 1, 1);
            return posP;
        }

        private void Load_Scene(BaseTaskEventArgs e)
        {
            try
            {
                Manager.Scene.LoginSequence_BuildSolarSystem();

                // In login mode the post-login setup runs. Any other mode places the avatar at the
                // stored target, using a computed start for a zero position.
                switch (Program.GameCore.ScreenMode)
                {
                    case Enum_ScreenMode.LoginScreen:
                        Manager.ManagerPostLogin();
                        break;
                    default:
                        if (TeleportPositionP == DVector3.Zero)
                            TeleportPositionP = CalculateInitialPositionP(out _);
                        Manager.Avatar.PlayerAvatar.SetPositionDirect(TeleportPositionP, TeleportRotation);
                        // The planet admin token is cleared whenever the avatar arrives on a new
                        // planet through this path.
                        Manager.Users.GetUserAccount.SecToken_PlanetAdmin = Guid.Empty; //reset planet admin
                        break;
                }

                //complete
                CurrentScreen.MainProgress.SetProgress(Convert.ToSingle(ProgressMaxValue), false);
            }
            catch (Exception ex)
            {
                // The failure is reported through the login result, then rethrown wrapped. The
                // default windows, cursor release and switch to RenderWorld below are then
                // skipped.
                Universe_LoginResult(false, "Unexpected Error Loading World");
                throw new Exception("Unexpected Error Loading Scene", ex);
            }

            // These run only after the scene loaded: default windows are queued, the login wait
            // cursor is released and the game switches to world rendering.
            Manager.TaskQueue.QueueTask_LoopUpdate(new TaskQueueWorkItem(Manager.GUI.ShowDefaultWindows));
            Manager.GUI.Cursors.RemoveWaitCursorToken(WaitToken_LogIn);
            Program.GameCore.ScreenMode = Enum_ScreenMode.RenderWorld;
        }
    }
}
