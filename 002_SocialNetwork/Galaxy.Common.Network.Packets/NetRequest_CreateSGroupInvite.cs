/*
 * Plain data linking a user ID, a group ID and a role ID for an invite.
 */
using System;

namespace Galaxy.Common.Network.Packets
{
    public class NetRequest_CreateSGroupInvite
    {
        public Guid UserID;
        public Guid GroupID;
        public Guid RoleID;
    }
}
