/*
 * Turns command-line option text into paths, integers, addresses, byte arrays, address ranges and
 * enum values. An empty string gives 0 or an empty result for most converters, and every parse
 * failure comes back as an ArgumentException built by Invalid. The list and range converters split
 * on commas and reuse the single-value converters, so they follow the same rules for each item.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CaltaTor.FlashProgrammer.DataType;
using CaltaTor.FlashProgrammer.RFP.CLI;

namespace CaltaTor.FlashProgrammer.CommandLine
{
    /// <summary>
    /// Converts option values; an empty value gives 0 or an empty result.
    /// </summary>
    public static class ParameterConverter
    {
        /// <summary>
        /// An empty value stays empty rather than reaching GetFullPath, which rejects an empty
        /// string; any other path is made absolute against the current directory.
        /// </summary>
        public static string ToFilePath(this string value) => value.Length == 0 ? "" : Path.GetFullPath(value);

        /// <summary>
        /// Converts a decimal or "0x" hex integer.
        /// </summary>
        public static int ToInteger(this string value)
        {
            if (value.Length == 0)
                return 0;

            // Hex is accepted only with the 0x prefix: "0x1F" gives 31, while "1F" fails as
            // decimal. A hex parse into int wraps, so "0xFFFFFFFF" gives -1, and "-5" is allowed
            // only in decimal.
            var hex = value.StartsWith("0x", StringComparison.OrdinalIgnoreCase);
            return int.TryParse(hex ? value[2..] : value, hex ? NumberStyles.AllowHexSpecifier : NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var result)
                ? result : throw Invalid(value);
        }

        /// <summary>
        /// Converts a number with an optional unit: "115200", "500K", "1.5M".
        /// </summary>
        public static int ToIntegerWithUnit(this string value)
        {
            // The last character picks the scale, either case: "500k" gives 1000, so "500" times
            // 1000 is 500000. An empty value makes LastOrDefault return '\0', the scale is 1, and
            // the result is 0.
            var scale = value.ToUpperInvariant().LastOrDefault() switch { 'K' => 1000, 'M' => 1000000, _ => 1 };
            return (scale == 1 ? value : value[..^1]).ToIntegerWithFloatingPoint(scale);
        }

        /// <summary>
        /// Converts a decimal number scaled to an integer: "12.5" with 1000000 gives 12500000.
        /// </summary>
        public static int ToIntegerWithFloatingPoint(this string value, int scale)
        {
            if (value.Length == 0)
                return 0;

            // Signs, exponents and separators are rejected. The cast truncates toward zero, so
            // "1.5" at 1000 gives 1500 and "0.0005" at 1000 gives 0; a product outside int range
            // throws OverflowException from the cast.
            return decimal.TryParse(value, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var result)
                ? (int) (result * scale) : throw Invalid(value);
        }

        public static double ToDouble(this string value)
        {
            if (value.Length == 0)
                return 0;

            // Float allows a sign, surrounding whitespace and an exponent, so "1e3" gives 1000.
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var result) ? result : throw Invalid(value);
        }

        /// <summary>
        /// Converts a hex address, "0x" optional.
        /// </summary>
        public static uint ToAddress(this string value)
        {
            if (value.Length == 0)
                return 0;

            // Always read as hex, with or without 0x: "1000" gives 0x1000, which is 4096. A value
            // that does not fit in 32 bits fails.
            return uint.TryParse(TrimHex(value), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var result) ? result : throw Invalid(value);
        }

        /// <summary>
        /// Converts hex digits to bytes, "0x" optional.
        /// </summary>
        public static byte[] ToBytes(this string value)
        {
            try
            {
                // Needs an even number of digits: "0A0B" gives {0x0A, 0x0B}, "0xABC" fails, and an
                // empty value gives an empty array.
                return Convert.FromHexString(TrimHex(value));
            }
            catch (FormatException)
            {
                throw Invalid(value);
            }
        }

        /// <summary>
        /// Splits on commas only, so a space around an item makes ToAddress fail; an empty item, as
        /// in "1,,2", becomes 0.
        /// </summary>
        public static uint[] ToUIntArray(this string value) => value.Length == 0 ? [] : value.Split(',').Select(ToAddress).ToArray();

        public static int[] ToIntegerArray(this string value) => value.Length == 0 ? [] : value.Split(',').Select(ToInteger).ToArray();

        /// <summary>
        /// Converts "start,end" hex addresses to a range.
        /// </summary>
        public static AddressRange ToAddressRange(this string value)
        {
            // Exactly one pair is required: empty text gives no pair and four numbers give two,
            // and both are rejected.
            var list = value.ToAddressRangeList().ToArray();
            return list.Length == 1 ? list[0] : throw Invalid(value);
        }

        /// <summary>
        /// Converts "s1,e1,s2,e2..." hex addresses to ranges.
        /// </summary>
        public static IEnumerable<AddressRange> ToAddressRangeList(this string value)
        {
            var data = value.ToUIntArray();
            // An odd count, or a pair whose start is above its end, is rejected; "1000,1FFF" gives
            // one range of 0x1000 bytes.
            if (data.Length % 2 != 0 || Enumerable.Range(0, data.Length / 2).Any(s => data[s * 2] > data[s * 2 + 1]))
                throw Invalid(value);

            return Enumerable.Range(0, data.Length / 2).Select(s => new AddressRange(data[s * 2], data[s * 2 + 1])).ToArray();
        }

        /// <summary>
        /// Looks a word up in the parameter names, ignoring case.
        /// </summary>
        public static T ToEnum<T>(this string value, IReadOnlyDictionary<string, T> parameters)
        {
            // FirstOrDefault returns a pair with a null key when no name matches, and the pattern
            // sends that case to Invalid.
            return parameters.FirstOrDefault(s => string.Equals(s.Key, value, StringComparison.OrdinalIgnoreCase)) is { Key: not null } pair
                ? pair.Value : throw Invalid(value);
        }

        public static (string, string) ForceSplit(this string value, char separator)
        {
            var index = value.IndexOf(separator);
            // Splits at the first separator only: "a=b=c" on '=' gives ("a", "b=c"), and text with
            // no separator gives (value, "").
            return index < 0 ? (value, "") : (value[..index], value[(index + 1)..]);
        }

        private static string TrimHex(string value) => value.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? value[2..] : value;

        private static ArgumentException Invalid(string value) => new(Messages.Cli.InvalidValue(value));
    }
}
