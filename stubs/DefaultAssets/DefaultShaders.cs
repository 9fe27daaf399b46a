// Stand-in for the effect compiler and the maker's shaders: the four default effects (sha_model_static,
// sha_model_skinned, sha_terrain, sha_water) written as MonoGame DesktopGL effects with plain GLSL inside,
// with exactly the parameters and techniques the viewer looks up (names, types, technique order).
using System;
using System.Collections.Generic;
using System.IO;
using Galaxy.Common.Assets;
using Galaxy.Common.IO;
using Microsoft.Xna.Framework.Graphics;

namespace Galaxy.Stubs.DefaultAssets
{
    public static class DefaultShaders
    {
        /// <summary>
        /// Bones a skinned mesh part may use (as MonoGame's SkinnedEffect)
        /// </summary>
        public const int MaxBones = 72;

        // MonoGame's vertex shader convention: flip y into render targets, half-pixel offset, depth 0..1 to -1..1
        private const string PositionFixup =
            "    gl_Position.y = gl_Position.y * posFixup.y;\n" +
            "    gl_Position.xy += posFixup.zw * gl_Position.ww;\n" +
            "    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;\n";

        private const string ModelVaryings = "varying vec4 vTexCoord0;\nvarying vec4 vNormal;\n";

        private const string ModelLit =
            "vec3 lit() {\n" +
            "    vec4 colour = texture2D(xTexture, vTexCoord0.xy);\n" +
            "    float diffuse = max(dot(normalize(vNormal.xyz), normalize(DiffuseDirection)), 0.0);\n" +
            "    return colour.rgb * (AmbientIn.rgb + DiffuseIn.rgb * diffuse);\n" +
            "}\n";

        private const string TerrainVaryings = "varying vec4 vTexCoord0;\nvarying vec4 vNormal;\nvarying vec4 vWeights1;\nvarying vec4 vWeights2;\n";

        private const string TerrainLight = "clamp(dot(normalize(vNormal.xyz), normalize(-xLightDirection)) + xAmbient, 0.0, 1.0)";

        public static void Write(string folder)
        {
            DefaultAssetIDs ids = new DefaultAssetIDs();
            WriteEffect(folder, ids.sha_model_static, Model(false));
            WriteEffect(folder, ids.sha_model_skinned, Model(true));
            WriteEffect(folder, ids.sha_terrain, Terrain(false));
            WriteEffect(folder, ids.sha_water, Terrain(true));
        }

        private static void WriteEffect(string folder, Guid id, MgfxEffect effect)
        {
            byte[] xnb = effect.ToXnb();
            File.WriteAllBytes(Path.Combine(folder, id.ToString("N") + ".xnb"), xnb);
            Asset_Shader asset = new Asset_Shader(id) { GetFileFormatVersion = Asset_Shader.CurrentFormat, GetSize = xnb.Length };
            new IO_AssetMeta().Write_Meta(Path.Combine(folder, id.ToString("N") + ".met"), asset);
        }

        /// <summary>
        /// Model effect (BaseEffect): technique 0 textured and lit, 1 the hover-map colour, 2 the selected-triangle highlight
        /// </summary>
        private static MgfxEffect Model(bool skinned)
        {
            MgfxEffect effect = new MgfxEffect();
            effect.AddTexture("xTexture");
            effect.AddMatrix("World", 0);
            effect.AddMatrix("WorldInverse", 0);
            effect.AddMatrix("View", 0);
            effect.AddMatrix("Projection", 0);
            if (skinned) { effect.AddMatrix("Bones", MaxBones); }
            effect.AddVector("HoverMapData", 4);
            effect.AddVector("AmbientIn", 4);
            effect.AddVector("DiffuseIn", 4);
            effect.AddVector("SpecularIn", 4);
            effect.AddVector("DiffuseDirection", 3);

            string skin = skinned
                ? "    mat4 skin = Bones(int(vs_v3.x + 0.5)) * vs_v4.x + Bones(int(vs_v3.y + 0.5)) * vs_v4.y\n" +
                  "        + Bones(int(vs_v3.z + 0.5)) * vs_v4.z + Bones(int(vs_v3.w + 0.5)) * vs_v4.w;\n" +
                  "    position = position * skin;\n" +
                  "    normal = normal * skin;\n"
                : "";
            List<string> matrices = new List<string> { "World", "WorldInverse", "View", "Projection" };
            List<Tuple<string, VertexElementUsage, int>> attributes = new List<Tuple<string, VertexElementUsage, int>> {
                Attribute("vs_v0", VertexElementUsage.Position, 0), Attribute("vs_v1", VertexElementUsage.Normal, 0), Attribute("vs_v2", VertexElementUsage.TextureCoordinate, 0) };
            if (skinned)
            {
                matrices.Add("Bones");
                attributes.Add(Attribute("vs_v3", VertexElementUsage.BlendIndices, 0));
                attributes.Add(Attribute("vs_v4", VertexElementUsage.BlendWeight, 0));
            }
            int vs = effect.AddVertexShader(matrices.ToArray(), attributes.ToArray(),
                ModelVaryings +
                "void main() {\n" +
                "    vec4 position = vs_v0;\n" +
                "    vec4 normal = vec4(vs_v1.xyz, 0.0);\n" +
                skin +
                "    gl_Position = position * World * View * Projection;\n" +
                "    vNormal = normal * WorldInverse;\n" +
                "    vTexCoord0 = vs_v2;\n" +
                PositionFixup +
                "}\n");

            string[] lighting = { "AmbientIn", "DiffuseIn", "DiffuseDirection", "HoverMapData" };
            int psLit = effect.AddPixelShader(lighting, new[] { "xTexture" },
                ModelVaryings + ModelLit +
                "void main() {\n" +
                "    gl_FragColor = vec4(lit(), texture2D(xTexture, vTexCoord0.xy).a);\n" +
                "}\n");
            int psHover = effect.AddPixelShader(new[] { "HoverMapData" }, new string[0],
                "void main() {\n" +
                "    gl_FragColor = HoverMapData;\n" +
                "}\n");
            int psSelected = effect.AddPixelShader(lighting, new[] { "xTexture" },
                ModelVaryings + ModelLit +
                "void main() {\n" +
                "    gl_FragColor = vec4(mix(lit(), HoverMapData.rgb, 0.5), 1.0);\n" +
                "}\n");

            effect.AddTechnique("Alpha", vs, psLit);
            effect.AddTechnique("HoverMap", vs, psHover);
            effect.AddTechnique("SelTriangle", vs, psSelected);
            return effect;
        }

        /// <summary>
        /// Terrain effect ("MultiTextured"): five textures blended by the vertex weights, lit by the light direction plus ambient;
        /// the water effect is the same with the one water texture
        /// </summary>
        private static MgfxEffect Terrain(bool water)
        {
            MgfxEffect effect = new MgfxEffect();
            effect.AddTexture("xTexture0");
            if (!water)
            {
                effect.AddTexture("xTexture1");
                effect.AddTexture("xTexture2");
                effect.AddTexture("xTexture3");
                effect.AddTexture("xTexture4");
                effect.AddTexture("xTexDetail");
            }
            effect.AddVector("xAmbient", 1);
            effect.AddVector("xLightDirection", 3);
            effect.AddMatrix("xWorld", 0);
            effect.AddMatrix("xView", 0);
            effect.AddMatrix("xProjection", 0);

            int vs = effect.AddVertexShader(new[] { "xWorld", "xView", "xProjection" },
                new[] { Attribute("vs_v0", VertexElementUsage.Position, 0), Attribute("vs_v1", VertexElementUsage.Normal, 0), Attribute("vs_v2", VertexElementUsage.TextureCoordinate, 0),
                        Attribute("vs_v3", VertexElementUsage.TextureCoordinate, 1), Attribute("vs_v4", VertexElementUsage.TextureCoordinate, 2) },
                TerrainVaryings +
                "void main() {\n" +
                "    gl_Position = vs_v0 * xWorld * xView * xProjection;\n" +
                "    vNormal = vec4(vs_v1.xyz, 0.0) * xWorld;\n" +
                "    vTexCoord0 = vs_v2;\n" +
                "    vWeights1 = vs_v3;\n" +
                "    vWeights2 = vs_v4;\n" +
                PositionFixup +
                "}\n");

            int ps = water
                ? effect.AddPixelShader(new[] { "xAmbient", "xLightDirection" }, new[] { "xTexture0" },
                    TerrainVaryings +
                    "void main() {\n" +
                    "    vec4 colour = texture2D(xTexture0, vTexCoord0.xy);\n" +
                    "    gl_FragColor = vec4(colour.rgb * " + TerrainLight + ", colour.a);\n" +
                    "}\n")
                : effect.AddPixelShader(new[] { "xAmbient", "xLightDirection" }, new[] { "xTexture0", "xTexture1", "xTexture2", "xTexture3", "xTexture4" },
                    TerrainVaryings +
                    "void main() {\n" +
                    "    vec2 uv = vTexCoord0.xy;\n" +
                    "    vec4 colour = texture2D(xTexture0, uv) * vWeights1.x + texture2D(xTexture1, uv) * vWeights1.y\n" +
                    "        + texture2D(xTexture2, uv) * vWeights1.z + texture2D(xTexture3, uv) * vWeights1.w\n" +
                    "        + texture2D(xTexture4, uv) * vWeights2.x;\n" +
                    "    gl_FragColor = vec4(colour.rgb * " + TerrainLight + ", colour.a);\n" +
                    "}\n");

            effect.AddTechnique("MultiTextured", vs, ps);
            return effect;
        }

        private static Tuple<string, VertexElementUsage, int> Attribute(string name, VertexElementUsage usage, int index)
        {
            return Tuple.Create(name, usage, index);
        }
    }
}
