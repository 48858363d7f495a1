/*
 * Converts 32-bit values to four bytes each in a chosen byte order; the sequence overload joins
 * them.
 */
using System.Collections.Generic;
using System.Linq;

namespace CaltaTor.FlashProgrammer.DataType
{
    /// <summary>
    /// Provides conversions of 32-bit values to bytes.
    /// </summary>
    public static class RfpConvert
    {
        public static byte[] UIntToByte(uint value, bool bigEndian)
        {
            // Least significant byte first, e.g. 0x12345678 gives 78 56 34 12; big-endian reverses
            // this.
            byte[] data = [(byte) value, (byte) (value >> 8), (byte) (value >> 16), (byte) (value >> 24)];
            return bigEndian ? data.Reverse().ToArray() : data;
        }

        public static byte[] UIntToByte(this IEnumerable<uint> values, bool bigEndian)
        {
            return values.SelectMany(s => UIntToByte(s, bigEndian)).ToArray();
        }
    }
}
