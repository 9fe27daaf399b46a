// Stand-in for MonoGame's effect compiler (mgfxc needs wine and cannot run here): writes an effect with
// hand-written GLSL in the MGFX layout (version 10, OpenGL profile) that MonoGame's Effect reads on DesktopGL,
// wrapped in the .xnb that ContentManager.Load<Effect> reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework.Graphics;

namespace Galaxy.Stubs.DefaultAssets
{
    /// <summary>
    /// One effect: its parameters, its GLSL shaders and its techniques (one pass each)
    /// </summary>
    internal class MgfxEffect
    {
        private class Parameter
        {
            internal string Name;
            internal EffectParameterClass Class;
            internal EffectParameterType Type;
            internal int Rows;
            internal int Columns;
            internal int Elements;
        }

        private class Shader
        {
            internal bool Vertex;
            internal string Code;
            internal List<string> Samplers = new List<string>();
            internal List<int> Uniforms = new List<int>();
            internal List<int> Offsets = new List<int>();
            internal int BufferSize;
            internal List<Tuple<string, VertexElementUsage, int>> Attributes = new List<Tuple<string, VertexElementUsage, int>>();
        }

        private const int Version = 10;
        private const byte ProfileOpenGL = 0;
        private static readonly byte[] Signature = Encoding.ASCII.GetBytes("MGFX");

        private readonly List<Parameter> Parameters = new List<Parameter>();
        private readonly List<Shader> Shaders = new List<Shader>();
        private readonly List<Tuple<string, int, int>> Techniques = new List<Tuple<string, int, int>>();

        internal void AddTexture(string name)
        {
            Parameters.Add(new Parameter { Name = name, Class = EffectParameterClass.Object, Type = EffectParameterType.Texture2D });
        }

        /// <summary>
        /// A float (columns 1) or a vector of 3 or 4 floats
        /// </summary>
        internal void AddVector(string name, int columns)
        {
            Parameters.Add(new Parameter { Name = name, Class = columns == 1 ? EffectParameterClass.Scalar : EffectParameterClass.Vector, Type = EffectParameterType.Single, Rows = 1, Columns = columns });
        }

        /// <summary>
        /// A 4x4 matrix, or an array of them when elements is above 0
        /// </summary>
        internal void AddMatrix(string name, int elements)
        {
            Parameters.Add(new Parameter { Name = name, Class = EffectParameterClass.Matrix, Type = EffectParameterType.Single, Rows = 4, Columns = 4, Elements = elements });
        }

        /// <summary>
        /// Adds a vertex shader; attributes are (GLSL name, usage, usage index) of each vertex element it reads
        /// </summary>
        internal int AddVertexShader(string[] uniforms, Tuple<string, VertexElementUsage, int>[] attributes, string main)
        {
            Shader shader = new Shader { Vertex = true };
            shader.Attributes.AddRange(attributes);
            return AddShader(shader, uniforms, main);
        }

        /// <summary>
        /// Adds a pixel shader; samplers are texture parameters, bound to texture units 0, 1, ... in this order
        /// </summary>
        internal int AddPixelShader(string[] uniforms, string[] samplers, string main)
        {
            Shader shader = new Shader { Vertex = false };
            shader.Samplers.AddRange(samplers);
            return AddShader(shader, uniforms, main);
        }

        internal void AddTechnique(string name, int vertexShader, int pixelShader)
        {
            Techniques.Add(Tuple.Create(name, vertexShader, pixelShader));
        }

        /// <summary>
        /// The GLSL of a shader: its uniforms packed into one vec4 array (the constant buffer MonoGame uploads by name),
        /// each parameter reachable under its own name by a #define, then the given code
        /// </summary>
        private int AddShader(Shader shader, string[] uniforms, string main)
        {
            string buffer = shader.Vertex ? "vs_uniforms_vec4" : "ps_uniforms_vec4";
            StringBuilder code = new StringBuilder();
            StringBuilder defines = new StringBuilder();
            int slot = 0;
            foreach (string name in uniforms)
            {
                int index = IndexOf(name);
                Parameter p = Parameters[index];
                shader.Uniforms.Add(index);
                shader.Offsets.Add(slot * 16);
                if (p.Class == EffectParameterClass.Matrix)
                {
                    string i = p.Elements > 0 ? "+4*(i)" : "";
                    defines.AppendFormat("#define {0}{1} mat4({2}[{3}{4}], {2}[{5}{4}], {2}[{6}{4}], {2}[{7}{4}])\n",
                        name, p.Elements > 0 ? "(i)" : "", buffer, slot, i, slot + 1, slot + 2, slot + 3);
                    slot += 4 * Math.Max(1, p.Elements);
                }
                else
                {
                    defines.AppendFormat("#define {0} {1}[{2}]{3}\n", name, buffer, slot, p.Columns == 1 ? ".x" : p.Columns == 3 ? ".xyz" : "");
                    slot++;
                }
            }
            shader.BufferSize = slot * 16;
            if (slot > 0) { code.AppendFormat("uniform vec4 {0}[{1}];\n", buffer, slot); }
            code.Append(defines);
            if (shader.Vertex) { code.Append("uniform vec4 posFixup;\n"); }
            foreach (string sampler in shader.Samplers) { code.AppendFormat("uniform sampler2D {0};\n", sampler); }
            foreach (Tuple<string, VertexElementUsage, int> attribute in shader.Attributes) { code.AppendFormat("attribute vec4 {0};\n", attribute.Item1); }
            code.Append(main);
            shader.Code = code.ToString();
            Shaders.Add(shader);
            return Shaders.Count - 1;
        }

        private int IndexOf(string name)
        {
            int index = Parameters.FindIndex(p => p.Name == name);
            if (index < 0) { throw new ArgumentException("No parameter " + name); }
            return index;
        }

        /// <summary>
        /// The effect as MGFX: header (signature, version, profile, effect key), constant buffers, shaders, parameters, techniques, signature
        /// </summary>
        internal byte[] ToMgfx()
        {
            MemoryStream body = new MemoryStream();
            using (BinaryWriter w = new BinaryWriter(body, Encoding.UTF8, true))
            {
                List<Shader> buffered = Shaders.FindAll(s => s.BufferSize > 0);
                w.Write(buffered.Count);
                foreach (Shader s in buffered)
                {
                    w.Write(s.Vertex ? "vs_uniforms_vec4" : "ps_uniforms_vec4");
                    w.Write((short)s.BufferSize);
                    w.Write(s.Uniforms.Count);
                    for (int i = 0; i < s.Uniforms.Count; i++)
                    {
                        w.Write(s.Uniforms[i]);
                        w.Write((ushort)s.Offsets[i]);
                    }
                }

                w.Write(Shaders.Count);
                foreach (Shader s in Shaders)
                {
                    byte[] code = Encoding.ASCII.GetBytes(s.Code);
                    w.Write(s.Vertex);
                    w.Write(code.Length);
                    w.Write(code);
                    w.Write((byte)s.Samplers.Count);
                    for (int i = 0; i < s.Samplers.Count; i++)
                    {
                        w.Write((byte)0); // 2D sampler
                        w.Write((byte)i); // texture unit
                        w.Write((byte)i); // sampler state slot
                        w.Write(false); // no sampler state of its own: the device's state applies
                        w.Write(s.Samplers[i]);
                        w.Write((byte)IndexOf(s.Samplers[i]));
                    }
                    w.Write((byte)(s.BufferSize > 0 ? 1 : 0));
                    if (s.BufferSize > 0) { w.Write((byte)buffered.IndexOf(s)); }
                    w.Write((byte)s.Attributes.Count);
                    foreach (Tuple<string, VertexElementUsage, int> attribute in s.Attributes)
                    {
                        w.Write(attribute.Item1);
                        w.Write((byte)attribute.Item2);
                        w.Write((byte)attribute.Item3);
                        w.Write((short)0);
                    }
                }

                w.Write(Parameters.Count);
                foreach (Parameter p in Parameters)
                {
                    WriteParameter(w, p.Class, p.Type, p.Name, p.Rows, p.Columns, p.Elements);
                }

                w.Write(Techniques.Count);
                foreach (Tuple<string, int, int> technique in Techniques)
                {
                    w.Write(technique.Item1);
                    w.Write(0); // annotations
                    w.Write(1); // passes
                    w.Write("P0");
                    w.Write(0); // annotations
                    w.Write(technique.Item2);
                    w.Write(technique.Item3);
                    w.Write(false); // blend, depth and rasterizer states: the device's apply
                    w.Write(false);
                    w.Write(false);
                }
                w.Write(Signature);
            }

            byte[] bodyBytes = body.ToArray();
            MemoryStream file = new MemoryStream();
            using (BinaryWriter w = new BinaryWriter(file))
            {
                w.Write(Signature);
                w.Write((byte)Version);
                w.Write(ProfileOpenGL);
                w.Write(EffectKey(bodyBytes)); // MonoGame caches loaded effects by this key
                w.Write(bodyBytes);
            }
            return file.ToArray();
        }

        private static void WriteParameter(BinaryWriter w, EffectParameterClass parameterClass, EffectParameterType valueType, string name, int rows, int columns, int elements)
        {
            w.Write((byte)parameterClass);
            w.Write((byte)valueType);
            w.Write(name);
            w.Write(""); // semantic
            w.Write(0); // annotations
            w.Write((byte)rows);
            w.Write((byte)columns);
            w.Write(elements);
            for (int i = 0; i < elements; i++)
            {
                WriteParameter(w, parameterClass, valueType, "", rows, columns, 0);
            }
            w.Write(0); // structure members
            if (elements == 0 && valueType == EffectParameterType.Single)
            {
                for (int i = 0; i < rows * columns; i++) { w.Write(0f); }
            }
        }

        private static int EffectKey(byte[] data)
        {
            uint hash = 2166136261;
            foreach (byte b in data) { hash = (hash ^ b) * 16777619; }
            return unchecked((int)hash);
        }

        /// <summary>
        /// The effect in an uncompressed DesktopGL .xnb: header, the one type reader (EffectReader), then the MGFX bytes with their length
        /// </summary>
        internal byte[] ToXnb()
        {
            byte[] mgfx = ToMgfx();
            MemoryStream content = new MemoryStream();
            using (BinaryWriter w = new BinaryWriter(content))
            {
                w.Write((byte)1); // type readers
                w.Write("Microsoft.Xna.Framework.Content.EffectReader");
                w.Write(0); // reader version
                w.Write((byte)0); // shared resources
                w.Write((byte)1); // the object's type reader (1-based)
                w.Write(mgfx.Length);
                w.Write(mgfx);
            }
            byte[] contentBytes = content.ToArray();
            MemoryStream file = new MemoryStream();
            using (BinaryWriter w = new BinaryWriter(file))
            {
                w.Write(Encoding.ASCII.GetBytes("XNBd"));
                w.Write((byte)5); // XNB format version
                w.Write((byte)0); // flags: Reach, not compressed
                w.Write(10 + contentBytes.Length);
                w.Write(contentBytes);
            }
            return file.ToArray();
        }
    }
}
