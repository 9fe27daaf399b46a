/*
 * Defines a 64-byte vertex layout for XNA Framework vertex buffers: position, normal and UV, plus
 * two four-weight blocks exposed to shaders as texture coordinates 1 and 2.
 */
namespace Galaxy.Viewer.Scene
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Galaxy.Common.Utils;

    /// <summary>
    /// VertexMultitextured is a vertex format that includes two channels of 
    /// texture weights, so that Vertex Shaders can blend between textures.
    /// </summary>
    public struct VertexMultitextured : IVertexType
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Vector2 TextureCoordinate;
        public Vector4 TexWeights1;
        public Vector4 TexWeights2;

        /// <summary>
        /// Sixteen floats of four bytes each (3+3+2+4+4) give 64 bytes. This matches the last
        /// element's offset of 48 plus its 16 bytes.
        /// </summary>
        public static int SizeInBytes = (3 + 3 + 2 + 4 + 4) * 4;

        /// <summary>
        /// Offsets follow the field order (0, 12, 24, 32 and 48 bytes), so reordering the fields
        /// requires changing these.
        /// </summary>
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(
            new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
            new VertexElement(sizeof(float) * 3, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
            new VertexElement(sizeof(float) * 6, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
            new VertexElement(sizeof(float) * 8, VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 1),
            new VertexElement(sizeof(float) * 12, VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 2));

        VertexDeclaration IVertexType.VertexDeclaration => VertexDeclaration;
    }
}
