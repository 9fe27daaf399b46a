// Stand-in for Galaxy's planet server: the planet login and the scene service, zone contents and avatar positions.
using System;
using System.Collections.Generic;
using Galaxy.Common.Network;
using Galaxy.Common.Network.Packets;
using Microsoft.Xna.Framework;

namespace Galaxy.Stubs.GalaxyServer
{
    public partial class GalaxyServer
    {
        private readonly PEncoder_Scene SceneEncoder = new PEncoder_Scene();

        private void Planet_Packet(Session session, NetworkPacket packet)
        {
            if (packet.Service == Enum_Service.Gatekeeper)
            {
                Planet_Login(session, packet);
                return;
            }
            if (session.Account == null) { return; }

            switch (packet.Service)
            {
                case Enum_Service.Scene: Scene_Packet(session, packet); break;
                case Enum_Service.Chat: Chat_Packet(session, packet); break;
                case Enum_Service.Building: Building_Packet(session, packet); break;
            }
        }

        /// <summary>
        /// The viewer logs in to the planet with the token its universe login gave it
        /// </summary>
        private void Planet_Login(Session session, NetworkPacket packet)
        {
            if ((Enum_PackGatekeeper)packet.PacketType != Enum_PackGatekeeper.UserLogin) { return; }

            NetRequest_UserPlanetLogin login = GatekeeperEncoder.ReadRequest_Viewer2PlanetLogin(packet);
            Account account = AccountByID(login.UserID);
            bool accepted = account != null && account.SecToken == login.SecToken;
            if (accepted) { session.Account = account; }
            session.Send(GatekeeperEncoder.BuildResponse_Viewer2PlanetLogin(new NetResponse_UserPlanetLogin
            {
                Success = accepted,
                Message = accepted ? session.Planet.Welcome : "The planet could not verify your login",
                ServerVersion = new Galaxy.Common.Utils.GalaxyVersion(Version)
            }));
        }

        private void Scene_Packet(Session session, NetworkPacket packet)
        {
            switch ((Enum_PackScene)packet.PacketType)
            {
                case Enum_PackScene.ServerRegReply:
                    session.Appearance = SceneEncoder.Read_MyAppearance(packet);
                    session.Send(SceneEncoder.BuildResponse_SceneRegister(new NetResponse_SceneRegister { TexDetail = session.Planet.TexDetail }));
                    break;

                case Enum_PackScene.SettingsUpdate:
                    Planet_SettingsUpdate(session, packet);
                    break;

                case Enum_PackScene.ZoneContentsReq:
                    NetRequest_ZoneContents request = SceneEncoder.ReadRequest_ZoneContents(packet);
                    List<Net_AvatarRemote> avatars = new List<Net_AvatarRemote>();
                    lock (Lock)
                    {
                        if (!request.UserEntering)
                        {
                            session.LoadedZones.Remove(request.ZoneHash);
                            return;
                        }
                        session.LoadedZones.Add(request.ZoneHash);
                        foreach (Session other in OthersOnPlanet(session, request.ZoneHash, Guid.Empty))
                        {
                            if (other.Zone == request.ZoneHash) { avatars.Add(RemoteAvatar(other)); }
                        }
                        session.Send(SceneEncoder.BuildResponse_ZoneContents(new NetResponse_ZoneContents
                        {
                            ZoneHash = request.ZoneHash,
                            List_Models = ZoneModels(session, request.ZoneHash),
                            List_Avatars = avatars.ToArray()
                        }));
                    }
                    break;

                case Enum_PackScene.AvatarPosUpdate:
                    Avatar_Moved(session, SceneEncoder.Read_PosUpdate(packet, false));
                    break;

                case Enum_PackScene.MSG_PSCENE_UPDATE_APPEARANCE:
                    lock (Lock)
                    {
                        session.Appearance = SceneEncoder.Read_MyAppearance(packet);
                        NetworkPacket update = SceneEncoder.Build_RemoteSceneAppearance(new NetUpdate_RemoteSceneAppearance { AvatarID = session.Account.UserID, Appearance = session.Appearance });
                        foreach (Session other in OthersOnPlanet(session, session.Zone, Guid.Empty)) { other.Send(update); }
                    }
                    break;
            }
        }

        /// <summary>
        /// A position from the viewer (zone space of its avatar zone); naming a new zone it is a zone change, which goes to
        /// the users who have either zone loaded, else it goes as a position to those who have the avatar's zone loaded
        /// </summary>
        private void Avatar_Moved(Session session, Net_AvatarPosUpdate update)
        {
            lock (Lock)
            {
                Guid leaving = session.Zone;
                session.Position = update.AvPosition;
                session.Rotation = update.AvRotation;
                if (update.ZoneID != Guid.Empty && update.ZoneID != leaving)
                {
                    session.Zone = update.ZoneID;
                    Avatar_ZoneChanged(session, leaving, session.Zone);
                    return;
                }
                if (leaving == Guid.Empty) { return; }

                update.AvatarID = session.Account.UserID;
                update.ZoneID = Guid.Empty;
                NetworkPacket broadcast = SceneEncoder.Build_PosUpdate(update, true);
                foreach (Session other in OthersOnPlanet(session, leaving, Guid.Empty)) { other.Send(broadcast); }
            }
        }

        private void Avatar_ZoneChanged(Session session, Guid leaving, Guid entering)
        {
            NetworkPacket change = SceneEncoder.Build_AvatarZoneChange(new Net_AvatarZoneChange { Avatar = RemoteAvatar(session), Zone_Leaving = leaving, Zone_Entering = entering });
            foreach (Session other in OthersOnPlanet(session, leaving, entering)) { other.Send(change); }
        }

        private static Net_AvatarRemote RemoteAvatar(Session session)
        {
            return new Net_AvatarRemote { UserID = session.Account.UserID, Position = session.Position, Rotation = session.Rotation, Scale = Vector3.One, Appearance = session.Appearance };
        }

        /// <summary>
        /// The other users on the planet who have loaded either zone (call under Lock)
        /// </summary>
        private List<Session> OthersOnPlanet(Session session, Guid zone, Guid otherZone)
        {
            return Sessions.FindAll(s => s != session && s.Planet == session.Planet && s.Account != null && s.Appearance != null
                && (s.LoadedZones.Contains(zone) || s.LoadedZones.Contains(otherZone)));
        }

        /// <summary>
        /// A user leaving the planet leaves its zone for none
        /// </summary>
        private void Planet_Left(Session session)
        {
            lock (Lock)
            {
                if (session.Zone != Guid.Empty && session.Appearance != null) { Avatar_ZoneChanged(session, session.Zone, Guid.Empty); }
            }
        }
    }

    internal partial class Session
    {
        // The zones whose contents the viewer asked for and has not let go: it hears of the avatars in them
        internal readonly HashSet<Guid> LoadedZones = new HashSet<Guid>();
    }
}
