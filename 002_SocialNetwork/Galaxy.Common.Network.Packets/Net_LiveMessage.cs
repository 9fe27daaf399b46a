/*
 * Plain data for a live message: session ID, text, and offline and admin flags.
 */
using System;


namespace Galaxy.Common.Network.Packets
{
    public class Net_LiveMessage
    {
        public Guid MsgSession;
        public String MsgMessage;
        public Boolean UserOffline;
        public Boolean UserIsAdmin;
    }
}
