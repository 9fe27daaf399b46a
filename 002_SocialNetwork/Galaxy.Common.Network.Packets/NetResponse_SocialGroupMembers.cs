/*
 * Lists the members of a group. The constructor allocates a member array of the given length whose
 * slots stay null until filled; each member carries a user ID, a join date and an online flag.
 */
using System;
using Galaxy.Common.Utils;

namespace Galaxy.Common.Network.Packets
{
    public class NetResponse_SocialGroupMembers
    {
        public NetResponse_SocialGroupMembers(Int32 count)
        {
            Members = new Net_SGroupMember[count];
        }

        public Guid GroupID;
        public Net_SGroupMember[] Members;
    }

    public class Net_SGroupMember
    {
        public Guid UserID;
        public UInt32 JoinDate;
        public Boolean Online;
    }
}
