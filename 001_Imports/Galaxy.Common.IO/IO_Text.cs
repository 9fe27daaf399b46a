/*
 * Converts a text asset to and from bytes. The title goes through Packet_Writer's UInt16-counted
 * string and the body as an Int32-counted UTF-8 byte array, and Read must consume them in that
 * same order.
 */
using Galaxy.Common.Assets;
using Galaxy.Common.Network;

namespace Galaxy.Common.IO
{
    /// <summary>
    /// Text file (format 1): title, then body (UTF-8, Int32 length)
    /// </summary>
    public class IO_Text
    {
        public void Read(Asset_Text text, byte[] data)
        {
            Packet_Reader reader = new Packet_Reader(data);
            text.Title = reader.Read_String();
            text.TextBody = System.Text.Encoding.UTF8.GetString(reader.Read_ByteArray());
        }

        public byte[] GetByteData(Asset_Text text)
        {
            Packet_Writer writer = new Packet_Writer();
            writer.Write_String(text.Title);
            // A null body is stored as a zero count, so it reads back as an empty string.
            writer.Write_ByteArray(System.Text.Encoding.UTF8.GetBytes(text.TextBody ?? string.Empty), false);
            return writer.ToArray();
        }
    }
}
