/*
 * Plain data pairing a group ID with a member ID.
 */
using System;

namespace Galaxy.Common.Network.Packets
{
    public class NetRequest_KickMember
    {
        public Guid GroupID;
        public Guid MemberID;
    }
}
