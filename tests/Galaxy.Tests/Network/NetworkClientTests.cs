using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Galaxy.Common.Network;
using Galaxy.Common.Network.Client;
using Galaxy.Common.Network.Packets;
using Galaxy.Common.Utils;
using Xunit;

namespace Galaxy.Tests.Network
{
    /// <summary>
    /// Two connections on loopback: packets cross in order both ways, the far side sees the disconnect
    /// </summary>
    public class NetworkClientTests
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        [Fact]
        public void PacketsCrossBothWays_AndDisconnectIsSeen()
        {
            // Port 0 makes the system pick a free port, which is read back from the bound
            // endpoint.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;

            NetworkClient viewer = new NetworkClient();
            BlockingCollection<NetworkPacket> atViewer = new BlockingCollection<NetworkPacket>();
            viewer.PacketReceived += (client, packet) => atViewer.Add(packet);
            // Connect completes before AcceptTcpClient runs because the listener queues the
            // incoming connection.
            Assert.True(viewer.Connect("127.0.0.1", port));
            Assert.Equal(CommunicationStates.Connected, viewer.CommunicationState);

            NetworkClient server = new NetworkClient();
            BlockingCollection<NetworkPacket> atServer = new BlockingCollection<NetworkPacket>();
            ManualResetEventSlim serverClosed = new ManualResetEventSlim();
            server.PacketReceived += (client, packet) => atServer.Add(packet);
            server.Disconnected += client => serverClosed.Set();
            // The accepted socket becomes the server end; the listener is stopped because only
            // this one connection is needed.
            server.Start(listener.AcceptTcpClient());
            listener.Stop();

            PEncoder_Chat chat = new PEncoder_Chat();
            PEncoder_Assets assets = new PEncoder_Assets();
            viewer.SendMessage(chat.Build_ChatMessage_ToServer(new Net_ChatMessage { MsgType = Enum_ChatMsgType.Standard, MsgText = "first" }));
            viewer.SendMessage(chat.Build_ChatMessage_ToServer(new Net_ChatMessage { MsgType = Enum_ChatMsgType.Standard, MsgText = "second" }));

            // TryTake with a timeout makes a lost packet fail the test after 10 s instead of
            // hanging it. Taking two in turn checks the send order.
            Assert.True(atServer.TryTake(out NetworkPacket one, Wait));
            Assert.True(atServer.TryTake(out NetworkPacket two, Wait));
            Assert.Equal(Enum_Service.Chat, one.Service);
            Assert.Equal("first", chat.Read_ChatMessage_ToServer("Ann", one).MsgText);
            Assert.Equal("second", chat.Read_ChatMessage_ToServer("Ann", two).MsgText);

            // Asset data is larger than any 16 bit length
            byte[] data = new byte[300000];
            // A fixed seed gives the same 300000 bytes on every run, so a failure can be repeated.
            new Random(3).NextBytes(data);
            Guid assetID = Guid.NewGuid();
            server.SendMessage(assets.BuildResponse_AssetData(new NetResponse_AssetData { asset_id = assetID, asset_success = true, asset_data = data }));
            Assert.True(atViewer.TryTake(out NetworkPacket reply, Wait));
            NetResponse_AssetData back = assets.ReadResponse_AssetData(reply);
            Assert.Equal(assetID, back.asset_id);
            Assert.Equal(data, back.asset_data);

            // The server end is never told directly; it must notice the closed socket by itself
            // and raise Disconnected.
            viewer.Disconnect();
            Assert.Equal(CommunicationStates.Disconnected, viewer.CommunicationState);
            Assert.True(serverClosed.Wait(Wait));
            Assert.Equal(CommunicationStates.Disconnected, server.CommunicationState);
        }

        [Fact]
        public void Connect_ToAClosedPort_FailsWithAReason()
        {
            // Starting and then stopping a listener yields a port that nothing listens on.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            NetworkClient viewer = new NetworkClient();
            Assert.False(viewer.Connect("127.0.0.1", port));
            Assert.Equal(CommunicationStates.Disconnected, viewer.CommunicationState);
            // A failed Connect returns false, stays Disconnected and leaves a reason in LastError.
            Assert.False(string.IsNullOrEmpty(viewer.LastError));
        }
    }
}
