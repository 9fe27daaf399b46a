/*
 * Friend list data: a group bundles status entries and pending requests as arrays, with each entry
 * identified by Guid.
 */
using System;

namespace Galaxy.Common.Network.Packets
{
    public class Net_FriendStatusGroup
    {
        public Net_FriendStatus[] friend_list;
        public Net_FriendRequest[] friend_requests;
    }

    public class Net_FriendStatus
    {
        public Guid friend_id;
        public Boolean friend_online;
        public Boolean friend_new;
    }

    public class Net_FriendRequest
    {
        public Guid request_id;
        public Guid from_id;
    }
}
