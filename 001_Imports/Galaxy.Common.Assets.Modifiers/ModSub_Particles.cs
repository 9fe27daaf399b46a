/*
 * A modifier with no data for a particle effect around the model; any two compare equal, and
 * unlike the defaults it asks for AttachUpdate and the Standard draw mode.
 */
using Galaxy.Common.Utils;

namespace Galaxy.Common.Assets.Modifiers
{
    /// <summary>
    /// Shows a particle effect around the model
    /// </summary>
    public class ModSub_Particles : ModSub_Base
    {
        public override short ModifierType { get { return (short)ModelMod_Types.ParticleEffect; } }
        public override string Name { get { return "Particles"; } }
        public override string Description { get { return "Shows a particle effect around the model"; } }
        public override bool AttachUpdate { get { return true; } }
        public override Enum_DrawMode DrawMode { get { return Enum_DrawMode.Standard; } }
    }
}
