// Stand-in for Galaxy's universe server: the messenger service, private messages.
using System;
using Galaxy.Common.Network;
using Galaxy.Common.Network.Packets;

namespace Galaxy.Stubs.GalaxyServer
{
    public partial class GalaxyServer
    {
        private readonly PEncoder_Messenger MessengerEncoder = new PEncoder_Messenger();

        /// <summary>
        /// A private message goes to the recipient's universe session under the sender's ID (the session the recipient
        /// reads it by); when the recipient is not logged in the sender gets the offline notice under the recipient's ID
        /// </summary>
        private void Messenger_Packet(Session session, NetworkPacket packet)
        {
            if (packet.PacketType != Enum_PacketCommon.LiveMessage) { return; }

            Net_LiveMessage message = MessengerEncoder.Read_LiveMessage(packet);
            Guid recipientID = message.MsgSession;
            Session recipient = UniverseSession(recipientID);
            if (recipient == null)
            {
                session.Send(MessengerEncoder.Build_LiveMessage(new Net_LiveMessage { MsgSession = recipientID, MsgMessage = string.Empty, UserOffline = true }));
                return;
            }

            message.MsgSession = session.Account.UserID;
            SendToUser(recipient.Account, MessengerEncoder.Build_LiveMessage(message));
        }
    }
}
