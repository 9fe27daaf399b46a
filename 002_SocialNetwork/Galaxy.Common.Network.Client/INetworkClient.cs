using System;

namespace Galaxy.Common.Network.Client
{
    public enum CommunicationStates
    {
        Disconnected,
        Connecting,
        Connected
    }

    public delegate void Delegate_ClientPacket(INetworkClient client, NetworkPacket packet);
    public delegate void Delegate_ClientClosed(INetworkClient client);

    /// <summary>
    /// One connection to a Galaxy server (or, on the server, to one viewer)
    /// </summary>
    public interface INetworkClient
    {
        Guid ConnectionID { get; }
        CommunicationStates CommunicationState { get; }
        void SendMessage(NetworkPacket packet);
        void Disconnect();
    }
}
