using Microsoft.Xna.Framework;

namespace Galaxy.Common.Assets
{
    /// <summary>
    /// A part of a model mesh: indices into the model's geometry and material tables, and its UV placement
    /// </summary>
    public class SubAsset_ModelMeshPart
    {
        public int PartIndex;
        public int GeometryIndex;
        public int MaterialIndex;
        public Vector2 UV_Offset = Vector2.Zero;
        public Vector2 UV_Scale = Vector2.One;

        public SubAsset_ModelMeshPart(int partIndex)
        {
            PartIndex = partIndex;
        }

        public static SubAsset_ModelMeshPart Clone(SubAsset_ModelMeshPart source)
        {
            return (SubAsset_ModelMeshPart)source.MemberwiseClone();
        }
    }
}
