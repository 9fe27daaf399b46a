using Galaxy.Common.Assets.Modifiers;
using Galaxy.Viewer.Mesh;

namespace Galaxy.Viewer.Modifiers
{
    /// <summary>
    /// Marks the model as wearable: the avatar manager reads the attach point, offset, rotation and scale from the
    /// modifier data when the item is attached from the inventory; in the world the model itself is unchanged
    /// </summary>
    internal class Mod_AvatarAttach : Mod_Base
    {
        internal Mod_AvatarAttach(BaseModel model, ISubAssetModelMod modifier) : base(model, modifier)
        {
        }
    }
}
