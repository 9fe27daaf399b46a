/*
 * Reply for one group's metadata. The constructor sets the group ID, and the result code and
 * metadata object are filled in afterwards.
 */
using System;
using Galaxy.Common.Utils;

namespace Galaxy.Common.Network.Packets
{
    public class NetResponse_GroupMeta
    {
        public NetResponse_GroupMeta(Guid groupID)
        {
            GroupID = groupID;
        }
        public Guid GroupID;
        public Enum_NetworkResponse ResultCode;
        public Net_SocialGroup Meta;

    }
}
