/*
 * Builds and reads the messenger's live chat packet: a session GUID, a length-prefixed UTF-8
 * message and a flags byte. Bit 0 of the flags carries UserOffline and bit 1 carries UserIsAdmin.
 * Read_LiveMessage takes the fields back in the same order, so both methods must change together.
 */
using System;
using System.Text;
using Galaxy.Common.Utils;

namespace Galaxy.Common.Network.Packets
{
    public class PEncoder_Messenger
    {
        public NetworkPacket Build_LiveMessage(Net_LiveMessage pMessage)
        {
            // Header, GUID, length prefix, text and flags. The message "hi" gives 2 + 16 + 2 + 2 +
            // 1 = 23.
            int bufferSize = sizeof(UInt16) + 16 + sizeof(Int16) + Encoding.UTF8.GetByteCount(pMessage.MsgMessage) + sizeof(byte);

            NetworkPacket retPacket = new NetworkPacket(Enum_Service.Messenger, Enum_PacketCommon.LiveMessage, bufferSize);
            byte flags = new byte();
            BitMaskHelper.SetBit(ref flags, 0, pMessage.UserOffline);
            BitMaskHelper.SetBit(ref flags, 1, pMessage.UserIsAdmin);

            retPacket.PWriter.Write_GUID(pMessage.MsgSession);
            retPacket.PWriter.Write_String(pMessage.MsgMessage);
            // Flags follow the string, so the reader must finish the message before reading them.
            retPacket.PWriter.Write_Byte(flags);
            retPacket.PWriter.AssertSizeMatched();
            return retPacket;
        }

        public Net_LiveMessage Read_LiveMessage(NetworkPacket PacketMsg)
        {
            Net_LiveMessage retMessage = new Net_LiveMessage();
            retMessage.MsgSession = PacketMsg.PReader.Read_GUID();
            retMessage.MsgMessage = PacketMsg.PReader.Read_String();
            byte flags = PacketMsg.PReader.Read_Byte();
            retMessage.UserOffline = BitMaskHelper.GetBit(flags, 0);
            retMessage.UserIsAdmin = BitMaskHelper.GetBit(flags, 1);

            return retMessage;
        }
    }
}
