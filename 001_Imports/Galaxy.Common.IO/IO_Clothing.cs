/*
 * Reads and writes the byte layout of skin and clothing assets through the packet reader and
 * writer. Each Read method takes fields in exactly the order its matching byte-data method writes
 * them, with no field names between them.
 */
using Galaxy.Common.Assets;
using Galaxy.Common.Network;

namespace Galaxy.Common.IO
{
    /// <summary>
    /// Skin file (format 1): flags byte, head, upper and lower texture IDs.
    /// Clothing file (format 1): flags byte, texture ID; the body region is the asset type.
    /// </summary>
    public class IO_Clothing
    {
        public void Read_Skin(Asset_AvatarSkin skin, byte[] data)
        {
            Packet_Reader reader = new Packet_Reader(data);
            // The flags byte comes first in both layouts, followed by the GUID references; a skin
            // holds three and clothing one, so the two layouts are not interchangeable.
            skin.GetFlags = reader.Read_Byte();
            skin.TextureRef_Head = reader.Read_GUID();
            skin.TextureRef_Upper = reader.Read_GUID();
            skin.TextureRef_Lower = reader.Read_GUID();
        }

        public byte[] GetSkinByteData(Asset_AvatarSkin skin)
        {
            Packet_Writer writer = new Packet_Writer();
            writer.Write_Byte(skin.GetFlags);
            writer.Write_GUID(skin.TextureRef_Head);
            writer.Write_GUID(skin.TextureRef_Upper);
            writer.Write_GUID(skin.TextureRef_Lower);
            return writer.ToArray();
        }

        public void Read_Clothing(Asset_Clothing clothing, byte[] data)
        {
            Packet_Reader reader = new Packet_Reader(data);
            clothing.GetFlags = reader.Read_Byte();
            clothing.TextureRef = reader.Read_GUID();
        }

        public byte[] GetClothByteData(Asset_Clothing clothing)
        {
            Packet_Writer writer = new Packet_Writer();
            writer.Write_Byte(clothing.GetFlags);
            writer.Write_GUID(clothing.TextureRef);
            return writer.ToArray();
        }
    }
}
