using Galaxy.Common.Network;
using Galaxy.Common.Network.Packets;

namespace Galaxy.Stubs.GalaxyServer
{
    public partial class GalaxyServer
    {
        private readonly PEncoder_SocialGroups GroupsEncoder = new PEncoder_SocialGroups();

        private void Groups_Packet(Session session, NetworkPacket packet)
        {
            switch ((Enum_GroupPackets)packet.PacketType)
            {
                case Enum_GroupPackets.C2C_UsersGroups:
                    Net_SocialGroupList groups = PlanetOwnerGroups(session.Account);
                    session.Send(GroupsEncoder.BuildResponse_UsersSocialGroups(groups));
                    break;
            }
        }
    }
}
