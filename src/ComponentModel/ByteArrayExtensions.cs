using System.Linq;

namespace CaltaTor.FlashProgrammer.ComponentModel
{
    /// <summary>
    /// Provides extension methods for byte arrays.
    /// </summary>
    public static class ByteArrayExtensions
    {
        /// <summary>
        /// Pads an array in front with a value up to a length.
        /// </summary>
        public static byte[] PadLeft(this byte[] data, int length, byte value)
        {
            return data.Length >= length ? data : Enumerable.Repeat(value, length - data.Length).Concat(data).ToArray();
        }
    }
}
