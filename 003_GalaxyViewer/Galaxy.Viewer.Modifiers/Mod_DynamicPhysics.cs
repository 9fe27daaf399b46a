using Galaxy.Common.Assets.Modifiers;
using Galaxy.Common.Utils;
using Galaxy.Viewer.Building;
using Galaxy.Viewer.Mesh;

namespace Galaxy.Viewer.Modifiers
{
    /// <summary>
    /// Makes the model a dynamic physics body while applied, a static one again when removed
    /// </summary>
    internal class Mod_DynamicPhysics : Mod_Base
    {
        internal Mod_DynamicPhysics(BaseModel model, ISubAssetModelMod modifier) : base(model, modifier)
        {
        }

        internal override void Apply()
        {
            SetDynamic(true);
        }

        internal override void Remove()
        {
            SetDynamic(false);
        }

        private void SetDynamic(bool dynamic)
        {
            Model.PhysicsDynamic = dynamic;

            // A model already in its zone's physics is added again as the other kind of body; one still loading is added later as it is
            if (Model is WorldModel wrlModel && wrlModel.DrawIndex_Model > 0 && wrlModel.DrawMode == Enum_DrawMode.Standard)
                wrlModel.mBuildZone.Physics.UpdatePhysicsModel(wrlModel);
        }
    }
}
