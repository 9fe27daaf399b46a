/*
 * Converts a landmark between its asset object and a byte array in a fixed field order; Read and
 * GetByteData mirror each other field for field.
 */
using System;
using Galaxy.Common.Assets;
using Galaxy.Common.Network;
using Galaxy.Common.Utils;

namespace Galaxy.Common.IO
{
    /// <summary>
    /// Landmark file (format 1): name, description, planet ID, position (3 doubles), rotation, image ID
    /// </summary>
    public class IO_Landmarks
    {
        public void Read(Asset_Landmark landmark, byte[] data)
        {
            Packet_Reader reader = new Packet_Reader(data);
            landmark.Name = reader.Read_String();
            landmark.Description = reader.Read_String();
            landmark.PlanetID = reader.Read_GUID();
            // Each coordinate is a double carried as eight raw bytes and decoded with
            // BitConverter, which uses the byte order of the running machine, so the stored bytes
            // follow the byte order of whichever machine wrote them. The three reads must stay in
            // X, Y, Z order.
            double x = BitConverter.ToDouble(reader.Read_ByteArray(8), 0);
            double y = BitConverter.ToDouble(reader.Read_ByteArray(8), 0);
            double z = BitConverter.ToDouble(reader.Read_ByteArray(8), 0);
            landmark.PositionP = new DVector3(x, y, z);
            landmark.Rotation = reader.Read_Float();
            landmark.ImageID = reader.Read_GUID();
        }

        public byte[] GetByteData(Asset_Landmark landmark)
        {
            Packet_Writer writer = new Packet_Writer();
            writer.Write_String(landmark.Name);
            writer.Write_String(landmark.Description);
            writer.Write_GUID(landmark.PlanetID);
            writer.Write_ByteArray(BitConverter.GetBytes(landmark.PositionP.X), true);
            writer.Write_ByteArray(BitConverter.GetBytes(landmark.PositionP.Y), true);
            writer.Write_ByteArray(BitConverter.GetBytes(landmark.PositionP.Z), true);
            writer.Write_Float(landmark.Rotation);
            writer.Write_GUID(landmark.ImageID);
            return writer.ToArray();
        }
    }
}
