using Galaxy.Common.Network;
using Galaxy.Common.Utils;
using Microsoft.Xna.Framework;

namespace Galaxy.Common.Assets.Modifiers
{
    /// <summary>
    /// Attaches the model to an avatar attach point with an offset, rotation and scale
    /// </summary>
    public class ModSub_AvatarAttach : ModSub_Base
    {
        // the model edit window offers no choice of point, so a new modifier holds the right hand (point 0 detaches)
        public byte AttachPoint = (byte)Enum_AttachPoint.R_Hand;
        public Vector3 AttachOffset = Vector3.Zero;
        public Vector3 AttachRotation = Vector3.Zero;
        public Vector3 AttachScale = Vector3.One;

        public override short ModifierType { get { return (short)ModelMod_Types.AvatarAttach; } }
        public override string Name { get { return "Avatar Attach"; } }
        public override string Description { get { return "Attaches the model to the avatar at a chosen point"; } }

        public override void IO_Load(Packet_Reader reader)
        {
            AttachPoint = reader.Read_Byte();
            AttachOffset = reader.Read_Vector3();
            AttachRotation = reader.Read_Vector3();
            AttachScale = reader.Read_Vector3();
        }

        public override void IO_Write(Packet_Writer writer)
        {
            writer.Write_Byte(AttachPoint);
            writer.Write_Vector3(AttachOffset);
            writer.Write_Vector3(AttachRotation);
            writer.Write_Vector3(AttachScale);
        }
    }
}
