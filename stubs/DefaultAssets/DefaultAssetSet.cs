// Stand-in: writes the default textures, geometries, material, models and animations the stand-in server serves,
// plain generated placeholders made with the project's own asset classes and writers.
using System;
using System.Collections.Generic;
using System.IO;
using Galaxy.Common.Assets;
using Galaxy.Common.IO;
using Galaxy.Common.Utils;
using Microsoft.Xna.Framework;

namespace Galaxy.Stubs.DefaultAssets
{
    public static class DefaultAssetSet
    {
        // Geometries of the Spawn Shape meshes that have no DefaultAssetIDs name (the cube and sphere use geo_cube, geo_sphere)
        private static readonly Guid geo_cylinder = Guid.Parse("399403e6-cdae-4527-a248-e714f7115e82");
        private static readonly Guid geo_pyramid = Guid.Parse("f995a376-2d5a-449b-9fa3-b3b27ad7db03");
        private static readonly Guid geo_cone = Guid.Parse("f3678265-9185-432c-a356-29842d55ce3d");
        private static readonly Guid geo_face = Guid.Parse("bfa50792-a395-4cac-a177-9b8e440d10b3");

        /// <summary>
        /// Writes every default asset as folder/id.ext with its folder/id.met
        /// </summary>
        public static void Write(string folder)
        {
            DefaultAssetIDs ids = new DefaultAssetIDs();

            WriteTexture(folder, ids.tex_terrain_grass, new Color(70, 120, 50));
            WriteTexture(folder, ids.tex_terrain_sand, new Color(200, 180, 130));
            WriteTexture(folder, ids.tex_terrain_rock, new Color(120, 115, 110));
            WriteTexture(folder, ids.tex_terrain_snow, new Color(240, 240, 245));
            WriteTexture(folder, ids.tex_terrain_water, new Color(40, 80, 150));
            WriteTexture(folder, ids.tex_terrain_detail, new Color(128, 128, 128));
            WriteTexture(folder, ids.tex_sun, new Color(255, 240, 200));
            WriteTexture(folder, ids.tex_moon, new Color(180, 180, 180));
            WriteTexture(folder, ids.tex_stars, new Color(5, 5, 20));
            WriteTexture(folder, ids.tex_particle1, Color.White);

            WriteGeometry(folder, Shapes.SkyBox(ids.geo_skybox));
            WriteGeometry(folder, Shapes.Sphere(ids.geo_sphere));
            WriteGeometry(folder, Shapes.Cube(ids.geo_cube));
            WriteGeometry(folder, Shapes.Billboard(ids.geo_billboard));
            WriteGeometry(folder, Shapes.Cylinder(geo_cylinder, 1f));
            WriteGeometry(folder, Shapes.Pyramid(geo_pyramid));
            WriteGeometry(folder, Shapes.Cylinder(geo_cone, 0f));
            WriteGeometry(folder, Shapes.Face(geo_face));

            Asset_Material blank = new Asset_Material(ids.mat_blank) { TextureRef = ids.tex_blank };
            new IO_Material().WriteToFile(AssetPath(folder, blank), blank);
            WriteMeta(folder, blank, Asset_Material.CurrentFormat);

            WriteModel(folder, ShapeModel(ids.msh_cube, ids.geo_cube, ids.mat_blank, Enum_PhysicsShape.BoundingBox));
            WriteModel(folder, ShapeModel(ids.msh_sphere, ids.geo_sphere, ids.mat_blank, Enum_PhysicsShape.BoundingSphere));
            WriteModel(folder, ShapeModel(ids.msh_cylinder, geo_cylinder, ids.mat_blank, Enum_PhysicsShape.CustomCylinder));
            WriteModel(folder, ShapeModel(ids.msh_pyramid, geo_pyramid, ids.mat_blank, Enum_PhysicsShape.BoundingBox));
            WriteModel(folder, ShapeModel(ids.msh_cone, geo_cone, ids.mat_blank, Enum_PhysicsShape.BoundingBox));
            WriteModel(folder, ShapeModel(ids.msh_face, geo_face, ids.mat_blank, Enum_PhysicsShape.NoPhysics));

            Guid[] female = { ids.Geo_AvatarF_EyeL, ids.Geo_AvatarF_EyeR, ids.Geo_AvatarF_Head, ids.Geo_AvatarF_Lower, ids.Geo_AvatarF_Upper };
            Guid[] male = { ids.Geo_AvatarM_EyeL, ids.Geo_AvatarM_EyeR, ids.Geo_AvatarM_Head, ids.Geo_AvatarM_Lower, ids.Geo_AvatarM_Upper };
            Asset_Model avatar = new Asset_Model(ids.Mod_Avatar_Female) { GetBones = DefaultAvatar.Skeleton() };
            avatar.UniqueMaterials.Add(0, ids.mat_blank);
            List<(Asset_Geometry Geometry, List<int> SkeletonSubSet)> meshes = DefaultAvatar.Meshes(female, false);
            for (int i = 0; i < meshes.Count; i++)
            {
                WriteGeometry(folder, meshes[i].Geometry);
                avatar.UniqueGeometries.Add(i, meshes[i].Geometry.GetAssetID);
                SubAsset_ModelMesh mesh = new SubAsset_ModelMesh(i, 0) { SkeletonSubSet = meshes[i].SkeletonSubSet };
                mesh.GetParts.Add(new SubAsset_ModelMeshPart(0) { GeometryIndex = i, MaterialIndex = 0 });
                avatar.GetMeshes.Add(mesh);
            }
            WriteModel(folder, avatar);
            foreach ((Asset_Geometry Geometry, List<int> SkeletonSubSet) mesh in DefaultAvatar.Meshes(male, true))
            {
                WriteGeometry(folder, mesh.Geometry);
            }

            WriteAnimation(folder, DefaultAvatar.Walk(ids.anim_walk));
            WriteAnimation(folder, DefaultAvatar.Run(ids.anim_run));
            WriteAnimation(folder, DefaultAvatar.Idle(ids.anim_idle));
        }

        /// <summary>
        /// A model of one mesh of one part, hanging from an identity root bone
        /// </summary>
        private static Asset_Model ShapeModel(Guid modelID, Guid geometryID, Guid materialID, Enum_PhysicsShape physicsShape)
        {
            Asset_Model model = new Asset_Model(modelID) { PhysicsShape = physicsShape };
            model.UniqueGeometries.Add(0, geometryID);
            model.UniqueMaterials.Add(0, materialID);
            model.GetBones.Add(new SubAsset_ModelBone() { bone_index = 0, bone_name = "root", bone_bind = Matrix.Identity, bone_parent = -1 });
            SubAsset_ModelMesh mesh = new SubAsset_ModelMesh(0, 0) { PhysicsShape = physicsShape };
            mesh.GetParts.Add(new SubAsset_ModelMeshPart(0) { GeometryIndex = 0, MaterialIndex = 0 });
            model.GetMeshes.Add(mesh);
            return model;
        }

        private static void WriteTexture(string folder, Guid assetID, Color colour)
        {
            Asset_Texture texture = new Asset_Texture(assetID);
            PlaceholderTextures.Build(folder, assetID.ToString("N"), colour);
            WriteMeta(folder, texture, Asset_Texture.CurrentFormat);
        }

        private static void WriteGeometry(string folder, Asset_Geometry geometry)
        {
            new IO_Model().Write_Geometry(AssetPath(folder, geometry), geometry);
            WriteMeta(folder, geometry, Asset_Geometry.CurrentFormat);
        }

        private static void WriteModel(string folder, Asset_Model model)
        {
            new IO_Model().Write_Model(AssetPath(folder, model), model);
            WriteMeta(folder, model, Asset_Model.CurrentFormat);
        }

        private static void WriteAnimation(string folder, Asset_Animation animation)
        {
            new IO_Animation().Write_Animation(AssetPath(folder, animation), animation);
            WriteMeta(folder, animation, Asset_Animation.CurrentFormat);
        }

        private static string AssetPath(string folder, Asset_Base asset)
        {
            return Path.Combine(folder, asset.GetAssetID.ToString("N") + Utils_Assets.GetExtension(asset.GetAssetType));
        }

        /// <summary>
        /// The meta file the server answers meta requests from: type, format version and size of the written asset file
        /// </summary>
        private static void WriteMeta(string folder, Asset_Base asset, ushort formatVersion)
        {
            asset.GetFileFormatVersion = formatVersion;
            asset.GetSize = (int)new FileInfo(AssetPath(folder, asset)).Length;
            new IO_AssetMeta().Write_Meta(Path.Combine(folder, asset.GetAssetID.ToString("N") + ".met"), asset);
        }
    }
}
