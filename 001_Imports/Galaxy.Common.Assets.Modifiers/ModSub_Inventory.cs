/*
 * A modifier with no data that gives a model an inventory; it writes nothing, so any two compare
 * equal.
 */
namespace Galaxy.Common.Assets.Modifiers
{
    /// <summary>
    /// Makes the model hold an inventory
    /// </summary>
    public class ModSub_Inventory : ModSub_Base
    {
        public override short ModifierType { get { return (short)ModelMod_Types.ModelInventory; } }
        public override string Name { get { return "Inventory"; } }
        public override string Description { get { return "Makes the model hold an inventory"; } }
    }
}
