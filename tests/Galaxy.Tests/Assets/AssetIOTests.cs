using System;
using System.IO;
using Galaxy.Common.Assets;
using Galaxy.Common.Assets.Modifiers;
using Galaxy.Common.IO;
using Galaxy.Common.Utils;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Xunit;

namespace Galaxy.Tests.Assets
{
    /// <summary>
    /// Each asset file reader reads back what its writer wrote
    /// </summary>
    public class AssetIOTests
    {
        [Fact]
        public void Model_RoundTrip_KeepsMeshesBonesTablesAndModifiers()
        {
            Asset_Model model = new Asset_Model(Guid.NewGuid()) { PhysicsShape = (Enum_PhysicsShape)2, PhysicsMeshOverride = true };
            model.UniqueGeometries.Add(0, Guid.NewGuid());
            model.UniqueMaterials.Add(0, Guid.NewGuid());
            model.GetBones.Add(new SubAsset_ModelBone() { bone_index = 0, bone_name = "root", bone_bind = Matrix.CreateTranslation(1, 2, 3), bone_parent = -1 });
            SubAsset_ModelMesh mesh = new SubAsset_ModelMesh(0, 0) { PhysicsShape = (Enum_PhysicsShape)1 };
            mesh.SkeletonSubSet.Add(4);
            mesh.GetParts.Add(new SubAsset_ModelMeshPart(0) { GeometryIndex = 0, MaterialIndex = 0, UV_Offset = new Vector2(0.5f, 0.25f), UV_Scale = new Vector2(2, 3) });
            model.GetMeshes.Add(mesh);
            model.GetModifiers.Add((int)ModelMod_Types.HoverText, new ModSub_HoverText() { HoverText = "Shop" });
            model.GetModifiers.Add((int)ModelMod_Types.AvatarAttach, new ModSub_AvatarAttach() { AttachPoint = 27, AttachOffset = new Vector3(0, 1, 0) });

            Asset_Model read = new Asset_Model(model.GetAssetID);
            new IO_Model().Read_Model(read, new IO_Model().GetByteData(model));

            Assert.Equal(model.PhysicsShape, read.PhysicsShape);
            Assert.True(read.PhysicsMeshOverride);
            Assert.Equal(model.UniqueGeometries, read.UniqueGeometries);
            Assert.Equal(model.UniqueMaterials, read.UniqueMaterials);
            SubAsset_ModelBone bone = Assert.Single(read.GetBones);
            Assert.Equal("root", bone.bone_name);
            Assert.Equal(-1, bone.bone_parent);
            Assert.Equal(new Vector3(1, 2, 3), bone.bone_bind.Translation);
            SubAsset_ModelMesh readMesh = Assert.Single(read.GetMeshes);
            Assert.Equal(mesh.PhysicsShape, readMesh.PhysicsShape);
            Assert.Equal(new[] { 4 }, readMesh.SkeletonSubSet);
            SubAsset_ModelMeshPart part = Assert.Single(readMesh.GetParts);
            Assert.Equal(new Vector2(0.5f, 0.25f), part.UV_Offset);
            Assert.Equal(new Vector2(2, 3), part.UV_Scale);
            Assert.Equal("Shop", ((ModSub_HoverText)read.GetModifiers[(int)ModelMod_Types.HoverText]).HoverText);
            ModSub_AvatarAttach attach = (ModSub_AvatarAttach)read.GetModifiers[11];
            Assert.Equal(27, attach.AttachPoint);
            Assert.Equal(new Vector3(0, 1, 0), attach.AttachOffset);

            // A clone under another ID has the same content; an edit makes it differ
            Asset_Model clone = Asset_Model.Clone(read, Guid.NewGuid());
            // Asset == compares content and ignores the ID, since the clone has a new ID and still
            // equals read.
            Assert.True(clone == read);
            // Editing one clone part must leave read unchanged for != to hold, so Clone copies the
            // meshes and parts rather than sharing them.
            clone.GetMeshes[0].GetParts[0].MaterialIndex = 1;
            Assert.True(clone != read);
        }

        [Fact]
        public void Geometry_RoundTrip_KeepsStandardAndSkinnedVertices()
        {
            // One triangle, so PrimCount 1 with three indices.
            Asset_Geometry standard = new Asset_Geometry(Guid.NewGuid()) { PrimCount = 1, arrIndices = new short[] { 0, 1, 2 } };
            standard.arrVerts = new IGalaxyVertex[]
            {
                new VertexStandard() { Position = new Vector3(0, 0, 0), Normal = Vector3.Up, TextureCoordinate = new Vector2(0, 1) },
                new VertexStandard() { Position = new Vector3(1, 0, 0), Normal = Vector3.Up, TextureCoordinate = new Vector2(1, 1) },
                new VertexStandard() { Position = new Vector3(0, 0, 1), Normal = Vector3.Up, TextureCoordinate = new Vector2(0, 0) },
            };
            Asset_Geometry readStandard = new Asset_Geometry(Guid.NewGuid());
            new IO_Model().Read_Geometry(readStandard, new IO_Model().GetByteData(standard));
            // read starts fresh, so the Skinned flag has to come from the data.
            Assert.False(readStandard.Skinned);
            Assert.Equal(1, readStandard.PrimCount);
            Assert.Equal(standard.arrIndices, readStandard.arrIndices);
            Assert.Equal(standard.arrVerts, readStandard.arrVerts);

            // This case sets no index array and PrimCount 0, so the writer and reader have to cope
            // without indices.
            Asset_Geometry skinned = new Asset_Geometry(Guid.NewGuid()) { Skinned = true, PrimCount = 0 };
            skinned.arrVerts = new IGalaxyVertex[]
            {
                new VertexSkinned() { Position = Vector3.One, Normal = Vector3.Up, TextureCoordinate = Vector2.One, BlendIndices = new Byte4(1, 2, 3, 4), BlendWeight = new Vector4(0.5f, 0.25f, 0.25f, 0) }
            };
            Asset_Geometry readSkinned = new Asset_Geometry(Guid.NewGuid());
            new IO_Model().Read_Geometry(readSkinned, new IO_Model().GetByteData(skinned));
            Assert.True(readSkinned.Skinned);
            // The reader must build VertexSkinned instances, not standard ones, for the blend data
            // to survive.
            VertexSkinned vertex = Assert.IsType<VertexSkinned>(Assert.Single(readSkinned.arrVerts));
            Assert.Equal(new Byte4(1, 2, 3, 4), vertex.BlendIndices);
            Assert.Equal(new Vector4(0.5f, 0.25f, 0.25f, 0), vertex.BlendWeight);
        }

        [Fact]
        public void Material_RoundTrip_ThroughFile()
        {
            Asset_Material material = new Asset_Material(Guid.NewGuid()) { TextureRef = Guid.NewGuid(), NormalMapRef = Guid.NewGuid(), SpecularMapRef = Guid.NewGuid() };
            string path = Path.GetTempFileName();
            new IO_Material().WriteToFile(path, material);
            Asset_Material read = new Asset_Material(Guid.NewGuid());
            new IO_Material().Read_Material(read, File.ReadAllBytes(path));
            // The file is deleted before the asserts, so a failing assert leaves no temp file
            // behind.
            File.Delete(path);

            Assert.Equal(material.TextureRef, read.TextureRef);
            Assert.Equal(material.NormalMapRef, read.NormalMapRef);
            Assert.Equal(material.SpecularMapRef, read.SpecularMapRef);
            // The two materials have different IDs, so equality rests on the texture references
            // alone. Clearing one reference breaks it.
            Assert.True(read == material);
            read.NormalMapRef = Guid.Empty;
            Assert.True(read != material);
        }

        [Fact]
        public void Animation_RoundTrip_KeepsBonesAndKeyframes()
        {
            Asset_Animation animation = new Asset_Animation(Guid.NewGuid());
            Asset_Animation.Bone bone = new Asset_Animation.Bone() { Name = "hip" };
            bone.Keyframes.Add(new Asset_Animation.Keyframe() { Time = 0.5f, Translation = new Vector3(1, 2, 3), Rotation = Quaternion.CreateFromYawPitchRoll(0.1f, 0.2f, 0.3f) });
            animation.Bones.Add(bone);

            Asset_Animation read = new Asset_Animation(Guid.NewGuid());
            new IO_Animation().Read_Animation(read, new IO_Animation().GetByteData(animation));

            Asset_Animation.Bone readBone = Assert.Single(read.Bones);
            Assert.Equal("hip", readBone.Name);
            Asset_Animation.Keyframe frame = Assert.Single(readBone.Keyframes);
            Assert.Equal(0.5f, frame.Time);
            Assert.Equal(new Vector3(1, 2, 3), frame.Translation);
            // Exact compare: the quaternion must come back bit for bit.
            Assert.Equal(bone.Keyframes[0].Rotation, frame.Rotation);
        }

        [Fact]
        public void SkinAndClothing_RoundTrip()
        {
            Asset_AvatarSkin skin = new Asset_AvatarSkin(Guid.NewGuid()) { TextureRef_Head = Guid.NewGuid(), TextureRef_Upper = Guid.NewGuid(), TextureRef_Lower = Guid.NewGuid() };
            Asset_AvatarSkin readSkin = new Asset_AvatarSkin(Guid.NewGuid());
            new IO_Clothing().Read_Skin(readSkin, new IO_Clothing().GetSkinByteData(skin));
            Assert.Equal(skin.TextureRef_Head, readSkin.TextureRef_Head);
            Assert.Equal(skin.TextureRef_Upper, readSkin.TextureRef_Upper);
            Assert.Equal(skin.TextureRef_Lower, readSkin.TextureRef_Lower);

            Asset_Clothing cloth = new Asset_Clothing(Guid.NewGuid(), Enum_AssetType.ClothingUpper) { TextureRef = Guid.NewGuid() };
            Asset_Clothing readCloth = new Asset_Clothing(Guid.NewGuid(), Enum_AssetType.ClothingUpper);
            new IO_Clothing().Read_Clothing(readCloth, new IO_Clothing().GetClothByteData(cloth));
            Assert.Equal(cloth.TextureRef, readCloth.TextureRef);
        }

        [Fact]
        public void Landmark_RoundTrip_KeepsDoublePrecisionPosition()
        {
            Asset_Landmark landmark = new Asset_Landmark(Guid.NewGuid())
            {
                Name = "Home", Description = "By the lake", PlanetID = Guid.NewGuid(),
                PositionP = new DVector3(6371000.125, -12.5, 0.000001), Rotation = 1.5f, ImageID = Guid.NewGuid()
            };
            Asset_Landmark read = new Asset_Landmark(Guid.NewGuid());
            new IO_Landmarks().Read(read, new IO_Landmarks().GetByteData(landmark));

            Assert.Equal("Home", read.Name);
            Assert.Equal("By the lake", read.Description);
            Assert.Equal(landmark.PlanetID, read.PlanetID);
            Assert.Equal(6371000.125, read.PositionP.X);
            Assert.Equal(-12.5, read.PositionP.Y);
            Assert.Equal(0.000001, read.PositionP.Z);
            Assert.Equal(1.5f, read.Rotation);
            Assert.Equal(landmark.ImageID, read.ImageID);
        }

        [Fact]
        public void Text_RoundTrip_KeepsLongBody()
        {
            // 70000 characters is past 65535, the most a 16-bit length can hold. The trailing é
            // checks that a non-ASCII character survives.
            Asset_Text text = new Asset_Text(Guid.NewGuid()) { Title = "Notes", TextBody = new string('x', 70000) + " é" };
            Asset_Text read = new Asset_Text(Guid.NewGuid());
            new IO_Text().Read(read, new IO_Text().GetByteData(text));

            Assert.Equal(text.Title, read.Title);
            Assert.Equal(text.TextBody, read.TextBody);
            Assert.True(read == text);
        }

        [Fact]
        public void Meta_RoundTrip_AndRejectsOtherAssetType()
        {
            string path = Path.GetTempFileName();
            Asset_Texture texture = new Asset_Texture(Guid.NewGuid()) { GetFileFormatVersion = 1, GetSize = 4096, GetAccessTime = 123456 };
            new IO_AssetMeta().Write_Meta(path, texture);

            Asset_Texture read = new Asset_Texture(texture.GetAssetID);
            Assert.True(new IO_AssetMeta().Read_Meta(path, read));
            Assert.Equal(1, read.GetFileFormatVersion);
            Assert.Equal(4096, read.GetSize);
            // GetAccessTime is unsigned, hence 123456u.
            Assert.Equal(123456u, read.GetAccessTime);

            // Same asset ID but a material, not a texture: Read_Meta must check the type, not just
            // the ID.
            Assert.False(new IO_AssetMeta().Read_Meta(path, new Asset_Material(texture.GetAssetID)));
            File.Delete(path);
        }
    }
}
