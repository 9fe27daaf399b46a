using Microsoft.Xna.Framework;

namespace Galaxy.Common.Assets
{
    /// <summary>
    /// A bone of a model asset: its bind transform relative to its parent (-1 for the root)
    /// </summary>
    public class SubAsset_ModelBone
    {
        public short bone_index;
        public string bone_name;
        public Matrix bone_bind;
        public short bone_parent;

        public static SubAsset_ModelBone Clone(SubAsset_ModelBone source)
        {
            return (SubAsset_ModelBone)source.MemberwiseClone();
        }
    }
}
