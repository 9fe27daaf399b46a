using Galaxy.Common.Network;
using Galaxy.Common.Network.Packets;

namespace Galaxy.Stubs.GalaxyServer
{
    public partial class GalaxyServer
    {
        private readonly PEncoder_Economy EconomyEncoder = new PEncoder_Economy();

        private void Economy_Packet(Session session, NetworkPacket packet)
        {
        }
    }
}
