// Stand-in for Galaxy's planet server: the chat service, local chat.
using Galaxy.Common.Network;
using Galaxy.Common.Network.Packets;
using Galaxy.Common.Utils;

namespace Galaxy.Stubs.GalaxyServer
{
    public partial class GalaxyServer
    {
        private readonly PEncoder_Chat ChatEncoder = new PEncoder_Chat();

        /// <summary>
        /// A line said in local chat goes to every user on the planet, the sender included (the viewer prints its own line only so)
        /// </summary>
        private void Chat_Packet(Session session, NetworkPacket packet)
        {
            if ((Enum_PackChat)packet.PacketType != Enum_PackChat.ChatTextToServer) { return; }

            Net_ChatMessage said = ChatEncoder.Read_ChatMessage_ToServer(session.Account.Name, packet);
            said.MsgType = Enum_ChatMsgType.Standard;
            SendToPlanet(session.Planet, ChatEncoder.Build_ChatMessage_ToViewer(said));
        }
    }
}
