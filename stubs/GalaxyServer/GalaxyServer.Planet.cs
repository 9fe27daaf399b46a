using System;
using Galaxy.Common.Network;
using Galaxy.Common.Network.Packets;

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

                case Enum_PackScene.MSG_PSCENE_UPDATE_APPEARANCE:
                    Avatar_PlanetAppearance(session, packet);
                    break;

                case Enum_PackScene.ZoneContentsReq:
                    NetRequest_ZoneContents request = SceneEncoder.ReadRequest_ZoneContents(packet);
                    if (!request.UserEntering) { return; }
                    session.Send(SceneEncoder.BuildResponse_ZoneContents(new NetResponse_ZoneContents
                    {
                        ZoneHash = request.ZoneHash,
                        List_Models = new Net_ModelInfoBasic[0],
                        List_Avatars = new Net_AvatarRemote[0]
                    }));
                    break;
            }
        }

        private void Planet_Left(Session session)
        {
        }
    }
}
