// Stand-in for Galaxy's universe server: the friends service, friendships, requests and online notices.
using System;
using System.Collections.Generic;
using Galaxy.Common.Network;
using Galaxy.Common.Network.Packets;
using Galaxy.Common.Utils;

namespace Galaxy.Stubs.GalaxyServer
{
    /// <summary>
    /// Friendships and pending friend requests. A user's status goes to its online friends when it logs in and when its
    /// universe connection closes; requests reach the target inside a status group, now or at its next login.
    /// </summary>
    public partial class GalaxyServer
    {
        private readonly PEncoder_Friends FriendsEncoder = new PEncoder_Friends();
        private readonly Dictionary<Guid, Net_FriendRequest> FriendRequests = new Dictionary<Guid, Net_FriendRequest>();
        private readonly Dictionary<Guid, Guid> FriendRequestTargets = new Dictionary<Guid, Guid>();

        private void Friends_Packet(Session session, NetworkPacket packet)
        {
            Account account = session.Account;
            switch ((Enum_PackFriends)packet.PacketType)
            {
                case Enum_PackFriends.DRSRequest:
                    List<Net_FriendStatus> list = new List<Net_FriendStatus>();
                    List<Net_FriendRequest> requests = new List<Net_FriendRequest>();
                    lock (Lock)
                    {
                        foreach (Guid listed in account.Friends) { list.Add(new Net_FriendStatus { friend_id = listed, friend_online = UniverseSession(listed) != null }); }
                        foreach (KeyValuePair<Guid, Guid> target in FriendRequestTargets)
                        {
                            if (target.Value == account.UserID) { requests.Add(FriendRequests[target.Key]); }
                        }
                    }
                    session.Send(FriendsEncoder.Build_FriendStatusGroup(true, new Net_FriendStatusGroup { friend_list = list.ToArray(), friend_requests = requests.ToArray() }));
                    session.Client.Disconnected += connection => Friends_Status(account);
                    Friends_Status(account);
                    break;

                case Enum_PackFriends.FriendRequest:
                    Guid targetID = FriendsEncoder.ReadRequest_Generic(packet).GenericID;
                    Net_FriendRequest request = new Net_FriendRequest { request_id = Guid.NewGuid(), from_id = account.UserID };
                    lock (Lock)
                    {
                        if (AccountByID(targetID) == null || targetID == account.UserID || account.Friends.Contains(targetID)) { return; }
                        FriendRequests[request.request_id] = request;
                        FriendRequestTargets[request.request_id] = targetID;
                    }
                    UniverseSession(targetID)?.Send(FriendsEncoder.Build_FriendStatusGroup(false, new Net_FriendStatusGroup { friend_list = new Net_FriendStatus[0], friend_requests = new[] { request } }));
                    break;

                case Enum_PackFriends.ResponseRequest:
                    NetResponse_Generic reply = FriendsEncoder.ReadResponse_Generic(packet);
                    Account from;
                    lock (Lock)
                    {
                        if (!FriendRequestTargets.TryGetValue(reply.GenericID, out Guid target) || target != account.UserID) { return; }
                        from = AccountByID(FriendRequests[reply.GenericID].from_id);
                        FriendRequests.Remove(reply.GenericID);
                        FriendRequestTargets.Remove(reply.GenericID);
                        if (reply.ResultCode != Enum_NetworkResponse.Success) { return; }
                        account.Friends.Add(from.UserID);
                        from.Friends.Add(account.UserID);
                    }
                    Friends_SendStatus(session, from, true);
                    Session fromSession = UniverseSession(from.UserID);
                    if (fromSession != null) { Friends_SendStatus(fromSession, account, true); }
                    break;

                case Enum_PackFriends.FriendRemove:
                    Guid friendID = FriendsEncoder.ReadRequest_Generic(packet).GenericID;
                    Account friend = AccountByID(friendID);
                    bool removed;
                    lock (Lock)
                    {
                        removed = account.Friends.Remove(friendID);
                        friend?.Friends.Remove(account.UserID);
                    }
                    session.Send(FriendsEncoder.BuildResponse_Generic(Enum_Service.Friends, (byte)Enum_PackFriends.FriendRemove,
                        new NetResponse_Generic(friendID, removed ? Enum_NetworkResponse.Success : Enum_NetworkResponse.NotFound)));
                    if (removed)
                    {
                        UniverseSession(friendID)?.Send(FriendsEncoder.BuildResponse_Generic(Enum_Service.Friends, (byte)Enum_PackFriends.FriendRemove,
                            new NetResponse_Generic(account.UserID, Enum_NetworkResponse.Success)));
                    }
                    break;
            }
        }

        /// <summary>
        /// Tells the user's online friends that it came online or went offline
        /// </summary>
        private void Friends_Status(Account account)
        {
            List<Guid> friends;
            lock (Lock) { friends = new List<Guid>(account.Friends); }
            foreach (Guid friendID in friends)
            {
                Session friendSession = UniverseSession(friendID);
                if (friendSession != null) { Friends_SendStatus(friendSession, account, false); }
            }
        }

        private void Friends_SendStatus(Session session, Account friend, bool isNew)
        {
            Net_FriendStatus status = new Net_FriendStatus { friend_id = friend.UserID, friend_online = UniverseSession(friend.UserID) != null, friend_new = isNew };
            session.Send(FriendsEncoder.Build_FriendStatusGroup(false, new Net_FriendStatusGroup { friend_list = new[] { status }, friend_requests = new Net_FriendRequest[0] }));
        }
    }

    internal partial class Account
    {
        internal readonly HashSet<Guid> Friends = new HashSet<Guid>();
    }
}
