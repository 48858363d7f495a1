/*
 * Turns the argument array into per-option value lists and builds the usage text from the same
 * option definitions. Options are declared on MainCategory through chained CommandLineOption
 * calls, and help, version and global names are added separately. All of this must be set up
 * before Parse, which checks each argument against those lists and stores its values under the
 * option's main name. After Parse, the Specified and Read methods query the stored values, while
 * GetHelpText reads only the definitions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CaltaTor.FlashProgrammer.RFP.CLI;

namespace CaltaTor.FlashProgrammer.CommandLine
{
    /// <summary>
    /// Parses command-line options written "-name" and produces their help text.
    /// </summary>
    public class CommandLineParser
    {
        // Field
        // =====

        #region Private fields

        private readonly List<string> _helpOptions = new();

        private readonly List<string> _versionOptions = new();

        /// <summary>
        /// Flags that take no value: they skip the option lookup and the repeat check, and are
        /// stored under the name as written.
        /// </summary>
        private readonly List<string> _globalOptions = new();

        /// <summary>
        /// Maps an option's main name, or a global option's name, to one array per occurrence
        /// holding that occurrence's values in order.
        /// </summary>
        private readonly Dictionary<string, List<string[]>> _values = new();

        #endregion

        // Property
        // ========

        #region Public properties

        public string Title { get; set; } = "";

        public string Version { get; set; } = "";

        public CommandLineCategory MainCategory { get; } = new();

        public bool IsHelpRequested { get; private set; }

        public bool IsVersionRequested { get; private set; }

        #endregion

        // Method
        // ======

        #region Public methods

        public void AddHelpOptions(IEnumerable<string> names) => _helpOptions.AddRange(names);

        public void AddVersionOptions(IEnumerable<string> names) => _versionOptions.AddRange(names);

        public void AddGlobalOptions(IEnumerable<string> names) => _globalOptions.AddRange(names);

        /// <summary>
        /// Parses the arguments; an unknown option, a missing value, a repeated or an exclusive option is an <see cref="ArgumentException"/>.
        /// </summary>
        public void Parse(string[] args)
        {
            // Only stored values are cleared; the help and version flags keep their state from an
            // earlier Parse.
            _values.Clear();
            for (var i = 0; i < args.Length; i++)
            {
                var arg = args[i];
                // A lone "-" is not an option; a bare argument gets the name "", so the lookup
                // below finds it only through an option named or aliased "".
                var isOption = arg.Length > 1 && arg[0] == '-';
                var name = isOption ? arg[1..] : "";
                if (_helpOptions.Contains(name))
                {
                    IsHelpRequested = true;
                    continue;
                }

                if (_versionOptions.Contains(name))
                {
                    IsVersionRequested = true;
                    continue;
                }

                if (_globalOptions.Contains(name))
                {
                    _values[name] = [[]];
                    continue;
                }

                var option = MainCategory.Find(name) ?? throw new ArgumentException(isOption ? $"Unknown option: {arg}" : $"Unknown argument: {arg}");
                if (!isOption)
                {
                    // Steps back so the bare argument itself becomes the first value; e.g. args
                    // ["a.hex"] with one parameter: i goes 0 → -1, the values are args[0..1], and
                    // i ends at 0.
                    i--;
                }

                // Fails when fewer than Params.Count arguments follow, or when one of them looks
                // like an option ('-' plus more characters); e.g. ["-x"] with one parameter gives
                // 0 + 1 >= 1.
                if (i + option.Params.Count >= args.Length || args.Skip(i + 1).Take(option.Params.Count).Any(s => s.Length > 1 && s[0] == '-'))
                {
                    throw new ArgumentException($"Missing value of option: -{option.Name}");
                }

                var list = _values.TryGetValue(option.Name, out var found) ? found : _values[option.Name] = new();
                // Values are keyed by the main name, so repeating the option under an alias also
                // counts as a repeat.
                if (list.Any() && !option.IsMultiple)
                {
                    throw new ArgumentException($"Option specified more than once: -{option.Name}");
                }

                // Takes the next Params.Count arguments, which is an empty array for an option
                // without parameters, then skips past them.
                list.Add(args[(i + 1)..(i + 1 + option.Params.Count)]);
                i += option.Params.Count;
            }

            // Runs after all arguments are read, so the order of conflicting options does not
            // matter; names in Exclusives are matched against stored keys, so they must be main
            // names.
            foreach (var option in MainCategory.Options.Where(s => SpecifiedOption(s.Name)))
            {
                var other = option.Exclusives.FirstOrDefault(SpecifiedOption);
                if (other != null)
                {
                    throw new ArgumentException($"Options cannot be combined: -{option.Name}, -{other}");
                }
            }
        }

        /// <summary>
        /// Gets the help text: title, usage and every option with a description.
        /// </summary>
        public string GetHelpText()
        {
            // One entry per described option: the display or main name, then the non-empty
            // aliases, each with '-' and joined by ", ", then the parameters; e.g. "file", alias
            // "f", parameter "<path>" gives "-file, -f <path>".
            var lines = MainCategory.Options.Where(s => s.Description.Length > 0)
                .Select(s => (Text: string.Join(", ", new[] { s.DisplayName ?? s.Name }.Concat(s.Aliases.Where(a => a.Length > 0)).Select(a => "-" + a))
                                    + string.Concat(s.Params.Select(p => " " + p)), s.Description))
                .ToList();
            // Longest entry plus two, e.g. 16 + 2 = 18; with no described option, Max throws
            // InvalidOperationException.
            var width = lines.Max(s => s.Text.Length) + 2;
            var sb = new StringBuilder();
            sb.AppendLine($"Usage: rfp-cli [options] [<hex file>]").AppendLine().AppendLine("Options:");
            foreach (var (text, description) in lines)
            {
                sb.AppendLine("  " + text.PadRight(width) + description);
            }

            sb.AppendLine("  " + string.Join(", ", _helpOptions.Select(s => "-" + s)).PadRight(width) + "Show this help");
            sb.AppendLine("  " + string.Join(", ", _versionOptions.Select(s => "-" + s)).PadRight(width) + "Show version");
            return sb.ToString();
        }

        public bool SpecifiedOption(string name) => _values.ContainsKey(name);

        public IEnumerable<string[]> ReadOptionParameters(string name) => _values.GetValueOrDefault(name, new());

        /// <summary>
        /// Reads the value of an option; a missing option is an <see cref="ArgumentException"/>.
        /// </summary>
        public string ReadSingleOptionParameter(string name)
        {
            // Returns the first value of the first occurrence and ignores the rest.
            return SpecifiedOption(name) ? _values[name][0][0] : throw new ArgumentException(Messages.Cli.RequiredOption(name));
        }

        public T ReadSingleOptionParameter<T>(string name, IReadOnlyDictionary<string, T> parameters)
        {
            return ReadSingleOptionParameter(name).ToEnum(parameters);
        }

        public string ReadSingleOptionParameterOrDefault(string name, string defaultValue)
        {
            // Falls back to the default only when the option is absent.
            return SpecifiedOption(name) ? ReadSingleOptionParameter(name) : defaultValue;
        }

        public T ReadSingleOptionParameterOrDefault<T>(string name, IReadOnlyDictionary<string, T> parameters, T defaultValue)
        {
            return SpecifiedOption(name) ? ReadSingleOptionParameter(name, parameters) : defaultValue;
        }

        #endregion
    }

    /// <summary>
    /// Holds the options of the parser.
    /// </summary>
    public class CommandLineCategory
    {
        public List<CommandLineOption> Options { get; } = new();

        /// <summary>
        /// Adds an option; an empty description hides it from the help, a display name replaces its name there.
        /// </summary>
        public CommandLineOption Add(string name, string description, string? displayName = null)
        {
            var option = new CommandLineOption(name, description, displayName);
            Options.Add(option);
            return option;
        }

        public void SetAliasName(string name, string alias) => Find(name)?.Alias(alias);

        internal CommandLineOption? Find(string name)
        {
            // Main names are searched across all options before aliases, so one option's name wins
            // over another's alias.
            return Options.FirstOrDefault(s => s.Name == name) ?? Options.FirstOrDefault(s => s.Aliases.Contains(name));
        }
    }

    /// <summary>
    /// Represents an option with its parameters.
    /// </summary>
    public class CommandLineOption(string name, string description, string? displayName)
    {
        public string Name { get; } = name;

        public string Description { get; } = description;

        public string? DisplayName { get; } = displayName;

        public List<string> Params { get; } = new();

        public List<string> Aliases { get; } = new();

        public List<string> Exclusives { get; } = new();

        public bool IsMultiple { get; private set; }

        /// <summary>
        /// Each builder method returns the same option so that definitions can be chained.
        /// </summary>
        public CommandLineOption Param(string text)
        {
            Params.Add(text);
            return this;
        }

        /// <summary>
        /// Adds another name; "" makes a bare argument a value of this option.
        /// </summary>
        public CommandLineOption Alias(string name)
        {
            Aliases.Add(name);
            return this;
        }

        public CommandLineOption Exclusive(string name)
        {
            Exclusives.Add(name);
            return this;
        }

        public CommandLineOption Multiple()
        {
            IsMultiple = true;
            return this;
        }
    }
}
