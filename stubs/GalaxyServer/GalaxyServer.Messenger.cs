using Galaxy.Common.Network;
using Galaxy.Common.Network.Packets;

namespace Galaxy.Stubs.GalaxyServer
{
    public partial class GalaxyServer
    {
        private readonly PEncoder_Messenger MessengerEncoder = new PEncoder_Messenger();

        private void Messenger_Packet(Session session, NetworkPacket packet)
        {
        }
    }
}
