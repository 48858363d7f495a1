using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;

namespace CaltaTor.FlashProgrammer
{
    /// <summary>
    /// Provides small extension methods used throughout the program.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Gets the description of an enum member, else its name.
        /// </summary>
        public static string DisplayName(this Enum value)
        {
            var name = value.ToString();
            return value.GetType().GetField(name)?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? name;
        }

        public static bool IsNullOrWhiteSpace(this string? value) => string.IsNullOrWhiteSpace(value);

        public static bool Empty<T>(this IEnumerable<T> source) => !source.Any();

        public static void AddOrUpdate<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value) => dictionary[key] = value;

        public static bool IsInRange(this int value, int min, int max) => min <= value && value <= max;

        public static string ToYesNoString(this bool value) => value ? "Yes" : "No";

        /// <summary>
        /// Formats a byte size with the largest unit that divides it ("8 KB", "64 Bytes").
        /// </summary>
        public static string ToByteSizeWithUnit(this uint size)
        {
            if (size != 0 && size % 1024 == 0)
                return $"{size / 1024} KB";
            return $"{size} Bytes";
        }

        /// <summary>
        /// Gets a path for display: relative to the current folder when under it.
        /// </summary>
        public static string DP(this string path)
        {
            var relative = Path.GetRelativePath(Environment.CurrentDirectory, path);
            return relative.StartsWith("..") || Path.IsPathRooted(relative) ? path : relative;
        }
    }
}
