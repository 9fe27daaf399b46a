using Galaxy.Common.Network;
using Galaxy.Common.Network.Packets;

namespace Galaxy.Stubs.GalaxyServer
{
    public partial class GalaxyServer
    {
        private readonly PEncoder_Avatar AvatarEncoder = new PEncoder_Avatar();

        private void Avatar_Packet(Session session, NetworkPacket packet)
        {
            switch ((Enum_AvatarPacket)packet.PacketType)
            {
                case Enum_AvatarPacket.FullAppearance:
                    session.Send(AvatarEncoder.BuildResponse_GetFullAppearance(new NetResponse_GetFullAppearance
                    {
                        ModelID = Defaults.Mod_Avatar_Female,
                        ClothingLayers = new Net_ClothingLayer[0],
                        Attachments = new Net_AttachmentData[0]
                    }));
                    break;
            }
        }
    }
}
