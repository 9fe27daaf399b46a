/*
 * Runs one TCP connection. Connect, or a caller holding an accepted socket, hands a connected
 * socket to Start, which begins a background receive thread; SendMessage writes frames from any
 * thread under a lock. Each frame is the packet's bytes (two header bytes plus body) after a
 * 4-byte length that doesn't count itself. Every failure path and Disconnect end in Close, which
 * the closed flag lets run only once, so Disconnected fires a single time even when a send error
 * and the receive loop fail together.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Galaxy.Common.Network.Client
{
    /// <summary>
    /// TCP connection carrying packets framed by a 4 byte little-endian length.
    /// Received packets and the disconnect are raised on the connection's own receive thread.
    /// </summary>
    public class NetworkClient : INetworkClient
    {
        /// <summary>
        /// Upper bound on a received frame, 268,435,456 bytes, checked before the buffer is
        /// allocated.
        /// </summary>
        private const int MaxPacketSize = 256 * 1024 * 1024;

        private readonly object sendLock = new object();
        private TcpClient socket;
        private NetworkStream stream;
        /// <summary>
        /// 0 while open, 1 once Close has run; it changes only through Interlocked, so the sending
        /// threads and the receive thread agree on which one closes.
        /// </summary>
        private int closed;

        public NetworkClient()
        {
            ConnectionID = Guid.NewGuid();
            CommunicationState = CommunicationStates.Disconnected;
        }

        public Guid ConnectionID { get; private set; }
        public CommunicationStates CommunicationState { get; private set; }
        public string LastError { get; private set; }
        public long BytesIn { get; private set; }
        public long BytesOut { get; private set; }

        public event Delegate_ClientPacket PacketReceived;
        public event Delegate_ClientClosed Disconnected;

        /// <summary>
        /// Connects and starts receiving. False with LastError set when the server can't be reached.
        /// </summary>
        public bool Connect(string host, int port)
        {
            CommunicationState = CommunicationStates.Connecting;
            TcpClient client = new TcpClient();
            try
            {
                client.Connect(host, port);
            }
            catch (SocketException ex)
            {
                client.Dispose();
                LastError = ex.Message;
                CommunicationState = CommunicationStates.Disconnected;
                return false;
            }
            Start(client);
            return true;
        }

        public void SendMessage(NetworkPacket packet)
        {
            // A packet sent while not connected is dropped without an error.
            if (CommunicationState != CommunicationStates.Connected)
            {
                return;
            }
            byte[] data = packet.PWriter.ToArray();
            try
            {
                // The lock keeps one packet's length prefix and body together when several threads
                // send at once; a 19-byte packet puts 23 bytes on the wire.
                lock (sendLock)
                {
                    stream.Write(BitConverter.GetBytes(data.Length), 0, 4);
                    stream.Write(data, 0, data.Length);
                    BytesOut += data.Length + 4;
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
            {
                Close(ex.Message);
            }
        }

        public void Disconnect()
        {
            Close(null);
        }

        /// <summary>
        /// Starts receiving on a connected socket (one a listener accepted, or Connect's)
        /// </summary>
        public void Start(TcpClient client)
        {
            // Clears the flag so a client reused after a close can close and raise Disconnected
            // again.
            Interlocked.Exchange(ref closed, 0);
            socket = client;
            socket.NoDelay = true;
            stream = socket.GetStream();
            CommunicationState = CommunicationStates.Connected;
            Thread receiver = new Thread(ReceiveLoop) { IsBackground = true, Name = "NetworkClient" };
            receiver.Start();
        }

        private void ReceiveLoop()
        {
            byte[] lengthBytes = new byte[4];
            try
            {
                while (true)
                {
                    // If the remote side closes mid-frame, ReadExactly throws
                    // EndOfStreamException, which is an IOException, so the catch below ends the
                    // loop.
                    stream.ReadExactly(lengthBytes, 0, 4);
                    int length = BitConverter.ToInt32(lengthBytes, 0);
                    // A length shorter than the two header bytes is rejected, which lets
                    // NetworkPacket read data[0] and data[1] without checking.
                    if (length < GalaxyPacket.HEADER_SIZE || length > MaxPacketSize)
                    {
                        throw new IOException("Bad packet length " + length);
                    }
                    byte[] data = new byte[length];
                    stream.ReadExactly(data, 0, length);
                    BytesIn += length + 4;
                    // Handlers run on this thread, and the next frame isn't read until they
                    // return.
                    PacketReceived?.Invoke(this, new NetworkPacket(data));
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is SocketException)
            {
                Close(ex.Message);
            }
        }

        private void Close(string reason)
        {
            if (Interlocked.Exchange(ref closed, 1) == 1)
            {
                return;
            }
            // Disconnect passes null, which keeps whatever LastError already held.
            if (reason != null)
            {
                LastError = reason;
            }
            CommunicationState = CommunicationStates.Disconnected;
            // Closing the socket makes a blocked read on the receive thread throw and end its
            // loop; that thread's own Close call then returns at the flag check.
            socket?.Close();
            Disconnected?.Invoke(this);
        }
    }
}
