using System.Collections.Generic;
using System.Linq;
using CaltaTor.FlashProgrammer.Api;
using CaltaTor.FlashProgrammer.DataType;

namespace CaltaTor.FlashProgrammer.RFP.CLI
{
    /// <summary>
    /// Provides the messages of the program.
    /// </summary>
    internal static class Messages
    {
        public static string LoadFileError(string path) => $"Failed to load file: {path.DP()}";

        public static string NotSupportFunction(string name) => $"Not supported: {name}";

        public static string ImageFileWithUnusedOption(string name) => $"Option -{name} cannot be used with an image file";

        /// <summary>
        /// Gets "[area name] start - end" for a range, named after the area that holds it.
        /// </summary>
        public static string RangeLogMessage(this Flash flash, AreaType area, AddressRange range)
        {
            var name = flash.Device.Memory.FindArea(range.Start)?.Name;
            return $"[{name ?? area.DisplayName()}] {range.Start:X8} - {range.End:X8}";
        }

        public static string RangeLogMessage(this Flash flash, AddressRange range) => RangeLogMessage(flash, AreaType.All, range);

        public static string RangeLogMessage(this Flash flash, AreaType area)
        {
            return $"[{flash.Device.Memory.Areas.FirstOrDefault(s => s.Type == area)?.Name ?? area.DisplayName()}]";
        }

        public static string RangeLogMessage(this Flash flash, OptionDataType option) => $"[{option.DisplayName()}]";

        public static string RangeLogMessage(this Flash flash, ProtectFlags flags) => $"[Protection Flags] {flags}";

        /// <summary>
        /// Provides the messages of the command-line checks.
        /// </summary>
        internal static class Cli
        {
            public static string InvalidValue(string value) => $"Invalid value: {value}";

            public static string RequiredOption(string name) => $"Option required: -{name}";

            public static string InvalidSize(string value) => $"Invalid size: {value}";

            public static string InvalidDataSize(string value) => $"Invalid data size: {value}";

            /// <summary>
            /// Gets the message for an action that must be given alone; an option name is shown with its leading '-'.
            /// </summary>
            public static string InvalidCombinedOption(string name)
            {
                return $"{(name.Any(char.IsUpper) ? name : "-" + name)} cannot be combined with other actions";
            }

            public static string EnumName<T>(IReadOnlyDictionary<string, T> parameters, T value)
            {
                return parameters.First(s => EqualityComparer<T>.Default.Equals(s.Value, value)).Key;
            }
        }
    }
}
