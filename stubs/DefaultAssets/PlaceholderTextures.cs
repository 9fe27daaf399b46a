// Stand-in: the blank placeholder textures of the default asset set, plain colour PNGs built into XNB files by the
// MonoGame content pipeline.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using Galaxy.Common.Assets.Imports;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Graphics;
using MonoGame.Framework.Content.Pipeline.Builder;

namespace Galaxy.Stubs.DefaultAssets
{
    internal static class PlaceholderTextures
    {
        private const int Size = 64;

        /// <summary>
        /// Writes a plain colour texture as folder/name.xnb, built with the importer, processor and settings of the
        /// viewer's texture import (ImportTexture)
        /// </summary>
        internal static void Build(string folder, string name, Color colour)
        {
            string workDir = Path.Combine(Path.GetTempPath(), "galaxy-default-assets-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(workDir);
            try
            {
                string pngPath = Path.Combine(workDir, name + ".png");
                File.WriteAllBytes(pngPath, Png(Size, Size, colour));

                OpaqueDataDictionary parameters = new OpaqueDataDictionary()
                {
                    { "ColorKeyColor", "0, 0, 0, 0" },
                    { "ColorKeyEnabled", "False" },
                    { "GenerateMipmaps", "True" },
                    { "MakeSquare", "False" },
                    { "PremultiplyAlpha", "True" },
                    { "ResizeToPowerOfTwo", "False" },
                    { "TextureFormat", ImportTexture.DefaultTextureFormat }
                };
                PipelineManager pipeline = new PipelineManager(workDir, Path.GetFullPath(folder), workDir)
                {
                    Platform = TargetPlatform.DesktopGL,
                    Profile = GraphicsProfile.HiDef,
                    RethrowExceptions = true
                };
                pipeline.BuildContent(pngPath, Path.Combine(Path.GetFullPath(folder), name + ".xnb"), "TextureImporter", "TextureProcessor", parameters);
            }
            finally
            {
                Directory.Delete(workDir, true);
            }
        }

        /// <summary>
        /// An RGBA PNG of one colour
        /// </summary>
        private static byte[] Png(int width, int height, Color colour)
        {
            byte[] raw = new byte[height * (1 + width * 4)];
            for (int y = 0; y < height; y++)
            {
                int row = y * (1 + width * 4);     // filter byte 0, then the pixels
                for (int x = 0; x < width; x++)
                {
                    raw[row + 1 + x * 4] = colour.R;
                    raw[row + 2 + x * 4] = colour.G;
                    raw[row + 3 + x * 4] = colour.B;
                    raw[row + 4 + x * 4] = colour.A;
                }
            }
            MemoryStream zlib = new MemoryStream();
            using (ZLibStream compressor = new ZLibStream(zlib, CompressionLevel.Optimal, true))
            {
                compressor.Write(raw, 0, raw.Length);
            }

            byte[] header = new byte[13];
            WriteBigEndian(header, 0, (uint)width);
            WriteBigEndian(header, 4, (uint)height);
            header[8] = 8;      // bits per channel
            header[9] = 6;      // RGBA

            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", zlib.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void WriteChunk(Stream stream, string type, byte[] data)
        {
            byte[] chunk = new byte[12 + data.Length];
            WriteBigEndian(chunk, 0, (uint)data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, chunk, 4);
            Array.Copy(data, 0, chunk, 8, data.Length);
            WriteBigEndian(chunk, 8 + data.Length, Crc32(chunk, 4, 4 + data.Length));
            stream.Write(chunk, 0, chunk.Length);
        }

        private static void WriteBigEndian(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        private static uint Crc32(byte[] data, int offset, int count)
        {
            uint crc = 0xFFFFFFFF;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            return ~crc;
        }
    }
}
