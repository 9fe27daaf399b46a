/*
 * Converts an animation between its asset object and a flat byte array, field by field through the
 * packet reader and writer, and can write the bytes to a file. Read_Animation and GetByteData must
 * keep the same field order, because nothing in the data names the fields.
 */
using System.IO;
using Galaxy.Common.Assets;
using Galaxy.Common.Network;
using Microsoft.Xna.Framework;

namespace Galaxy.Common.IO
{
    /// <summary>
    /// Animation file (format 1): bone count; per bone its name and keyframe count; per keyframe time, translation, rotation (x, y, z, w)
    /// </summary>
    public class IO_Animation
    {
        public void Read_Animation(Asset_Animation animation, byte[] data)
        {
            Packet_Reader reader = new Packet_Reader(data);
            // Bones are cleared first, so reading replaces the asset's bones rather than adding to
            // them.
            animation.Bones.Clear();
            // The bone count is 16-bit while each keyframe count below is 32-bit, matching the
            // writes in GetByteData.
            int boneCount = reader.Read_UInt16();
            for (int b = 0; b < boneCount; b++)
            {
                Asset_Animation.Bone bone = new Asset_Animation.Bone() { Name = reader.Read_String() };
                int frameCount = reader.Read_Int32();
                for (int f = 0; f < frameCount; f++)
                {
                    Asset_Animation.Keyframe frame = new Asset_Animation.Keyframe();
                    frame.Time = reader.Read_Float();
                    frame.Translation = reader.Read_Vector3();
                    Vector3 xyz = reader.Read_Vector3();
                    // The rotation is stored as x, y, z, then w. The vector is read on the line
                    // before, so the float read here is the fourth component.
                    frame.Rotation = new Quaternion(xyz, reader.Read_Float());
                    bone.Keyframes.Add(frame);
                }
                animation.Bones.Add(bone);
            }
        }

        public byte[] GetByteData(Asset_Animation animation)
        {
            Packet_Writer writer = new Packet_Writer();
            writer.Write_UInt16((ushort)animation.Bones.Count);
            foreach (Asset_Animation.Bone bone in animation.Bones)
            {
                writer.Write_String(bone.Name);
                writer.Write_Int32(bone.Keyframes.Count);
                foreach (Asset_Animation.Keyframe frame in bone.Keyframes)
                {
                    writer.Write_Float(frame.Time);
                    writer.Write_Vector3(frame.Translation);
                    writer.Write_Vector3(new Vector3(frame.Rotation.X, frame.Rotation.Y, frame.Rotation.Z));
                    writer.Write_Float(frame.Rotation.W);
                }
            }
            return writer.ToArray();
        }

        public void Write_Animation(string path, Asset_Animation animation)
        {
            File.WriteAllBytes(path, GetByteData(animation));
        }
    }
}
