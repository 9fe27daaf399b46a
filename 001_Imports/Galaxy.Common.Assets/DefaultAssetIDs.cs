/*
 * Holds the fixed GUIDs that code uses to pick out the default assets, one read-only field per
 * asset, grouped by the prefix of the field name. Each field is an instance field, so the strings
 * are parsed into Guid values when an instance is constructed, and a caller needs an instance to
 * read them. Nothing here loads, checks or looks up the assets themselves.
 */
using System;

namespace Galaxy.Common.Assets
{
    /// <summary>
    /// Fixed IDs of the default assets: the Data content shipped with the viewer and the defaults the asset server holds
    /// </summary>
    public class DefaultAssetIDs
    {
        /// <summary>
        /// The values are fixed identities. Changing a string here makes every reader of the field
        /// ask for a different asset ID, and this class does nothing to data that already holds the
        /// old ID.
        /// </summary>
        public readonly Guid tex_blank = Guid.Parse("f45c7e85-1934-46c9-aca1-b05268f65884");
        public readonly Guid fnt_default_regular = Guid.Parse("044752f3-69b2-40c8-ac8c-0ea05bc22103");
        public readonly Guid fnt_default_bold = Guid.Parse("a4bd5ea9-3697-45d9-a6c4-a7fa405aa378");
        public readonly Guid fnt_default_small = Guid.Parse("a9310da9-aefb-45fa-b5df-cd7c4753440f");
        public readonly Guid tex_gui_default = Guid.Parse("4c9b25f3-650d-47aa-9291-fece3a11a820");
        public readonly Guid tex_gui_splash = Guid.Parse("f2999d88-0367-4abd-8269-cb1116c41601");
        public readonly Guid tex_gui_splash_title = Guid.Parse("f3dfbebf-2d9f-4a9f-ac96-52dca0782c2f");
        public readonly Guid tex_gui_filesys = Guid.Parse("95842db0-15c6-41e9-83f2-30b6513f3ba3");
        public readonly Guid tex_bdrop_import = Guid.Parse("76fe0b1a-6e6b-4479-b073-e5b07acdec4d");
        public readonly Guid tex_profile_blank = Guid.Parse("df2728e8-93ce-4b92-92b7-a78d6ee6f8bd");
        public readonly Guid mat_blank = Guid.Parse("b4df8563-e361-4234-be7a-75942145db48");
        /// <summary>
        /// The six tex_terrain_ fields are not tied to any index or order in this class; each is
        /// reached only by its field name.
        /// </summary>
        public readonly Guid tex_terrain_grass = Guid.Parse("6fcfdd43-6a01-4203-980d-dc13dd521599");
        public readonly Guid tex_terrain_sand = Guid.Parse("1af7d9bc-74f0-4bb6-934b-413a2557ca3f");
        public readonly Guid tex_terrain_rock = Guid.Parse("fba0f8e6-1046-4e69-b15f-c062e32b3ca8");
        public readonly Guid tex_terrain_snow = Guid.Parse("a2c2c312-8af1-44b5-b14e-7ee2814d9acb");
        public readonly Guid tex_terrain_water = Guid.Parse("d6fdd337-1e28-4a6a-89ee-8263d7f4221c");
        public readonly Guid tex_terrain_detail = Guid.Parse("4917556f-a40d-4f81-a4b5-88c8e9db853d");
        public readonly Guid tex_sun = Guid.Parse("0aa3e70e-5465-4c55-a9cd-630fe30f1358");
        public readonly Guid tex_moon = Guid.Parse("4524a026-16a8-4844-99db-abacb98166fe");
        public readonly Guid tex_stars = Guid.Parse("771eceb4-f004-47fe-a3ab-42438e0f023b");
        public readonly Guid tex_particle1 = Guid.Parse("54adb581-71b2-40ea-b552-b765004ec9a7");
        /// <summary>
        /// The lowercase geo_ fields are a group apart from the Geo_AvatarF_ and Geo_AvatarM_
        /// fields below; C# names are case-sensitive, so the two prefixes never name the same
        /// field.
        /// </summary>
        public readonly Guid geo_skybox = Guid.Parse("800a1769-797a-4819-b9aa-3bf589365494");
        public readonly Guid geo_sphere = Guid.Parse("179f505d-dec1-4d45-8912-905008b44d1a");
        public readonly Guid geo_cube = Guid.Parse("f164a2b2-4354-45be-85cf-ebcad9c20327");
        public readonly Guid geo_billboard = Guid.Parse("53536acf-9e00-47ff-9774-2c8477138808");
        public readonly Guid sha_terrain = Guid.Parse("1f0e38a7-e495-405f-95f6-578769c30ea7");
        public readonly Guid sha_water = Guid.Parse("8539f50d-e45b-41f1-a4f3-04f67e920d9a");
        public readonly Guid sha_model_static = Guid.Parse("a9bafc61-fb0d-49f4-b865-2bbb35fd9b4b");
        public readonly Guid sha_model_skinned = Guid.Parse("6bae9a25-f6da-4f63-be0d-6e9447d8ec26");
        /// <summary>
        /// The msh_ group is separate from the geo_ group even where the names share a shape, as
        /// with geo_cube and msh_cube or geo_sphere and msh_sphere; each such pair holds two
        /// different GUIDs.
        /// </summary>
        public readonly Guid msh_cube = Guid.Parse("95a90eaf-693b-412d-90f3-3cf57122b6df");
        public readonly Guid msh_sphere = Guid.Parse("b2ab0750-c65e-4510-af14-ecf2c1a0b542");
        public readonly Guid msh_cylinder = Guid.Parse("1221ab42-fdd1-48f5-8c9c-8aea54b30cae");
        public readonly Guid msh_pyramid = Guid.Parse("bac13ffe-ed1f-4e20-bd1e-d11682a48b1f");
        public readonly Guid msh_cone = Guid.Parse("32c9346c-abb1-4853-a48f-9dfd43d6e710");
        public readonly Guid msh_face = Guid.Parse("04df1b4b-53c6-44ba-bc9b-7ce5cc08cb82");
        /// <summary>
        /// Mod_Avatar_Female is the only Mod_ field; this class has no matching male entry, though
        /// the Geo_ parts below come in both F and M sets.
        /// </summary>
        public readonly Guid Mod_Avatar_Female = Guid.Parse("f583a68b-57ee-42e3-9b2a-004553bf956e");
        /// <summary>
        /// anim_walk, anim_run and anim_idle are stand-alone IDs; nothing in this class links them
        /// to a model or bone set.
        /// </summary>
        public readonly Guid anim_walk = Guid.Parse("5565d3d1-feb9-4be7-9ed2-8a6a2778d204");
        public readonly Guid anim_run = Guid.Parse("d70f4180-92b9-49eb-b6ca-8f00ca8a7785");
        public readonly Guid anim_idle = Guid.Parse("9df28204-326b-490a-9242-0e7a9d9fc10f");
        /// <summary>
        /// Geo_AvatarF_ and Geo_AvatarM_ have the same five members (EyeL, EyeR, Head, Lower,
        /// Upper), so code choosing a set by F or M can pick the same member from either.
        /// </summary>
        public readonly Guid Geo_AvatarF_EyeL = Guid.Parse("1237fbb6-f5ac-49ca-acb1-9b7a89042266");
        public readonly Guid Geo_AvatarF_EyeR = Guid.Parse("286cb4de-4d68-4d86-b00c-1c9758d08832");
        public readonly Guid Geo_AvatarF_Head = Guid.Parse("e532da76-1a32-483f-a236-50e5c80bce1d");
        public readonly Guid Geo_AvatarF_Lower = Guid.Parse("c890c067-2aa1-4580-8b85-bd40649b8c02");
        public readonly Guid Geo_AvatarF_Upper = Guid.Parse("27942068-6643-4a80-9603-ef2bdc010ca6");
        public readonly Guid Geo_AvatarM_EyeL = Guid.Parse("9c7ffaab-d266-4233-9193-d94e4607e588");
        public readonly Guid Geo_AvatarM_EyeR = Guid.Parse("5aff6b53-cbb4-4048-a52e-da2943398316");
        public readonly Guid Geo_AvatarM_Head = Guid.Parse("a2825685-b38f-4368-b34c-5721cb0bd433");
        public readonly Guid Geo_AvatarM_Lower = Guid.Parse("c4d67b3c-6339-4ea7-b914-f83b9d2c9d87");
        public readonly Guid Geo_AvatarM_Upper = Guid.Parse("b41a232c-79d0-4c4f-9d48-549f1e624a9c");
    }
}
