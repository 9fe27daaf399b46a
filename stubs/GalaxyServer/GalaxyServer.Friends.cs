using Galaxy.Common.Network;
using Galaxy.Common.Network.Packets;

namespace Galaxy.Stubs.GalaxyServer
{
    public partial class GalaxyServer
    {
        private readonly PEncoder_Friends FriendsEncoder = new PEncoder_Friends();

        private void Friends_Packet(Session session, NetworkPacket packet)
        {
            switch ((Enum_PackFriends)packet.PacketType)
            {
                case Enum_PackFriends.DRSRequest:
                    Net_FriendStatusGroup friends = new Net_FriendStatusGroup { friend_list = new Net_FriendStatus[0], friend_requests = new Net_FriendRequest[0] };
                    session.Send(FriendsEncoder.Build_FriendStatusGroup(true, friends));
                    break;
            }
        }
    }
}
