/*
 * A modifier holding one label string, which is its whole written record, so equality compares the
 * text; SpriteBatch is its draw mode.
 */
using Galaxy.Common.Network;
using Galaxy.Common.Utils;

namespace Galaxy.Common.Assets.Modifiers
{
    /// <summary>
    /// Shows a text label above the model
    /// </summary>
    public class ModSub_HoverText : ModSub_Base
    {
        /// <summary>
        /// Starts empty rather than null, so a new modifier writes an empty string.
        /// </summary>
        public string HoverText = string.Empty;

        public override short ModifierType { get { return (short)ModelMod_Types.HoverText; } }
        public override string Name { get { return "Hover Text"; } }
        public override string Description { get { return "Shows a label above the model"; } }
        public override Enum_DrawMode DrawMode { get { return Enum_DrawMode.SpriteBatch; } }

        public override void IO_Load(Packet_Reader reader)
        {
            HoverText = reader.Read_String();
        }

        public override void IO_Write(Packet_Writer writer)
        {
            writer.Write_String(HoverText);
        }
    }
}
