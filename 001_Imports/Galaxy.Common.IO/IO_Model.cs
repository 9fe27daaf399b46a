/*
 * Converts models and geometry between their asset objects and flat byte arrays through the packet
 * reader and writer, and writes those arrays to files. Each read method takes fields in exactly
 * the order the matching GetByteData writes them, with a count written ahead of every list, so
 * both sides must change together. Model modifiers are stored as a type number plus a byte block
 * that the modifier object fills and parses itself; CreateModifier maps the number back to an
 * object. Geometry picks its per-vertex layout from the skinned flag, which is why that flag is
 * read before any vertex.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Galaxy.Common.Assets;
using Galaxy.Common.Assets.Modifiers;
using Galaxy.Common.Network;
using Galaxy.Common.Utils;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace Galaxy.Common.IO
{
    /// <summary>
    /// Model file (format 1): flags, physics shape, geometry and material tables, bones, meshes with their parts, modifiers.
    /// Geometry file (format 1): flags (bit 0 skinned), triangle count, vertices, indices.
    /// </summary>
    public class IO_Model
    {
        public void Read_Model(Asset_Model model, byte[] data)
        {
            Packet_Reader reader = new Packet_Reader(data);
            model.GetFlags = reader.Read_Byte();
            model.PhysicsShape = (Enum_PhysicsShape)reader.Read_Byte();

            // Tables are cleared before ReadTable fills them because it uses Dictionary.Add, which
            // throws on a key already present; a file that repeats an index within one table fails
            // the same way.
            model.UniqueGeometries.Clear();
            ReadTable(reader, model.UniqueGeometries);
            model.UniqueMaterials.Clear();
            ReadTable(reader, model.UniqueMaterials);

            model.GetBones.Clear();
            int boneCount = reader.Read_UInt16();
            for (int i = 0; i < boneCount; i++)
            {
                SubAsset_ModelBone bone = new SubAsset_ModelBone();
                bone.bone_index = reader.Read_Int16();
                bone.bone_name = reader.Read_String();
                bone.bone_bind = ReadMatrix(reader);
                bone.bone_parent = reader.Read_Int16();
                model.GetBones.Add(bone);
            }

            model.GetMeshes.Clear();
            int meshCount = reader.Read_UInt16();
            for (int i = 0; i < meshCount; i++)
            {
                // C# evaluates arguments left to right, so the 32-bit mesh index is read before
                // the 16-bit bone, the order in which GetByteData writes them.
                SubAsset_ModelMesh mesh = new SubAsset_ModelMesh(reader.Read_Int32(), reader.Read_Int16());
                mesh.PhysicsShape = (Enum_PhysicsShape)reader.Read_Byte();
                int skeletonCount = reader.Read_UInt16();
                for (int s = 0; s < skeletonCount; s++)
                {
                    mesh.SkeletonSubSet.Add(reader.Read_Int32());
                }
                int partCount = reader.Read_UInt16();
                for (int p = 0; p < partCount; p++)
                {
                    SubAsset_ModelMeshPart part = new SubAsset_ModelMeshPart(reader.Read_Int32());
                    part.GeometryIndex = reader.Read_Int32();
                    part.MaterialIndex = reader.Read_Int32();
                    // Offset X, offset Y, scale X and scale Y are read in that order, again
                    // relying on left-to-right argument evaluation.
                    part.UV_Offset = new Vector2(reader.Read_Float(), reader.Read_Float());
                    part.UV_Scale = new Vector2(reader.Read_Float(), reader.Read_Float());
                    mesh.GetParts.Add(part);
                }
                model.GetMeshes.Add(mesh);
            }

            model.GetModifiers.Clear();
            int modCount = reader.Read_UInt16();
            for (int i = 0; i < modCount; i++)
            {
                short modType = reader.Read_Int16();
                // The block is read whole before the type is checked, so an unknown type still
                // leaves the reader at the next modifier. Such a modifier is dropped and is not in
                // the asset if it is written out again.
                byte[] modData = reader.Read_ByteArray();
                ISubAssetModelMod modifier = CreateModifier((ModelMod_Types)modType);
                if (modifier != null)
                {
                    // Each modifier parses its own block with a fresh reader, so a modifier that
                    // reads too little or too much cannot shift the fields that follow.
                    modifier.IO_Load(new Packet_Reader(modData));
                    model.GetModifiers.Add(modType, modifier);
                }
            }
        }

        public byte[] GetByteData(Asset_Model model)
        {
            Packet_Writer writer = new Packet_Writer();
            writer.Write_Byte(model.GetFlags);
            writer.Write_Byte((byte)model.PhysicsShape);
            WriteTable(writer, model.UniqueGeometries);
            WriteTable(writer, model.UniqueMaterials);

            writer.Write_UInt16((ushort)model.GetBones.Count);
            foreach (SubAsset_ModelBone bone in model.GetBones)
            {
                writer.Write_Int16(bone.bone_index);
                writer.Write_String(bone.bone_name);
                WriteMatrix(writer, bone.bone_bind);
                writer.Write_Int16(bone.bone_parent);
            }

            writer.Write_UInt16((ushort)model.GetMeshes.Count);
            foreach (SubAsset_ModelMesh mesh in model.GetMeshes)
            {
                writer.Write_Int32(mesh.MeshIndex);
                writer.Write_Int16(mesh.MeshBone);
                writer.Write_Byte((byte)mesh.PhysicsShape);
                writer.Write_UInt16((ushort)mesh.SkeletonSubSet.Count);
                foreach (int boneIndex in mesh.SkeletonSubSet)
                {
                    writer.Write_Int32(boneIndex);
                }
                writer.Write_UInt16((ushort)mesh.GetParts.Count);
                foreach (SubAsset_ModelMeshPart part in mesh.GetParts)
                {
                    writer.Write_Int32(part.PartIndex);
                    writer.Write_Int32(part.GeometryIndex);
                    writer.Write_Int32(part.MaterialIndex);
                    writer.Write_Float(part.UV_Offset.X);
                    writer.Write_Float(part.UV_Offset.Y);
                    writer.Write_Float(part.UV_Scale.X);
                    writer.Write_Float(part.UV_Scale.Y);
                }
            }

            writer.Write_UInt16((ushort)model.GetModifiers.Count);
            // Modifiers are written in the collection's enumeration order; Read_Model keys them by
            // type, so the order in the file is not used when reading.
            foreach (ISubAssetModelMod modifier in model.GetModifiers.Values)
            {
                // Each modifier writes into its own buffer, which then goes in as one byte array,
                // the block Read_Model reads back with Read_ByteArray.
                Packet_Writer modWriter = new Packet_Writer();
                modifier.IO_Write(modWriter);
                // The type number comes from the modifier's ModifierType, not the collection key;
                // Read_Model uses it both to pick the class and as the key.
                writer.Write_Int16(modifier.ModifierType);
                writer.Write_ByteArray(modWriter.ToArray(), false);
            }
            return writer.ToArray();
        }

        public void Write_Model(string path, Asset_Model model)
        {
            File.WriteAllBytes(path, GetByteData(model));
        }

        public void Read_Geometry(Asset_Geometry geometry, byte[] data)
        {
            Packet_Reader reader = new Packet_Reader(data);
            // Flags are set before any vertex is read because geometry.Skinned is checked for each
            // vertex to choose between the two layouts.
            geometry.GetFlags = reader.Read_Byte();
            geometry.PrimCount = reader.Read_Int32();
            // The vertex array is sized from the count in the data, and the index array below is
            // sized the same way.
            IGalaxyVertex[] verts = new IGalaxyVertex[reader.Read_Int32()];
            for (int i = 0; i < verts.Length; i++)
            {
                Vector3 position = reader.Read_Vector3();
                Vector3 normal = reader.Read_Vector3();
                Vector2 uv = new Vector2(reader.Read_Float(), reader.Read_Float());
                if (geometry.Skinned)
                {
                    // A skinned vertex adds its four bone indices as one packed UInt32, one byte
                    // each, and its weights as x, y, z, then w.
                    verts[i] = new VertexSkinned()
                    {
                        Position = position,
                        Normal = normal,
                        TextureCoordinate = uv,
                        BlendIndices = new Byte4() { PackedValue = reader.Read_UInt32() },
                        BlendWeight = new Vector4(reader.Read_Vector3(), reader.Read_Float())
                    };
                }
                else
                {
                    verts[i] = new VertexStandard() { Position = position, Normal = normal, TextureCoordinate = uv };
                }
            }
            short[] indices = new short[reader.Read_Int32()];
            for (int i = 0; i < indices.Length; i++)
            {
                indices[i] = reader.Read_Int16();
            }
            // The arrays are assigned only after both have been read, so a read that fails part
            // way leaves the previous vertices and indices in place, though the flags and
            // PrimCount have already changed.
            geometry.arrVerts = verts;
            geometry.arrIndices = indices;
        }

        public byte[] GetByteData(Asset_Geometry geometry)
        {
            Packet_Writer writer = new Packet_Writer();
            writer.Write_Byte(geometry.GetFlags);
            writer.Write_Int32(geometry.PrimCount);
            // NumVertices is written as the count while the loop walks arrVerts, so the two must
            // agree or Read_Geometry reads the wrong number of vertices; NumIndices below follows
            // the same rule against arrIndices.
            writer.Write_Int32(geometry.NumVertices);
            foreach (IGalaxyVertex vertex in geometry.arrVerts)
            {
                writer.Write_Vector3(vertex.Position);
                writer.Write_Vector3(vertex.Normal);
                writer.Write_Float(vertex.TextureCoordinate.X);
                writer.Write_Float(vertex.TextureCoordinate.Y);
                if (geometry.Skinned)
                {
                    // When Skinned is set, every vertex must be a VertexSkinned, or this unboxing
                    // cast throws InvalidCastException.
                    VertexSkinned skinned = (VertexSkinned)vertex;
                    writer.Write_UInt32(skinned.BlendIndices.PackedValue);
                    writer.Write_Vector3(new Vector3(skinned.BlendWeight.X, skinned.BlendWeight.Y, skinned.BlendWeight.Z));
                    writer.Write_Float(skinned.BlendWeight.W);
                }
            }
            writer.Write_Int32(geometry.NumIndices);
            foreach (short index in geometry.arrIndices)
            {
                writer.Write_Int16(index);
            }
            return writer.ToArray();
        }

        public void Write_Geometry(string path, Asset_Geometry geometry)
        {
            File.WriteAllBytes(path, GetByteData(geometry));
        }

        /// <summary>
        /// The modifier data class of a modifier type; null for types that have none
        /// </summary>
        private static ISubAssetModelMod CreateModifier(ModelMod_Types modType)
        {
            // Five types have data classes; any other value returns null, which Read_Model uses to
            // skip that block.
            switch (modType)
            {
                case ModelMod_Types.DynamicPhysics: return new ModSub_DynamicPhysics();
                case ModelMod_Types.AvatarAttach: return new ModSub_AvatarAttach();
                case ModelMod_Types.ModelInventory: return new ModSub_Inventory();
                case ModelMod_Types.ParticleEffect: return new ModSub_Particles();
                case ModelMod_Types.HoverText: return new ModSub_HoverText();
                default: return null;
            }
        }

        /// <summary>
        /// Each entry is an Int32 index followed by a GUID, so the table keeps its keys as stored
        /// rather than by position.
        /// </summary>
        private static void ReadTable(Packet_Reader reader, Dictionary<int, Guid> table)
        {
            int count = reader.Read_UInt16();
            for (int i = 0; i < count; i++)
            {
                table.Add(reader.Read_Int32(), reader.Read_GUID());
            }
        }

        private static void WriteTable(Packet_Writer writer, Dictionary<int, Guid> table)
        {
            writer.Write_UInt16((ushort)table.Count);
            // Entries go out in dictionary enumeration order; because each key is written with its
            // value, ReadTable rebuilds the same mapping whatever that order is.
            foreach (KeyValuePair<int, Guid> entry in table)
            {
                writer.Write_Int32(entry.Key);
                writer.Write_GUID(entry.Value);
            }
        }

        private static Matrix ReadMatrix(Packet_Reader reader)
        {
            float[] values = new float[16];
            for (int i = 0; i < 16; i++)
            {
                values[i] = reader.Read_Float();
            }
            // The 16 floats fill the Matrix constructor from M11 through M44, row by row.
            return new Matrix(values[0], values[1], values[2], values[3], values[4], values[5], values[6], values[7],
                values[8], values[9], values[10], values[11], values[12], values[13], values[14], values[15]);
        }

        private static void WriteMatrix(Packet_Writer writer, Matrix matrix)
        {
            // Matrix.ToFloatArray yields M11 through M44 in that same row order, so WriteMatrix
            // and ReadMatrix round-trip a bone's bind matrix.
            foreach (float value in Matrix.ToFloatArray(matrix))
            {
                writer.Write_Float(value);
            }
        }
    }
}
