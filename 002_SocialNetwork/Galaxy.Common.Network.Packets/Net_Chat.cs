/*
 * One chat line: its type, sender name and text, held as plain fields.
 */
using System;
using Galaxy.Common.Utils;

namespace Galaxy.Common.Network.Packets
{
    public class Net_ChatMessage
    {
        public Enum_ChatMsgType MsgType;
        public String MsgFrom;
        public String MsgText;
    }
}
