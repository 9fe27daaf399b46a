using Galaxy.Common.Network;
using Galaxy.Common.Network.Packets;

namespace Galaxy.Stubs.GalaxyServer
{
    public partial class GalaxyServer
    {
        private readonly PEncoder_Chat ChatEncoder = new PEncoder_Chat();

        private void Chat_Packet(Session session, NetworkPacket packet)
        {
        }
    }
}
