using Galaxy.Common.Network;
using Galaxy.Common.Network.Packets;

namespace Galaxy.Stubs.GalaxyServer
{
    public partial class GalaxyServer
    {
        private readonly PEncoder_Building BuildingEncoder = new PEncoder_Building();

        private void Building_Packet(Session session, NetworkPacket packet)
        {
        }
    }
}
