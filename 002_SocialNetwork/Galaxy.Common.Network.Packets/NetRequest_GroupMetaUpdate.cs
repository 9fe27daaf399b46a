/*
 * Holds group metadata updates. The constructor sets only the group ID; image, thumbnail,
 * description, rating and open-join keep their defaults until assigned.
 */
using System;

namespace Galaxy.Common.Network.Packets
{
    public class NetRequest_GroupMetaUpdate
    {
        public NetRequest_GroupMetaUpdate(Guid groupID)
        {
            GroupID = groupID;
        }

        public Guid GroupID;
        public Guid ImageID;
        public Guid ThumbID;
        public String Description;

        public Byte Rating;
        public Boolean OpenJoin;
    }
}
