/*
 * A modifier with no data that makes a model a dynamic physics body; it writes nothing, so any two
 * compare equal, and it turns AttachUpdate on.
 */
namespace Galaxy.Common.Assets.Modifiers
{
    /// <summary>
    /// Makes the model a dynamic physics body
    /// </summary>
    public class ModSub_DynamicPhysics : ModSub_Base
    {
        public override short ModifierType { get { return (short)ModelMod_Types.DynamicPhysics; } }
        public override string Name { get { return "Dynamic Physics"; } }
        public override string Description { get { return "Makes the model a dynamic physics body"; } }
        public override bool AttachUpdate { get { return true; } }
    }
}
