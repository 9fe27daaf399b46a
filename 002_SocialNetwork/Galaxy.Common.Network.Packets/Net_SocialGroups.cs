/*
 * Defines group data types: a group record and a role record, each built around an ID passed to
 * its constructor, and a list that bundles groups, roles and invites. The list constructor sizes
 * the group and invite arrays from its arguments and leaves their slots null. It leaves the role
 * array itself null, so callers must assign it.
 */
using System;

namespace Galaxy.Common.Network.Packets
{
    public class Net_SocialGroup
    {
        public Net_SocialGroup(Guid groupID)
        {
            GroupID = groupID;
        }

        public Guid GroupID;
        public Guid CreatorID;
        public Guid ImageID;
        public Guid ThumbID;
        public String Name;
        public String Description;
        public UInt32 Created;

        public Byte Rating;
        public Boolean OpenJoin;

        public UInt32 JoinDate;
        public Byte NetFlags;
    }

    public class Net_SocialGroupRole
    {
        public Net_SocialGroupRole(Guid roleID)
        {
            RoleID = roleID;
        }

        public Guid RoleID;
        public Guid GroupID;
        public String Title;
        public String Description;
        public Byte[] Powers;
        public UInt32 JoinDate;
    }

    public class Net_SocialGroupList
    {
        public Net_SocialGroupList(Int32 groups, Int32 invites)
        {
            SocialGroupList = new Net_SocialGroup[groups];
            SocialGroupInvites = new Net_SocialGroupInvite[invites];
        }

        public Net_SocialGroup[] SocialGroupList;
        public Net_SocialGroupRole[] SocialGroupRoles;
        public Net_SocialGroupInvite[] SocialGroupInvites;
    }
}
