namespace Galaxy.Viewer.Messenger
{
    using System;
    using System.Collections.Generic;

    using Galaxy.Common.Network;
    using Galaxy.Common.Network.Packets;
    using Galaxy.Common.Utils;
    using Galaxy.Viewer.Friends;
    using Galaxy.Viewer.Network;

    /// <summary>
    /// Sends and recieves messages to other galaxy users.
    /// </summary>
    internal class Manager_Messenger : ManagerBase
    {
        /// <summary>
        /// Holds build and read methods for messenger service packets.
        /// </summary>
        private readonly PEncoder_Messenger PacketEncoder;

        /// <summary>
        /// The Key is the Account GUID from the Server and the Value is the messenger session for that account.
        /// </summary>
        private readonly Dictionary<Guid, MessengerSession> Sessions;

        /// <summary>
        /// Invoked when there is a message for a session.
        /// </summary>
        internal Delegate_MessengerMessage Event_MessengerMessage;

        
        internal Manager_Messenger() : base()
        {
            //Instances
            PacketEncoder = new PEncoder_Messenger();
            Sessions = new Dictionary<Guid, MessengerSession>();

        }


        internal override void Initialize()
        {
           
            // Network and Friends must already be set up before this runs.
            Manager.Network.Subscribe_UniversePackets(Enum_Service.Messenger, Handle_UniversePacket);

            Manager.Friends.Event_FriendStatusChange += OnFriendStatusChange;
            
        }
        #region Packets
        /// <summary>
        /// Handle incoming packets from the server.
        /// </summary>
        /// <param name="packet">The network packet from the server.</param>
        private void Handle_UniversePacket(NetworkPacket packet)
        {
            switch (packet.PacketType)
            {

                case Enum_PacketCommon.LiveMessage:
                    LiveMessage_Received(packet);
                break;
                default:
                    // Any new packet type routed to the Messenger service needs a case here, or it
                    // throws.
                    throw new Exception("Messenger Manager received unidentified message type: " + packet.PacketType);


            }
        }


        /// <summary>
        /// Sends a message to another viewer.
        /// </summary>
        /// <param name="sessionID">The session ID of who the message is to.</param>
        /// <param name="message">The message.</param>
        internal void SendMessage(Guid sessionID, string message)
        {
            Net_LiveMessage send = new Net_LiveMessage
            {
                MsgSession = sessionID,
                MsgMessage = message
            };

            //Handle the message on the client first. This is how the sender knows the message was sent.
            if (Event_MessengerMessage != null)
            {
                // The local echo is raised before the send and carries the local account name. A
                // false status flag marks it as a normal message.
                Event_MessengerMessage(sessionID, Manager.Users.GetUserAccount.Name, message, false);
            }


            Manager.Network.Universe_Send(PacketEncoder.Build_LiveMessage(send));
        }


        /// <summary>
        /// Recieved a message from another viewer.
        /// </summary>
        /// <param name="packet">The network packet from the server.</param>
        private void LiveMessage_Received(NetworkPacket packet)
        {
            Net_LiveMessage callback = PacketEncoder.Read_LiveMessage(packet);

            // A message from an unknown sender waits for the user info request; the session is
            // created in RequestUserInfoReturn and only then is the message queued. Several such
            // messages may each start a request before the first one returns.
            if (!Sessions.ContainsKey(callback.MsgSession))
            {//Create a messenger session if one does not exist.
                Manager.Users.RequestUserInfo(callback.MsgSession, RequestUserInfoReturn, callback);
            }
            else
            {//Process the message if the session is not blocked.
                // Messages for a blocked session are dropped, not kept for later.
                if (!Sessions[callback.MsgSession].SessionBlocked)
                {//Do not process if the session is marked blocked.
                    // Event handlers are invoked from the loop update queue, not from the network
                    // callback.
                    Manager.TaskQueue.QueueTask_LoopUpdate(new TaskQueueWorkItem(LiveMessage_ProcessOnUIThread, callback));
                }
            }


        }

        /// <summary>
        /// The callback request for user info for a new messenger session.
        /// </summary>
        /// <param name="e">The arguments</param>
        private void RequestUserInfoReturn(BaseTaskEventArgs e)
        {
            Net_UserData ret = e.RequestObject as Net_UserData;
            Net_LiveMessage source = e.PassObject as Net_LiveMessage;

            //Add the new session
            if (!Sessions.ContainsKey(ret.UserID))
            {
                MessengerSession add = new MessengerSession(ret.UserID, ret.UserName);
                Sessions.Add(ret.UserID, add);
            }

            //Process the Live Message
            Manager.TaskQueue.QueueTask_LoopUpdate(new TaskQueueWorkItem(LiveMessage_ProcessOnUIThread, source));
        }


        /// <summary>
        /// Process the live messagage.
        /// </summary>
        /// <param name="e">The event handler arguments.</param>
        private void LiveMessage_ProcessOnUIThread(BaseTaskEventArgs e)
        {
            Net_LiveMessage callback = e.PassObject as Net_LiveMessage;

            bool isStatus = false;
            // An offline notice replaces the message text and is raised as a status line instead
            // of chat.
            if (callback.UserOffline)
            {
                // The Sessions indexer throws if no entry exists under MsgSession. Both queuing
                // paths run only after a session has been added.
                callback.MsgMessage = Sessions[callback.MsgSession].GetRemoteName + " is offline";
                isStatus = true;
            }

            //Raise the event for messenger received.
            Event_MessengerMessage?.Invoke(callback.MsgSession, Sessions[callback.MsgSession].GetRemoteName, callback.MsgMessage, isStatus);
        }

        #endregion Packets

        /// <summary>
        /// Start a new private messenger session.
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="recipientName"></param>
        internal void StartNewPM(Guid sessionID, string recipientName)
        {
            // An existing session keeps its original name. The event still fires with an empty
            // message.
            if (!Sessions.ContainsKey(sessionID))
            {
                Sessions.Add(sessionID, new MessengerSession(sessionID, recipientName));
            }
            Event_MessengerMessage?.Invoke(sessionID, recipientName, string.Empty, false);
        }

        /// <summary>
        /// Informs the message system, the remote user logged in or logged off.
        /// </summary>
        /// <param name="friend">The friend who's status changed.</param>
        /// <param name="message">The status message relating to the friend.</param>
        private void OnFriendStatusChange(FriendInfo friend, string message)
        {
            // A status change is reported only when a session exists. This relies on session IDs
            // matching friend IDs.
            if (Sessions.ContainsKey(friend.FriendID))
            {
                    Event_MessengerMessage?.Invoke(friend.FriendID, Sessions[friend.FriendID].GetRemoteName, message, true);
            }
        }
    }

    /// <summary>
    /// Messenger Session.
    /// </summary>
    internal class MessengerSession
    {
        /// <summary>
        /// Gets the session ID for external calls.
        /// </summary>
        internal Guid SessionID { get; private set; }

        /// <summary>
        /// Gets or sets the name of the remote user.
        /// </summary>
        internal string GetRemoteName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this session has been blocked by the local user.
        /// </summary>
        internal bool SessionBlocked { get; set; }

        internal MessengerSession(Guid sessionID, string remoteName)
        {
            SessionID = sessionID;
            GetRemoteName = remoteName;
        }
    }
}
