/*
 * Packs three membership-change flags into bits 0 to 2 of a byte and reads them back through the
 * constructor. The remaining bits of the byte are always written as zero.
 */
namespace Galaxy.Common.Utils
{
    public struct SocialGroupFlags
    {
        public const byte JUST_JOINED = 0;
        public const byte JUST_LEFT = 1;
        public const byte JUST_REMOVED = 2;

        public bool JustJoined { get; set; }

        public bool JustLeft { get; set; }

        public bool JustRemoved { get; set; }

        /// <summary>
        /// A new byte is built from the current flags on every read.
        /// </summary>
        public byte GetFlagByte
        {
            get
            {
                byte flags = 0;
                BitMaskHelper.SetBit(ref flags, JUST_JOINED, JustJoined);
                BitMaskHelper.SetBit(ref flags, JUST_LEFT, JustLeft);
                BitMaskHelper.SetBit(ref flags, JUST_REMOVED, JustRemoved);

                return flags;
            }
        }

        public SocialGroupFlags(byte flags)
        {
            JustJoined = BitMaskHelper.GetBit(flags, JUST_JOINED);
            JustLeft = BitMaskHelper.GetBit(flags, JUST_LEFT);
            JustRemoved = BitMaskHelper.GetBit(flags, JUST_REMOVED);
        }
    }
}
