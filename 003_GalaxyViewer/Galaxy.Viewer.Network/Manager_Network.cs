/*
 * Owns the client connections and routes their traffic. Universe and planet packets go to the
 * single handler registered for their service, or are dropped if no handler is registered. A new
 * planet connection waits in WorldPending until TeleportAccepted promotes it, so the current
 * planet keeps working during the switch. Secondary channels are created on request, opened on the
 * background queue, and then finish their own gatekeeper exchange before
 * Event_SecondaryChannelOpen is raised. A close is reported as a login failure while a login is
 * pending, or as a lost connection once a session is established. Sending on a connection that is
 * null does nothing.
 */
using System;
using System.Collections.Generic;
using Galaxy.Common.Network;
using Galaxy.Common.Network.Client;
using Galaxy.Common.Network.Packets;
using Galaxy.Common.Utils;
using Galaxy.Viewer.GUI;

namespace Galaxy.Viewer.Network
{
    /// <summary>
    /// The viewer's connections: the universe server, the planet server (with the next planet's while a teleport
    /// logs in) and the pool of secondary channels the asset manager fetches on. Packets are handed to the
    /// handler subscribed for their service, on the connection's own thread.
    /// </summary>
    internal class Manager_Network : ManagerBase
    {
        /// <summary>
        /// Event_SecondaryChannelOpen gets true when the channel was already connected and false
        /// right after the server accepts the channel's token
        /// </summary>
        internal Delegate_SecondaryChannelOpen Event_SecondaryChannelOpen;
        internal Delegate_SecondaryChannelClose Event_SecondaryChannelClose;
        internal Delegate_SecondaryChannelMessage Event_SecondaryChannelMessage;

        /// <summary>
        /// One handler per service; subscribing again for the same service replaces the earlier
        /// handler
        /// </summary>
        private readonly Dictionary<Enum_Service, Delegate_NetworkPacket> UniverseHandlers;
        private readonly Dictionary<Enum_Service, Delegate_NetworkPacket> WorldHandlers;
        private readonly List<NetworkClient> SecondaryPool;
        private readonly PEncoder_Gatekeeper PacketEncoder;

        private readonly string UniverseHost;
        private readonly int UniversePort;

        private NetworkClient Universe;
        private NetworkClient World;
        private NetworkClient WorldPending;
        private bool UniverseVerified;

        internal Manager_Network()
        {
            UniverseHandlers = new Dictionary<Enum_Service, Delegate_NetworkPacket>();
            WorldHandlers = new Dictionary<Enum_Service, Delegate_NetworkPacket>();
            SecondaryPool = new List<NetworkClient>();
            PacketEncoder = new PEncoder_Gatekeeper();

            // Defaults apply when the debug config has no entry; the port default is 0
            UniverseHost = DebugConfig.GetString("Network", "UniverseHost", "127.0.0.1");
            UniversePort = DebugConfig.GetInteger("Network", "UniversePort", 0);
        }

        internal void Subscribe_UniversePackets(Enum_Service service, Delegate_NetworkPacket handler)
        {
            UniverseHandlers[service] = handler;
        }

        internal void Subscribe_WorldPackets(Enum_Service service, Delegate_NetworkPacket handler)
        {
            WorldHandlers[service] = handler;
        }

        #region Universe

        /// <summary>
        /// Background task: connect to the universe, which opens with its handshake
        /// </summary>
        internal void Universe_Connect(BaseTaskEventArgs e)
        {
            NetworkClient client = new NetworkClient();
            client.PacketReceived += (connection, packet) => Dispatch(UniverseHandlers, packet);
            client.Disconnected += Universe_Closed;
            // Stored before Connect and marked unverified, so a close during the handshake is
            // recognised by Universe_Closed and reported as a failed login
            Universe = client;
            UniverseVerified = false;

            if (!client.Connect(UniverseHost, UniversePort))
            {
                Universe = null;
                Manager.Gatekeeper.Universe_LoginResult(false, "Unable to connect to the Universe server " + UniverseHost + ":" + UniversePort);
            }
        }

        /// <summary>
        /// Takes the login result. On failure Universe is cleared before Disconnect, so any close
        /// event the disconnect raises fails the identity check in Universe_Closed instead of
        /// reporting the failure a second time
        /// </summary>
        internal void VerifyUniverseConnection(bool success)
        {
            UniverseVerified = success;
            if (!success && Universe != null)
            {
                NetworkClient failed = Universe;
                Universe = null;
                failed.Disconnect();
            }
        }

        internal void Universe_Send(NetworkPacket packet)
        {
            // Does nothing while there is no universe connection, before the connect or after a
            // loss
            Send(Universe, packet);
        }

        private void Universe_Closed(INetworkClient connection)
        {
            // Closes from a client that is no longer the current universe connection are ignored
            if (connection != Universe) { return; }
            Universe = null;

            // An established session that drops shows the disconnected screen; a drop before
            // verification counts as a failed login
            if (UniverseVerified)
            {
                UniverseVerified = false;
                LostConnection();
            }
            else { Manager.Gatekeeper.Universe_LoginResult(false, "The Universe server closed the connection"); }
        }

        #endregion

        #region World

        /// <summary>
        /// Connect to a planet's server; its login runs on this pending connection until the teleport is accepted
        /// </summary>
        internal void World_Connect(NetData_PlanetMeta planet)
        {
            if (!planet.Online)
            {
                Manager.Gatekeeper.World_LoginResult(false, "The planet " + planet.Name + " is offline");
                return;
            }

            NetworkClient client = new NetworkClient();
            client.PacketReceived += (connection, packet) => Dispatch(WorldHandlers, packet);
            client.Disconnected += World_Closed;
            // Kept apart from World so the current planet stays connected while this one logs in
            WorldPending = client;

            if (!client.Connect(planet.ServerIP, planet.ServerPort))
            {
                WorldPending = null;
                Manager.Gatekeeper.World_LoginResult(false, "Unable to connect to the planet server " + planet.ServerIP + ":" + planet.ServerPort);
            }
        }

        internal void VerifyWorldConnection(bool success)
        {
            // Success changes nothing here; only TeleportAccepted promotes the pending connection.
            // On failure the field is cleared before Disconnect for the same reason as the
            // universe
            if (!success && WorldPending != null)
            {
                NetworkClient failed = WorldPending;
                WorldPending = null;
                failed.Disconnect();
            }
        }

        /// <summary>
        /// The new planet accepted us: it becomes the world connection and the old one is closed
        /// </summary>
        internal void TeleportAccepted()
        {
            NetworkClient previous = World;
            // World is replaced before the old client disconnects, so World_Closed for that client
            // matches neither field and does not report a lost connection. With nothing pending,
            // World becomes null
            World = WorldPending;
            WorldPending = null;
            previous?.Disconnect();
        }

        /// <summary>
        /// Sends to the current planet, or with loginPacket to the planet still logging in
        /// </summary>
        internal void Planet_Send(NetworkPacket packet, bool loginPacket = false)
        {
            Send(loginPacket ? WorldPending : World, packet);
        }

        private void World_Closed(INetworkClient connection)
        {
            // A pending close is a failed login, a current close is a lost connection, and any
            // other client's close is ignored
            if (connection == WorldPending)
            {
                WorldPending = null;
                Manager.Gatekeeper.World_LoginResult(false, "The planet server closed the connection");
            }
            else if (connection == World)
            {
                World = null;
                LostConnection();
            }
        }

        #endregion

        #region Secondary Channels

        /// <summary>
        /// A new channel for the caller's pool: every call makes one, kept in SecondaryPool so that shutdown closes it
        /// </summary>
        internal INetworkClient Secondary_RequestNewChannel()
        {
            // Every call makes a new client and never reuses a pooled one
            NetworkClient channel = new NetworkClient();
            channel.PacketReceived += Secondary_Packet;
            channel.Disconnected += connection => Event_SecondaryChannelClose?.Invoke(connection);
            // The lock guards the pool against ManagerShutdown enumerating it at the same time
            lock (SecondaryPool) { SecondaryPool.Add(channel); }
            return channel;
        }

        /// <summary>
        /// Opens the channel (on the background queue) if closed; Event_SecondaryChannelOpen tells when it can be used.
        /// False while no universe login holds (a channel needs the login's token)
        /// </summary>
        internal bool Secondary_OpenConnection(INetworkClient channel)
        {
            // Refused without a verified universe login, because the channel's handshake needs the
            // user's network token
            if (!UniverseVerified) { return false; }
            if (channel.CommunicationState == CommunicationStates.Connected)
            {
                // Raised at once on the caller's thread when the channel is already open
                Event_SecondaryChannelOpen?.Invoke(channel, true);
                return true;
            }

            // True here means only that the connect was queued; a failed connect is reported
            // through Event_SecondaryChannelClose
            Manager.TaskQueue.QueueTask_Background(new TaskQueueWorkItem(e =>
            {
                NetworkClient client = (NetworkClient)channel;
                if (!client.Connect(UniverseHost, UniversePort))
                {
                    Event_SecondaryChannelClose?.Invoke(client);
                }
            }));
            return true;
        }

        private void Secondary_Packet(INetworkClient channel, NetworkPacket packet)
        {
            // Counted for every packet, the channel's own handshake included
            Manager.Developer.NetworkStatsIn(packet.Size);

            if (packet.Service != Enum_Service.Gatekeeper)
            {
                Event_SecondaryChannelMessage?.Invoke(channel, packet);
                return;
            }

            // the server's handshake, then our user's token for the channel
            switch ((Enum_PackGatekeeper)packet.PacketType)
            {
                case Enum_PackGatekeeper.ClientConnect:
                    // Answers the server's opening packet with the user ID and network token of
                    // the logged-in account
                    Send(channel, PacketEncoder.BuildRequest_SCon(new NetRequest_SecondaryConnect()
                    {
                        UserID = Manager.Users.GetUserAccount.UserID,
                        SecToken = Manager.Users.GetUserAccount.SecToken_Network
                    }));
                    break;

                case Enum_PackGatekeeper.SCon:
                    // Only an accepted token makes the channel usable; a rejected one is closed.
                    // Other gatekeeper packet types are ignored
                    if (PacketEncoder.ReadResponse_SCon(packet).Accepted) { Event_SecondaryChannelOpen?.Invoke(channel, false); }
                    else { channel.Disconnect(); }
                    break;
            }
        }

        #endregion

        private void Dispatch(Dictionary<Enum_Service, Delegate_NetworkPacket> handlers, NetworkPacket packet)
        {
            // Stats count every packet, including those with no subscribed handler
            Manager.Developer.NetworkStatsIn(packet.Size);
            if (handlers.TryGetValue(packet.Service, out Delegate_NetworkPacket handler))
            {
                handler(packet);
            }
        }

        private void Send(INetworkClient connection, NetworkPacket packet)
        {
            if (connection == null) { return; }
            Manager.Developer.NetworkStatsOut(packet.Size);
            connection.SendMessage(packet);
        }

        private void LostConnection()
        {
            // The screen change is queued for the loop update instead of running on the connection
            // thread that saw the close
            Manager.TaskQueue.QueueTask_LoopUpdate(new TaskQueueWorkItem(e =>
            {
                Manager.GUI.GUI_DisConScreen = new Screen_LostConection();
                Program.GameCore.ScreenMode = Enum_ScreenMode.Disconnected;
            }));
        }

        internal override void ManagerShutdown()
        {
            // Cleared first, so a close event for the universe connection during shutdown takes
            // the login-result path instead of queuing the disconnected screen
            UniverseVerified = false;
            Universe?.Disconnect();
            World?.Disconnect();
            WorldPending?.Disconnect();
            lock (SecondaryPool)
            {
                foreach (NetworkClient channel in SecondaryPool) { channel.Disconnect(); }
            }
        }
    }
}
