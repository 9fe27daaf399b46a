/*
 * Describes a skinned vertex to the graphics device: the same first three elements as the standard
 * vertex, then bone indices and bone weights, laid out in one 52-byte vertex.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace Galaxy.Common.Assets
{
    /// <summary>
    /// Vertex of a skinned mesh: the standard vertex plus four bone indices and their weights
    /// </summary>
    public struct VertexSkinned : IGalaxyVertex
    {
        public Vector3 Position { get; set; }
        public Vector3 Normal { get; set; }
        public Vector2 TextureCoordinate { get; set; }
        public Byte4 BlendIndices { get; set; }
        public Vector4 BlendWeight { get; set; }

        /// <summary>
        /// Offsets are given by hand: Position 0–11, Normal 12–23, texture coordinate 24–31, four
        /// index bytes 32–35, four weight floats 36–51. Changing an element's format means moving
        /// every offset after it.
        /// </summary>
        public static readonly VertexDeclaration VDeclaration = new VertexDeclaration(
            new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
            new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
            new VertexElement(24, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
            new VertexElement(32, VertexElementFormat.Byte4, VertexElementUsage.BlendIndices, 0),
            new VertexElement(36, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 0));

        VertexDeclaration IVertexType.VertexDeclaration
        {
            get { return VDeclaration; }
        }
    }
}
