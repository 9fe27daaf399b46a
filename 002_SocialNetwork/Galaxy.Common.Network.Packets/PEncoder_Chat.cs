/*
 * Packs chat messages for two directions. Toward the server the sender is left out, and toward the
 * viewer the sender name travels before the text. Each message is a type byte followed by
 * length-prefixed strings, and sizes include 2 base bytes.
 */
using System.Text;
using Galaxy.Common.Utils;

namespace Galaxy.Common.Network.Packets
{
    public class PEncoder_Chat
    {

        public NetworkPacket Build_ChatMessage_ToServer(Net_ChatMessage pMessage)
        {
            // 5 = 2 base + type byte (1) + text prefix (2); MsgFrom is not sent.
            int sizeExpected = 5 + System.Text.Encoding.UTF8.GetByteCount(pMessage.MsgText);

            NetworkPacket result = new NetworkPacket(Enum_Service.Chat, (byte)Enum_PackChat.ChatTextToServer, sizeExpected);

            result.PWriter.Write_Byte((byte)pMessage.MsgType);
            result.PWriter.Write_String(pMessage.MsgText);

            result.PWriter.AssertSizeMatched();
            return result;
        }

        public NetworkPacket Build_ChatMessage_ToViewer(Net_ChatMessage pMessage)
        {
            // 7 = 2 base + type byte + two string prefixes; the sender is written before the text
            // and must be read in that order.
            int sizeExpected = 7 + System.Text.Encoding.UTF8.GetByteCount(pMessage.MsgText) + System.Text.Encoding.UTF8.GetByteCount(pMessage.MsgFrom);

            NetworkPacket result = new NetworkPacket(Enum_Service.Chat, (byte)Enum_PackChat.ChatTextToServer, sizeExpected);

            result.PWriter.Write_Byte((byte)pMessage.MsgType);
            result.PWriter.Write_String(pMessage.MsgFrom);
            result.PWriter.Write_String(pMessage.MsgText);

            result.PWriter.AssertSizeMatched();
            return result;
        }

        /// <summary>
        /// The packet holds no sender, so MsgFrom is set from the UserName the caller supplies
        /// rather than from anything in the packet.
        /// </summary>
        public Net_ChatMessage Read_ChatMessage_ToServer(string UserName, NetworkPacket PacketMsg)
        {
            Net_ChatMessage pResponse = new Net_ChatMessage();

            pResponse.MsgType = (Enum_ChatMsgType)PacketMsg.PReader.Read_Byte();
            pResponse.MsgFrom = UserName;
            pResponse.MsgText = PacketMsg.PReader.Read_String();

            return pResponse;
        }

        public Net_ChatMessage Read_ChatMessage_ToViewer(NetworkPacket PacketMsg)
        {
            Net_ChatMessage pResponse = new Net_ChatMessage();

            pResponse.MsgType = (Enum_ChatMsgType)PacketMsg.PReader.Read_Byte();
            pResponse.MsgFrom = PacketMsg.PReader.Read_String();
            pResponse.MsgText = PacketMsg.PReader.Read_String();

            return pResponse;
        }

    }
}
