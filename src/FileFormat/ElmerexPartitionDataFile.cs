/*
 * Reads five integer boundaries from a text file of name=value lines into the properties. The
 * lines are first collected into a case-insensitive table, and then each property is read from it
 * in turn.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace CaltaTor.FlashProgrammer.FileFormat
{
    /// <summary>
    /// Reads a partition data file: "Name=value" lines (decimal or 0x hex) with the boundaries of the secure areas.
    /// </summary>
    public class ElmerexPartitionDataFile
    {
        public int CodeFlashSecure { get; private set; }

        public int CodeFlashCallable { get; private set; }

        public int DataFlashSecure { get; private set; }

        public int SramSecure { get; private set; }

        public int SramCallable { get; private set; }

        /// <summary>
        /// Loads the file; a missing name or a bad value is a <see cref="FileFormatException"/>.
        /// </summary>
        public void LoadFile(string path)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Lines without '=' are ignored. The split is at the first '=', so a value may contain
            // more of them, and a later line with the same name overwrites an earlier one.
            foreach (var line in File.ReadLines(path).Where(s => s.Contains('=')))
            {
                var index = line.IndexOf('=');
                values[line[..index].Trim()] = line[(index + 1)..].Trim();
            }

            int Read(string name)
            {
                if (!values.TryGetValue(name, out var text))
                    throw new FileFormatException($"{name} is missing");

                var hex = text.StartsWith("0x", StringComparison.OrdinalIgnoreCase);
                // Text after "0x" is parsed as hex; anything else must be plain decimal digits
                // with no sign, e.g. "0x8000" and "32768" both give 32768.
                if (!int.TryParse(hex ? text[2..] : text, hex ? NumberStyles.AllowHexSpecifier : NumberStyles.None, CultureInfo.InvariantCulture, out var value))
                    throw new FileFormatException($"{name} has an invalid value: {text}");

                return value;
            }

            // Properties are set one at a time, so a failure on a later name leaves the earlier
            // ones already updated.
            CodeFlashSecure = Read(nameof(CodeFlashSecure));
            CodeFlashCallable = Read(nameof(CodeFlashCallable));
            DataFlashSecure = Read(nameof(DataFlashSecure));
            SramSecure = Read(nameof(SramSecure));
            SramCallable = Read(nameof(SramCallable));
        }
    }
}
