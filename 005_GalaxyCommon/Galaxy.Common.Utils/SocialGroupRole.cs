/*
 * Represents a group role whose powers live in a BitArray built from a byte array. Each
 * Enum_SocialGroupPowers value indexes one bit, and GetBytes packs the bits back into four bytes.
 */
using System;
using System.Collections;

namespace Galaxy.Common.Utils
{
    public class SocialGroupRole
    {
        public Guid RoleID;
        public string Title;
        public string Description;
        public byte[] Powers;
        public uint JoinDate;
        private readonly BitArray PowerBools;

        public byte[] GetBytes
        {
            get
            {
                // The four bytes hold the 32 bits that the power enum spans. If the array given to
                // the constructor was longer than four bytes, CopyTo throws because the target is
                // too small.
                var returnBytes = new byte[sizeof(uint)];
                PowerBools.CopyTo(returnBytes, 0);
                return returnBytes;
            }
        }

        public SocialGroupRole(Guid roleID, byte[] powers)
        {
            RoleID = roleID;
            PowerBools = new BitArray(powers);
        }

        /// <summary>
        /// The enum's numeric value is the bit index. Social_SendNote = 25, for example, needs at
        /// least four bytes of powers, or the lookup throws ArgumentOutOfRangeException.
        /// </summary>
        public bool CheckPowers(Enum_SocialGroupPowers power)
        {
            return PowerBools[Convert.ToInt32(power)];
        }

        public void SetPower(Enum_SocialGroupPowers power, bool enabled)
        {
            SetPower(Convert.ToInt32(power), enabled);
        }

        public void SetPower(int power, bool enabled)
        {
            PowerBools[power] = enabled;
        }
    }
}
