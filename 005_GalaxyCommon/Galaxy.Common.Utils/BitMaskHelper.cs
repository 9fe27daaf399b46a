/*
 * Sets, clears or reads one bit of a byte through the mask 1 << pos; position 0 is the lowest bit.
 */
namespace Galaxy.Common.Utils;

public static class BitMaskHelper
{
    public static void SetBit(ref byte aByte, byte pos, bool value)
    {
        if (value)
            aByte = (byte)(aByte | (1 << pos));
        else
            aByte = (byte)(aByte & ~(1 << pos));
    }

    public static bool GetBit(byte aByte, byte pos)
    {
        return (aByte & (1 << pos)) != 0;
    }
}
