using System.IO;
using Galaxy.Common.Assets;
using Galaxy.Common.Network;
using Galaxy.Common.Utils;

namespace Galaxy.Common.IO
{
    /// <summary>
    /// Meta file of a cached asset (format 1): meta format, asset type, asset file format version, size, last access time
    /// </summary>
    public class IO_AssetMeta
    {
        public const ushort CurrentFormat = 1;

        /// <summary>
        /// Reads the meta file into the asset; false when the file is of another meta format or another asset type
        /// </summary>
        public bool Read_Meta(string path, IAssetBase asset)
        {
            Packet_Reader reader = new Packet_Reader(File.ReadAllBytes(path));
            if (reader.Read_UInt16() != CurrentFormat || (Enum_AssetType)reader.Read_Byte() != asset.GetAssetType)
            {
                return false;
            }
            asset.GetFileFormatVersion = reader.Read_UInt16();
            asset.GetSize = reader.Read_Int32();
            asset.GetAccessTime = reader.Read_UInt32();
            return true;
        }

        public void Write_Meta(string path, IAssetBase asset)
        {
            Packet_Writer writer = new Packet_Writer();
            writer.Write_UInt16(CurrentFormat);
            writer.Write_Byte((byte)asset.GetAssetType);
            writer.Write_UInt16(asset.GetFileFormatVersion);
            writer.Write_Int32(asset.GetSize);
            writer.Write_UInt32(asset.GetAccessTime);
            File.WriteAllBytes(path, writer.ToArray());
        }
    }
}
