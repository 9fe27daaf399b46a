using System;
using System.IO;
using System.Text;
using Galaxy.Common.Utils;
using Microsoft.Xna.Framework;

namespace Galaxy.Common.Network
{
    /// <summary>
    /// Reads what Packet_Writer writes
    /// </summary>
    public class Packet_Reader
    {
        private readonly BinaryReader reader;

        public Packet_Reader(byte[] data, int offset = 0)
        {
            // BinaryReader reads multi-byte values little-endian. The offset skips bytes the
            // caller has already consumed and must not exceed data.Length.
            reader = new BinaryReader(new MemoryStream(data, offset, data.Length - offset), Encoding.UTF8);
        }

        public int Remaining => (int)(reader.BaseStream.Length - reader.BaseStream.Position);

        /// <summary>
        /// A short read gives fewer than 16 bytes, which the Guid constructor rejects with
        /// ArgumentException.
        /// </summary>
        public Guid Read_GUID() => new Guid(reader.ReadBytes(16));
        /// <summary>
        /// Any non-zero byte reads as true.
        /// </summary>
        public bool Read_Bool() => reader.ReadByte() != 0;
        public byte Read_Byte() => reader.ReadByte();
        public UInt16 Read_UInt16() => reader.ReadUInt16();
        public Int16 Read_Int16() => reader.ReadInt16();
        public UInt32 Read_UInt32() => reader.ReadUInt32();
        public Int32 Read_Int32() => reader.ReadInt32();
        public float Read_Float() => reader.ReadSingle();
        public Enum_NetworkResponse Read_ServerResponse() => (Enum_NetworkResponse)reader.ReadByte();

        public string Read_String()
        {
            // The prefix counts UTF-8 bytes, not characters, so a string holds at most 65535
            // bytes.
            int length = reader.ReadUInt16();
            return Encoding.UTF8.GetString(Read_ByteArray(length));
        }

        public Vector3 Read_Vector3() => new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());

        public byte[] Read_ByteArray() => Read_ByteArray(reader.ReadInt32());

        public byte[] Read_ByteArray(int length)
        {
            // ReadBytes would quietly return a shorter array at the end of the stream. This check
            // turns a truncated or negative length into an exception instead.
            if (length < 0 || length > Remaining)
            {
                throw new EndOfStreamException("Packet ended before the end of its data");
            }
            return reader.ReadBytes(length);
        }
    }
}
