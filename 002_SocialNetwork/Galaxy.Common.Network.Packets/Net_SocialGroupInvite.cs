/*
 * Plain data for a group invite. The constructor sets the invite ID; group, role, inviter and
 * creation time are assigned later.
 */
using System;

namespace Galaxy.Common.Network.Packets
{
    public class Net_SocialGroupInvite
    {
        public Net_SocialGroupInvite(Guid inviteID)
        {
            InviteID = inviteID;
        }

        public Guid InviteID;
        public Guid GroupID;
        public Guid RoleID;
        public Guid InvitedBy;
        public UInt32 Created;
    }
}
