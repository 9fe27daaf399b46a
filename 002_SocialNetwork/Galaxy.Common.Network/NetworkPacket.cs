using System;

namespace Galaxy.Common.Network
{
    public static class GalaxyPacket
    {
        /// <summary>
        /// Service byte and packet type byte at the start of every packet
        /// </summary>
        public const int HEADER_SIZE = 2;
    }

    public class NetworkPacket
    {
        /// <summary>
        /// Creates an outgoing packet, the header is written straight away
        /// </summary>
        public NetworkPacket(Enum_Service service, byte packetType, int bufferSize)
        {
            Service = service;
            PacketType = packetType;
            Size = bufferSize;
            PWriter = new Packet_Writer(bufferSize);
            PWriter.Write_Byte((byte)service);
            PWriter.Write_Byte(packetType);
        }

        /// <summary>
        /// Wraps a received packet (header included)
        /// </summary>
        public NetworkPacket(byte[] data)
        {
            Service = (Enum_Service)data[0];
            PacketType = data[1];
            Size = data.Length;
            PReader = new Packet_Reader(data, GalaxyPacket.HEADER_SIZE);
        }

        public Enum_Service Service { get; private set; }
        public byte PacketType { get; private set; }
        public int Size { get; private set; }
        public Packet_Reader PReader { get; private set; }
        public Packet_Writer PWriter { get; private set; }
    }
}
