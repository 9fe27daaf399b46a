using System;
using System.Collections.Concurrent;
using Galaxy.Common.Network;
using Galaxy.Common.Network.Client;
using Galaxy.Common.Network.Packets;
using Galaxy.Common.Utils;
using Xunit;

namespace Galaxy.Tests.Viewer
{
    /// <summary>
    /// The other user of a two-user job: a second client logged in to the stand-in server, speaking the protocol through
    /// Galaxy.Common's encoders the way the viewer does (one viewer runs a process)
    /// </summary>
    internal sealed class TestPeer : IDisposable
    {
        /// <summary>
        /// Cap on every wait, so a missing reply fails the test instead of hanging it.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        /// <summary>
        /// The universe connection carries the login; the planet connection carries the scene, used
        /// only with onPlanet.
        /// </summary>
        internal readonly NetworkClient Universe = new NetworkClient();
        internal readonly NetworkClient Planet = new NetworkClient();
        /// <summary>
        /// Event handlers fill these queues on the client's own thread; the test thread takes from
        /// them.
        /// </summary>
        private readonly BlockingCollection<NetworkPacket> FromUniverse = new BlockingCollection<NetworkPacket>();
        private readonly BlockingCollection<NetworkPacket> FromPlanet = new BlockingCollection<NetworkPacket>();

        internal Guid UserID { get; private set; }
        internal Guid SecToken { get; private set; }
        internal string Name { get; private set; }

        private TestPeer()
        {
            // The handlers are attached here, before LogIn connects, so even the first packet from
            // the server is queued.
            Universe.PacketReceived += (client, packet) => FromUniverse.Add(packet);
            Planet.PacketReceived += (client, packet) => FromPlanet.Add(packet);
        }

        /// <summary>
        /// Logs in to the universe and, with onPlanet, to the planet, registering an appearance there as the viewer does
        /// </summary>
        internal static TestPeer LogIn(ViewerFixture viewer, string name, string password, bool onPlanet)
        {
            TestPeer peer = new TestPeer { Name = name };
            PEncoder_Gatekeeper gatekeeper = new PEncoder_Gatekeeper();

            Assert.True(peer.Universe.Connect("127.0.0.1", viewer.UniversePort));
            // The server sends its ClientConnect ident as soon as the socket opens, and the login
            // is sent only after it arrives.
            peer.Expect(false, Enum_Service.Gatekeeper, (byte)Enum_PackGatekeeper.ClientConnect);
            peer.Universe.SendMessage(gatekeeper.BuildRequest_UserLogin(new NetRequest_UserLogin { UserName = name, Password = password, ViewerVersion = new GalaxyVersion(0, 9, 1, 0) }));
            NetResponse_UserLogin login = gatekeeper.ReadResponse_UserLogin(peer.Expect(false, Enum_Service.Gatekeeper, (byte)Enum_PackGatekeeper.UserLogin));
            Assert.True(login.Success, login.Message);
            peer.UserID = login.UserID;
            // The planet login presents the SecToken handed out by the universe login.
            peer.SecToken = login.SecToken;

            if (onPlanet)
            {
                Assert.True(peer.Planet.Connect("127.0.0.1", viewer.Server.PlanetPort));
                peer.Expect(true, Enum_Service.Gatekeeper, (byte)Enum_PackGatekeeper.ClientConnect);
                peer.Planet.SendMessage(gatekeeper.BuildRequest_Viewer2PlanetLogin(new NetRequest_UserPlanetLogin { UserID = peer.UserID, UserName = name, SecToken = peer.SecToken, ViewerVersion = new GalaxyVersion(0, 9, 1, 0) }));
                Assert.True(gatekeeper.ReadResponse_Viewer2PlanetLogin(peer.Expect(true, Enum_Service.Gatekeeper, (byte)Enum_PackGatekeeper.UserLogin)).Success);
                // The default female avatar with no attachments is the least appearance the planet
                // accepts here.
                Net_SceneAppearance appearance = new Net_SceneAppearance { Model = new Galaxy.Common.Assets.DefaultAssetIDs().Mod_Avatar_Female, Attachments = new Net_AttachmentData[0] };
                // ServerRegReply is both passed to the builder and waited for as the reply.
                peer.Planet.SendMessage(new PEncoder_Scene().Build_MyAppearance(appearance, Enum_PackScene.ServerRegReply));
                peer.Expect(true, Enum_Service.Scene, (byte)Enum_PackScene.ServerRegReply);
            }
            return peer;
        }

        /// <summary>
        /// The next packet of that service and one of the types from the planet or the universe, skipping others
        /// </summary>
        internal NetworkPacket Expect(bool fromPlanet, Enum_Service service, params byte[] packetTypes)
        {
            BlockingCollection<NetworkPacket> queue = fromPlanet ? FromPlanet : FromUniverse;
            DateTime limit = DateTime.UtcNow + Wait;
            // The time left is worked out again each loop and kept at zero or more, so skipped
            // packets never stretch the wait past 10 s. TryTake throws on a negative timeout other
            // than -1 ms.
            while (queue.TryTake(out NetworkPacket packet, limit - DateTime.UtcNow > TimeSpan.Zero ? limit - DateTime.UtcNow : TimeSpan.Zero))
            {
                // A packet that doesn't match is dropped, not put back, so a later call never sees
                // it.
                if (packet.Service == service && Array.IndexOf(packetTypes, packet.PacketType) >= 0) { return packet; }
            }
            throw new TimeoutException("No " + service + "/" + string.Join("|", packetTypes) + " packet for " + Name);
        }

        /// <summary>
        /// A packet of that service and one of the types already received, or null (others are skipped): for waiting while
        /// the viewer's frames run
        /// </summary>
        internal NetworkPacket Received(bool fromPlanet, Enum_Service service, params byte[] packetTypes)
        {
            BlockingCollection<NetworkPacket> queue = fromPlanet ? FromPlanet : FromUniverse;
            // TryTake without a timeout returns at once; skipped packets are dropped here too.
            while (queue.TryTake(out NetworkPacket packet))
            {
                if (packet.Service == service && Array.IndexOf(packetTypes, packet.PacketType) >= 0) { return packet; }
            }
            return null;
        }

        public void Dispose()
        {
            Universe.Disconnect();
            Planet.Disconnect();
        }
    }
}
