/*
 * Converts a material between its asset object and a byte array (flags, then three texture
 * references in a fixed order) and can write that array to a file.
 */
using System.IO;
using Galaxy.Common.Assets;
using Galaxy.Common.Network;

namespace Galaxy.Common.IO
{
    /// <summary>
    /// Material file (format 1): flags byte, texture, normal map and specular map IDs
    /// </summary>
    public class IO_Material
    {
        public void Read_Material(Asset_Material material, byte[] data)
        {
            Packet_Reader reader = new Packet_Reader(data);
            material.GetFlags = reader.Read_Byte();
            material.TextureRef = reader.Read_GUID();
            material.NormalMapRef = reader.Read_GUID();
            material.SpecularMapRef = reader.Read_GUID();
        }

        /// <summary>
        /// Writes fields in the same order Read_Material reads them, so a change to one method
        /// needs the same change in the other.
        /// </summary>
        public byte[] GetByteData(Asset_Material material)
        {
            Packet_Writer writer = new Packet_Writer();
            writer.Write_Byte(material.GetFlags);
            writer.Write_GUID(material.TextureRef);
            writer.Write_GUID(material.NormalMapRef);
            writer.Write_GUID(material.SpecularMapRef);
            return writer.ToArray();
        }

        public void WriteToFile(string path, Asset_Material material)
        {
            File.WriteAllBytes(path, GetByteData(material));
        }
    }
}
