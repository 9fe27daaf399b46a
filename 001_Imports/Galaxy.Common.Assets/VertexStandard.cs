/*
 * Describes a static vertex to the graphics device as position, normal and texture coordinate in
 * one 32-byte vertex, the same opening layout the skinned vertex uses.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Galaxy.Common.Assets
{
    /// <summary>
    /// Vertex of a static mesh: position, normal and texture coordinate
    /// </summary>
    public struct VertexStandard : IGalaxyVertex
    {
        public Vector3 Position { get; set; }
        public Vector3 Normal { get; set; }
        public Vector2 TextureCoordinate { get; set; }

        public static readonly VertexDeclaration VDeclaration = new VertexDeclaration(
            new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
            new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
            new VertexElement(24, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0));

        /// <summary>
        /// Every vertex returns the one shared static declaration, so no declaration is built per
        /// vertex.
        /// </summary>
        VertexDeclaration IVertexType.VertexDeclaration
        {
            get { return VDeclaration; }
        }
    }
}
