/*
 * Builds a packet's bytes in a growable MemoryStream through a BinaryWriter. Fixed-size values go
 * out at their natural width (a Guid is 16 bytes, a Vector3 is three floats, a bool or a response
 * is one byte), and variable-length ones carry a count first. AssertSizeMatched checks what was
 * written against the size given at construction.
 */
using System;
using System.IO;
using System.Text;
using Galaxy.Common.Utils;
using Microsoft.Xna.Framework;

namespace Galaxy.Common.Network
{
    /// <summary>
    /// Writes the wire format: little-endian numbers, strings as a UInt16 byte count and UTF-8
    /// </summary>
    public class Packet_Writer
    {
        private readonly MemoryStream stream;
        private readonly BinaryWriter writer;
        /// <summary>
        /// Read only by AssertSizeMatched; the parameterless constructor sets it to 0.
        /// </summary>
        private readonly int expectedSize;

        public Packet_Writer() : this(0) { }

        public Packet_Writer(int bufferSize)
        {
            expectedSize = bufferSize;
            // The capacity is only a starting size, never below 16; the stream grows past it as
            // needed.
            stream = new MemoryStream(Math.Max(bufferSize, 16));
            writer = new BinaryWriter(stream, Encoding.UTF8);
        }

        public int Length => (int)stream.Length;

        public byte[] ToArray() => stream.ToArray();

        /// <summary>
        /// Writes the 16 bytes of Guid.ToByteArray, whose first three groups are little-endian.
        /// </summary>
        public void Write_GUID(Guid value) => writer.Write(value.ToByteArray());
        public void Write_Bool(bool value) => writer.Write(value);
        public void Write_Byte(byte value) => writer.Write(value);
        public void Write_UInt16(UInt16 value) => writer.Write(value);
        public void Write_Int16(Int16 value) => writer.Write(value);
        public void Write_UInt32(UInt32 value) => writer.Write(value);
        public void Write_Int32(Int32 value) => writer.Write(value);
        public void Write_Float(float value) => writer.Write(value);
        /// <summary>
        /// The enum is narrowed to a single byte.
        /// </summary>
        public void Write_ServerResponse(Enum_NetworkResponse value) => writer.Write((byte)value);

        public void Write_String(string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
            // A string over 65,535 UTF-8 bytes makes Convert.ToUInt16 throw OverflowException. For
            // example, "héllo" is 6 bytes and is written as 06 00 followed by those bytes, while
            // null is written as 00 00.
            writer.Write(Convert.ToUInt16(bytes.Length));
            writer.Write(bytes);
        }

        public void Write_Vector3(Vector3 value)
        {
            writer.Write(value.X);
            writer.Write(value.Y);
            writer.Write(value.Z);
        }

        /// <summary>
        /// Fixed length arrays are written as they are, others with an Int32 count first
        /// </summary>
        public void Write_ByteArray(byte[] data, bool fixedLength)
        {
            if (!fixedLength)
            {
                // This count is an Int32 taking 4 bytes, unlike the UInt16 count used for strings.
                writer.Write(data.Length);
            }
            writer.Write(data);
        }

        /// <summary>
        /// The bytes written must be the buffer size the packet was created with
        /// </summary>
        public void AssertSizeMatched()
        {
            // NetworkPacket writes its two header bytes into this stream, so the expected size
            // includes them; a body of a Guid and a bool needs 2 + 16 + 1 = 19.
            if (stream.Length != expectedSize)
            {
                throw new InvalidOperationException("Packet size mismatch: expected " + expectedSize + " bytes, wrote " + stream.Length);
            }
        }
    }
}
