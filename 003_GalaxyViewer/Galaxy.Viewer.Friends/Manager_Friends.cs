/*
 * Keeps the local friends list and pending friend requests, fed by Friends-service packets from
 * the universe server. During startup it sends a header-only request, and the reply fills the
 * list, then reports completion to the gatekeeper. New friends and incoming requests are stored at
 * once, but their status events and accept dialogs wait for a user-info lookup that supplies the
 * name. Removals and outgoing requests are sent to the server, and the local list changes only
 * when a successful removal response comes back.
 */
using System;
using System.Collections.Generic;
using Galaxy.Common.Network;
using Galaxy.Common.Network.Packets;
using Galaxy.Common.Utils;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.Network;

namespace Galaxy.Viewer.Friends
{
    class Manager_Friends : ManagerBase
    {
        readonly PEncoder_Friends PacketEncoder;
        /// <summary>
        /// Keyed by friend user ID. An entry exists as soon as a status arrives, even before its
        /// user info, and thus its name, is filled in.
        /// </summary>
        internal Dictionary<Guid, FriendInfo> FriendsList;
        /// <summary>
        /// Keyed by request ID. The same ID is set as the message box callback reference, so the
        /// reply can be matched when the dialog closes.
        /// </summary>
        readonly Dictionary<Guid, FriendRequest> PendingRequests;
        internal Delegate_FriendStatusChange Event_FriendStatusChange;
        internal Delegate_GenericCallbackBool Event_FriendRemoved;
        internal Manager_Friends()
        {
            PacketEncoder = new PEncoder_Friends();
            FriendsList = new Dictionary<Guid, FriendInfo>();
            PendingRequests = new Dictionary<Guid, FriendRequest>();
        }
        internal override void Initialize()
        {
            Manager.Network.Subscribe_UniversePackets(Enum_Service.Friends, Handle_UniversePacket);
            // Registers the startup request with the gatekeeper; completion is reported from
            // `Network_FriendStatus`.
            Manager.Gatekeeper.DRS_Universe.Subscribe(1, Enum_DRSOrder.Normal, Universe_DRSRequest);
        }

        private void Universe_DRSRequest()
        {
            // The request carries no body; the packet is only the size of the header.
            Manager.Network.Universe_Send(new NetworkPacket(Enum_Service.Friends, (byte)Enum_PackFriends.DRSRequest, GalaxyPacket.HEADER_SIZE));
        }

        //Receive Network Packet
        private void Handle_UniversePacket(NetworkPacket packet)
        {
            // Any other packet type throws.
            switch ((Enum_PackFriends)packet.PacketType)
            {
                case Enum_PackFriends.PopulateList:
                    Network_FriendStatus(true, packet);
                    break;
                case Enum_PackFriends.StatusUpdate:
                    Network_FriendStatus(false, packet);
                    break;
                case Enum_PackFriends.FriendRemove:
                    Network_RemoveFriend(packet);
                    break;
                default:
                    throw new Exception("Friend Manager received unidentified message type: " + packet.PacketType);
            }
        }

        //Friend Status
        private void Network_FriendStatus(bool isLogin, NetworkPacket packet)
        {
            Net_FriendStatusGroup indata = PacketEncoder.Read_FriendStatusGroup(packet);

            //update friends list status
            foreach (Net_FriendStatus item in indata.friend_list)
            {
                // An unknown friend is added at once, but no status event is raised until the
                // user-info lookup returns, so listeners always see a name.
                if (!FriendsList.ContainsKey(item.friend_id))
                {
                    FriendInfo friend = new FriendInfo(item.friend_id, item.friend_online, isLogin);
                    FriendsList.Add(friend.FriendID, friend);
                    Manager.Users.RequestUserInfo(friend.FriendID, Event_UserInfoFriendStatus, friend);
                }
                else
                {
                    // A known friend is updated and reported straight away.
                    FriendsList[item.friend_id].IsOnline = item.friend_online;
                    RaiseEvent_FriendStatus(FriendsList[item.friend_id]);
                }
            }

            //create entries in pending list
            foreach (Net_FriendRequest item in indata.friend_requests)
            {
                FriendRequest request = new FriendRequest(item);
                // `Dictionary.Add` throws if a request ID is already pending.
                PendingRequests.Add(item.request_id, request);
                Manager.Users.RequestUserInfo(item.from_id, Event_UserInfoFriendRequest, request);
            }

            // Called after both list and status-update packets.
            Manager.Gatekeeper.UniverseDRS_TaskComplete(true, String.Empty);
        }

        //Remove Friend
        internal void RemoveFriend(Guid friendID)
        {
            // Only the friend's ID is sent; the local list is left as it is until the server's
            // response is handled.
            NetRequest_Generic RemovalRequest = new NetRequest_Generic(friendID);
            Manager.Network.Universe_Send(PacketEncoder.BuildRequest_Generic(Enum_Service.Friends, (byte)Enum_PackFriends.FriendRemove, RemovalRequest));
        }
        private void Network_RemoveFriend(NetworkPacket packet)
        {
            NetResponse_Generic RemovalResponse = PacketEncoder.ReadResponse_Generic(packet);
            // On success the entry is removed if it is present, and `Event_FriendRemoved` fires
            // either way; on any other result the list stays unchanged.
            if (RemovalResponse.ResultCode == Enum_NetworkResponse.Success)
            {
                //successful removal request
                if (FriendsList.ContainsKey(RemovalResponse.GenericID))
                {
                    FriendInfo friend = FriendsList[RemovalResponse.GenericID];
                    FriendsList.Remove(RemovalResponse.GenericID);
                    Manager.GUI.PopNotes.Create($"'{friend.GetName}' has been removed from your contacts", UIGlobals.UITheme.ClipManager.ico_lrg_friend_off);
                }
                Event_FriendRemoved?.Invoke(RemovalResponse.GenericID, true);
            }
            else
            {
                Manager.GUI.PopNotes.Create("Unable to remove friend from contacts at this time", UIGlobals.UITheme.ClipManager.ico_lrg_friend);
            }
        }

        //################################# FRIEND REQUESTS #################################//
        internal void FriendRequest_Initiate(Guid UserID)
        {
            // The check against existing friends comes before the self check, so no request is
            // sent in either case.
            if (FriendsList.ContainsKey(UserID))
            {
                Manager.GUI.PopNotes.Create("You are already friends with " + FriendsList[UserID].GetName, UIGlobals.UITheme.ClipManager.ico_lrg_friend);
                return;
            }

            if (Manager.Users.GetUserAccount.UserID == UserID) { return; } // quiet return
            //send request
            NetRequest_Generic Outdata = new NetRequest_Generic(UserID); // pack the guid
            Manager.Network.Universe_Send(PacketEncoder.BuildRequest_Generic(Enum_Service.Friends, (byte)Enum_PackFriends.FriendRequest, Outdata));
            Manager.GUI.PopNotes.Create("Friend request sent.", UIGlobals.UITheme.ClipManager.ico_lrg_friend);
        }
        private void FriendRequest_ShowDialog(FriendRequest FriendRequest)
        {
            //show dialog
            String question = $"Incoming request for friendship from {FriendRequest.UserData.UserName}. Do you want to accept?";
            // A request the user never answers stays in `PendingRequests`.
            Form_MessageBox msgBox = new Form_MessageBox("Friend Request", question, Enum_MsgBoxButtons.OkCancel, FriendRequest_SendReply);
            msgBox.SetCallbackRef = FriendRequest.Request.request_id;
            msgBox.Show();
        }
        private void FriendRequest_SendReply(MessageBoxArgs e)
        {
            // The lookup makes the reply one-shot: after the entry is removed, a second callback
            // with the same reference sends nothing.
            if (PendingRequests.ContainsKey(e.MessageBoxRef))
            {
                //get response
                Enum_NetworkResponse UserResponse = e.MessageBoxResult == Enum_MsgBoxResult.Ok ? Enum_NetworkResponse.Success : Enum_NetworkResponse.TargetUserDeclined;
                //build out packet
                NetResponse_Generic outdata = new NetResponse_Generic(PendingRequests[e.MessageBoxRef].Request.request_id, UserResponse);
                Manager.Network.Universe_Send(PacketEncoder.BuildResponse_Generic(Enum_Service.Friends, (byte)Enum_PackFriends.ResponseRequest, outdata));
                PendingRequests.Remove(e.MessageBoxRef);
            }
        }
        //##################################################################################//

        //Event Handlers
        private void Event_UserInfoFriendStatus(BaseTaskEventArgs e)
        {
            // Runs when the name lookup for a new friend returns; the friend object comes back as
            // the pass object.
            Net_UserData UserInfo = e.RequestObject as Net_UserData;
            FriendInfo friend = e.PassObject as FriendInfo;
            friend.FriendUserInfo = UserInfo;
            RaiseEvent_FriendStatus(friend);
            // Cleared only after the first event has been raised, so that first event follows
            // whatever alert setting the friend was created with, and every later change shows a
            // popup.
            friend.LoginBlockAlerts = false;
        }
        private void Event_UserInfoFriendRequest(BaseTaskEventArgs e)
        {
            Net_UserData UserInfo = e.RequestObject as Net_UserData;
            FriendRequest friend = e.PassObject as FriendRequest;
            friend.UserData = UserInfo;
            FriendRequest_ShowDialog(friend);
        }

        //External Event Callers
        private void RaiseEvent_FriendStatus(FriendInfo friend)
        {
            // The event always fires; only the popup depends on `LoginBlockAlerts`, and its icon
            // shows online or offline.
            string stInfo = friend.GetName + (friend.IsOnline ? " Is Online" : " is Offline");
            Event_FriendStatusChange?.Invoke(friend, stInfo);
            //create popup msg
            if (!friend.LoginBlockAlerts)
                Manager.GUI.PopNotes.Create(stInfo, friend.IsOnline ? UIGlobals.UITheme.ClipManager.ico_lrg_friend_on : UIGlobals.UITheme.ClipManager.ico_lrg_friend_off);
        }
    }
}
