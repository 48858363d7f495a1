/*
 * Builds the command-line parser for the flash programmer CLI and turns the options it has read
 * into a ProjectData object. InitializeParser registers the options, their parameters, exclusive
 * pairs and short aliases, using the constant names and lookup tables in the nested Names class.
 * Analyze loads the device list file, then InternalAnalyze reads options in a fixed order,
 * returning early for listing requests and converting text through the Names tables.
 * ChangeProjectDataForDevice then clears some actions for one device type, and
 * CheckProjectDataConsistency rejects disallowed action combinations and incomplete option pairs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CaltaTor.FlashProgrammer.Api;
using CaltaTor.FlashProgrammer.CommandLine;
using CaltaTor.FlashProgrammer.DataType;
using CaltaTor.FlashProgrammer.Device;
using CaltaTor.FlashProgrammer.FileFormat;

namespace CaltaTor.FlashProgrammer.RFP.CLI
{
    /// <summary>
    /// Provides for creating <see cref="ProjectData"/> from the command line.
    /// </summary>
    internal static class CommandLine
    {
        #region InitializeParser関連

        /// <summary>
        /// Creates and initializes a parser for the command line.
        /// </summary>
        /// <returns>A <see cref="CommandLineParser"/> object for the command line of Elmerex flash programmer.</returns>
        internal static CommandLineParser InitializeParser()
        {
            // Title and Version are literal strings set on the parser object, so the reported
            // version changes only by editing this literal.
            var parser = new CommandLineParser()
            {
                Title = "Elmerex Flash Programmer CLI",
                Version = "V1.03"
            };

            // Initializes options for the command line.
            parser.AddHelpOptions(new[] { "?", "h", "help" });
            // Each array holds alternative spellings registered in one call, so every spelling in
            // it selects the same option.
            parser.AddVersionOptions(new[] { "ver", "version" });
            // NoLogo is registered through AddGlobalOptions instead of MainCategory, and
            // InternalAnalyze does not copy it into ProjectData.
            parser.AddGlobalOptions(new[] { Names.NoLogo });

            // Every other option goes into the main category. Add returns an entry on which Param,
            // Exclusive, Multiple and Alias chain. The number of Param calls matches how many
            // values InternalAnalyze indexes per occurrence: Auth's two Params are read as
            // security[0] and security[1].
            var h = parser.MainCategory;
            // The six list options make InternalAnalyze return early, each at a different point.
            // That point decides which other options must already be valid, for example a device
            // for list-tools.
            h.Add(Names.ListDevices, "Show supported devices");
            h.Add(Names.ListTools, "Show connected tools");
            h.Add(Names.ListPorts, "Show serial ports");
            h.Add(Names.ListInterfaces, "Show communication interfaces");
            h.Add(Names.ListSpeeds, "Show supported communication speeds");
            h.Add(Names.ListFlashOptions, "Show supported flash options");

            // The device value is read right after the list-devices check in InternalAnalyze.
            // Every path past that point fails if the device list cannot resolve it.
            h.Add(Names.Device, "Select device type")
                .Param("<type>");
            // InternalAnalyze splits the value at ':'. The part before the colon must be a key of
            // Names.ToolParameters, and the part after it becomes ToolName.
            h.Add(Names.Tool, "Select tool")
                .Param("<type>[:<serial>]");
            // A port implies the UART tool. When both port and tool are given, the port branch
            // runs first and the tool option is never read.
            h.Add(Names.Port, "Select serial port")
                .Param("<name>");
            h.Add(Names.Interface, "Select communication type")
                .Param("<type>");
            // The value goes through ToIntegerWithUnit, which handles the K or M suffix. Without
            // the option, an empty string is passed to that conversion instead.
            h.Add(Names.Speed, "Specify baud rate or communication speed (default: auto)")
                .Param("<speed>[K|M]");
            h.Add(Names.Voltage, "Enable power supply (default: 0)")
                .Param("<voltage>");
            h.Add(Names.WideVoltage, "Enable wide voltage mode of RL78 device");
            // Only the value 'manual' changes anything. It forces ModeEntry to Pin; otherwise the
            // entry type taken from the device list stays.
            h.Add(Names.IOMode, "Select tool mode pin setting on device connection (default: auto)")
                .Param("<mode>");
            // IO0 carries the shared description and the display text 'io<n>'. IO1 to IO5 are
            // added with empty strings but still take one signal each, which is looked up in
            // Names.IOParameters.
            h.Add(Names.IO0, "Set io mode pin (n=0-5)", "io<n>")
                .Param("<signal>");
            h.Add(Names.IO1, "", "")
                .Param("<signal>");
            h.Add(Names.IO2, "", "")
                .Param("<signal>");
            h.Add(Names.IO3, "", "")
                .Param("<signal>");
            h.Add(Names.IO4, "", "")
                .Param("<signal>");
            h.Add(Names.IO5, "", "")
                .Param("<signal>");
            // Run and Reset exclude each other. Only Run is copied into ProjectData, as
            // RunAfterDisconnect, so giving Reset leaves that flag false.
            h.Add(Names.Run, "Release the reset signal and run the target device after disconnection")
                .Exclusive(Names.Reset);
            h.Add(Names.Reset, "Reset target device after disconnection (Default)")
                .Exclusive(Names.Run);
            // DTR and RTS each have a plain and an inverted form that exclude each other. Without
            // that pairing, the later if-block in InternalAnalyze would silently overwrite the
            // earlier one.
            h.Add(Names.Dtr, "Use DTR as reset signal")
                .Exclusive(Names.DtrInv);
            h.Add(Names.DtrInv, "Use DTR as reset signal (Invert reset signal)")
                .Exclusive(Names.Dtr);
            h.Add(Names.Rts, "Use RTS as reset signal")
                .Exclusive(Names.RtsInv);
            h.Add(Names.RtsInv, "Use RTS as reset signal (Invert reset signal)")
                .Exclusive(Names.Rts);
            // InternalAnalyze converts the frequency text with ToIntegerWithFloatingPoint, passing
            // a factor of 1000000.
            h.Add(Names.Osc, "Specify main clock frequency")
                .Param("<freq>");
            // Auth may repeat. Each occurrence gives a type key from Names.AuthParameters and a
            // code converted to bytes. A repeated type replaces the earlier code through
            // AddOrUpdate.
            h.Add(Names.Auth, "Specify authentication codes")
                .Param("<type>")
                .Param("<code>")
                .Multiple();
            // The value is looked up in Names.EndianParameters, and EndiannessType.Little is used
            // when the option is absent.
            h.Add(Names.Endian, "Select endianness of bi-endian device (default: little)")
                .Param("<endian>");
            // SvrOverride and SvrDisable have empty help text and exclude each other.
            // InternalAnalyze sets the chosen flag true and the other false.
            h.Add(Names.SvrOverride, "")
                .Exclusive(Names.SvrDisable);
            h.Add(Names.SvrDisable, "")
                .Exclusive(Names.SvrOverride);
            // Start and end form a single parameter, parsed whole by ToAddressRange. Each
            // occurrence adds one range to RangeInclude.
            h.Add(Names.Range, "Specify the target address range")
                .Param("<start address>,<end address>")
                .Multiple();
            // Excluded ranges are collected the same way into RangeExclude, kept separate from the
            // included ranges.
            h.Add(Names.RangeExclude, "Specify the non-target address range")
                .Param("<start address>,<end address>")
                .Multiple();
            // The area key is looked up in Names.FillParameters and split into the code-flash and
            // data-flash fill flags.
            h.Add(Names.Fill, "Fill empty space with 0xFF")
                .Param("<area>");
            // Hex files may repeat and are added to HexFiles in command-line order.
            h.Add(Names.File, "Use specified hex file")
                .Alias("")
                .Param("<hex file>")
                .Multiple();
            // Binary files and inline data both pair a start address with a payload. The address
            // goes through ToAddress, the file through ToFilePath and the data through ToBytes.
            h.Add(Names.Binary, "Use specified binary file")
                .Param("<address>")
                .Param("<file>")
                .Multiple();
            h.Add(Names.Data, "Use specified data")
                .Param("<address>")
                .Param("<data>")
                .Multiple();
            // The RPE password is stored as the raw string, without conversion.
            h.Add(Names.RpePassword, "Specify file password to open RPE file")
                .Param("<password>");
            // User key files are stored like binary files, as an address paired with a file path,
            // in UserKeyFiles.
            h.Add(Names.UserKey, "Use specified user key file")
                .Param("<address>")
                .Param("<file>")
                .Multiple();
            // The type key comes from Names.FlashOptionNames. The format of the data parameter
            // depends on that type, and CreateFlashOptionInfo performs the conversion.
            h.Add(Names.FlashOption, "Use specified device flash options")
                .Param("<type>")
                .Param("<data>")
                .Multiple();
            // OutputFile is not marked Multiple. Its type key comes from
            // Names.OutputFileFormatParameters, which, unlike the read format table, also accepts
            // rpi.
            h.Add(Names.OutputFile, "Save hex data to file")
                .Param("<type>")
                .Param("<file>");

            // InternalAnalyze ORs auto into each of Erase, Program and Verify, so auto combined
            // with verify gives the same result as auto alone.
            h.Add(Names.Auto, "Same as -e -p -v");
            h.Add(Names.Erase, "Erase all blocks");
            // CheckProjectDataConsistency rejects erase-chip when any other counted action is
            // requested with it.
            h.Add(Names.EraseChip, "Erase all blocks and clear flash options");
            h.Add(Names.Program, "Write data to device");
            h.Add(Names.Verify, "Verify data in device");
            h.Add(Names.Signature, "Show device signature");
            h.Add(Names.BlankCheck, "Perform blank check on device");
            h.Add(Names.CheckSum, "Show flash memory checksum of device");
            // CheckSumFile counts as an action in the combination check, just as the device
            // checksum does.
            h.Add(Names.CheckSumFile, "Show flash memory checksum of file");
            // The image file path is stored in OutputImageFileName, with an empty string going
            // through ToFilePath when the option is absent.
            h.Add(Names.WriteToImageFile, "Write data to the RFP image file")
                .Param("<file>");
            // The mode key is looked up in Names.BlankCheckModeParameters, and
            // BlankCheckModeType.None is used when the option is absent.
            h.Add(Names.BlankCheckMode, "Stop before process according to the results of the blank check (default: none)")
                .Param("<mode>");
            h.Add(Names.VerifyByTransfer, "Use retransfer verification method if possible");
            h.Add(Names.Crc, "Use CRC for checksum if possible");
            // NoErase, NoVerifyID, NoVerifyFlashOption and NoCheckRange each map to one boolean in
            // ProjectData: SkipErase, SkipVerifyID, SkipVerifyFlashOption and NoErrorCheckRange.
            h.Add(Names.NoErase, "Skip device erasure before programming");
            h.Add(Names.NoVerifyID, "Skip device ID code verification");
            h.Add(Names.NoVerifyFlashOption, "Skip device flash options verification");
            h.Add(Names.NoCheckRange, "Ignore file out-of-memory area errors");
            // This option has no help text. It sets SkipCheckAreaOver, a separate flag from the
            // NoErrorCheckRange set by nocheck-range.
            h.Add(Names.NoCheckRangeForce, "");
            h.Add(Names.ReadFlashOptions, "Read flash options from device");
            // Giving a read file makes ReadFileName non-empty. Read requests are only allowed
            // without other counted actions.
            h.Add(Names.ReadFile, "Read device flash memory to hex file")
                .Param("<file>");
            // Each read-bin occurrence takes an address, a size and a file. A size below 1 is
            // rejected in InternalAnalyze.
            h.Add(Names.ReadBinary, "Read device flash memory to binary file")
                .Param("<address>")
                .Param("<size>")
                .Param("<file>");
            // The read-view size must be from 1 to 4096 and a multiple of the selected view size.
            h.Add(Names.ReadView, "Show device flash memory")
                .Param("<address>")
                .Param("<size>");
            // The key is looked up in Names.FormatParameters, with Srec used when the option is
            // absent.
            h.Add(Names.Format, "Select save file format of -read option (default: srec)")
                .Param("<type>");
            // The key is looked up in Names.ViewSizeParameters, with Size1 used when the option is
            // absent.
            h.Add(Names.ViewSize, "Select view size of -read-view option (default: 1)")
                .Param("<size>");
            h.Add(Names.SkipBlankRead, "Skip blank area when reading");

            // The state key is looked up in Names.DlmStateParameters. Giving the option also sets
            // TransitionState, which must then be the only counted action.
            h.Add(Names.TransitionDlm, "Transition DLM state")
                .Param("<state name>");
            h.Add(Names.UseUniqueID, "Use unique ID when transitioning DLM state");
            // SwasRecover and both password options have empty help text. The passwords are
            // converted to bytes, and each must be given together with the other.
            h.Add(Names.SwasRecover, "");
            h.Add(Names.KeyPassword, "")
                .Param("<password>");
            h.Add(Names.MacPassword, "")
                .Param("<password>");
            // Each occurrence takes an address and a comma-separated list of 32-bit values. An
            // entry whose end address passes uint.MaxValue is rejected.
            h.Add(Names.Write32, "Write specified 32bit data to device")
                .Param("<address>")
                .Param("<data>[,<data>...]")
                .Multiple();
            // Each occurrence takes an address, a bit position and a bit value. The bit value is
            // kept as raw text in WriteBitInfo.
            h.Add(Names.WriteBit, "Write specified bit-data to device")
                .Param("<address>")
                .Param("<bit pos>")
                .Param("<bit>")
                .Multiple();

            // NoQuery is copied straight into ProjectData.NoQuery at the start of InternalAnalyze.
            h.Add(Names.NoQuery, "Suppress any console prompt and treat as cancel");
            h.Add(Names.Log, "Save log to file")
                .Param("<file>");
            h.Add(Names.NoProgress, "Suppress progress bar");
            // TraceLog, Time, NoColor, ShowTrace and DebugEnable have empty help text. Each still
            // fills a ProjectData field in the first block of InternalAnalyze.
            h.Add(Names.TraceLog, "")
                .Param("<file>");
            h.Add(Names.Time, "");
            h.Add(Names.NoColor, "");
            h.Add(Names.ShowTrace, "");
            h.Add(Names.DebugEnable, "");

            // Set short name map.
            foreach (var (key, value) in Names.ShortNames)
            {
                // SetAliasName takes the long name first and the short alias second, the reverse
                // of the ShortNames key and value order. For example, the pair ("a", Auto)
                // registers 'a' for 'auto'.
                h.SetAliasName(value, key);
            }

            // Only option definitions are set up here. Analyze later reads which of these options
            // were given.
            return parser;
        }

        #endregion

        #region Analyze関連

        /// <summary>
        /// Converts <see cref="CommandLineParser"/> to <see cref="ProjectData"/>.
        /// </summary>
        public static ProjectData Analyze(CommandLineParser parser, string deviceListFilePath)
        {
            // The device list must load first, because device names, tools, interfaces and entry
            // types are all looked up in it. A load failure raises RfpCliException, while input
            // errors found later raise ArgumentException.
            var list = new DeviceListFile();
            if (!list.LoadFile(deviceListFilePath))
            {
                throw new RfpCliException(Messages.LoadFileError(deviceListFilePath));
            }

            // The three steps run in this order: read options, apply device-specific overrides,
            // then check combinations. Because of this order, an action cleared by the override
            // can no longer cause a combination error.
            var projectData = InternalAnalyze(parser, list);
            ChangeProjectDataForDevice(projectData);
            CheckProjectDataConsistency(projectData);

            return projectData;
        }

        /// <summary>
        /// Converts <see cref="CommandLineParser"/> to <see cref="ProjectData"/>.
        /// </summary>
        private static ProjectData InternalAnalyze(CommandLineParser parser, DeviceListFile deviceList)
        {
            // Options are read in a fixed order because each listing option returns with only the
            // fields read before it. For example, list-devices needs no device, list-tools needs a
            // valid device, and list-interfaces also needs a tool.
            var projectData = new ProjectData();

            {
                // Initializes log options.
                projectData.NoQuery = parser.SpecifiedOption(Names.NoQuery);
                // Log and TraceLog use an empty-string fallback before ToFilePath, so an absent
                // option and an explicit path go through the same conversion.
                projectData.Log = parser.ReadSingleOptionParameterOrDefault(Names.Log, "").ToFilePath();
                projectData.TraceLog = parser.ReadSingleOptionParameterOrDefault(Names.TraceLog, "").ToFilePath();
                projectData.NoProgress = parser.SpecifiedOption(Names.NoProgress);
                projectData.ShowTime = parser.SpecifiedOption(Names.Time);
                projectData.NoColor = parser.SpecifiedOption(Names.NoColor);
                projectData.ShowTrace = parser.SpecifiedOption(Names.ShowTrace);
                // The force variant fills SkipCheckAreaOver here. The plain nocheck-range option
                // sets NoErrorCheckRange further down.
                projectData.SkipCheckAreaOver = parser.SpecifiedOption(Names.NoCheckRangeForce);
                projectData.DebugMode = parser.SpecifiedOption(Names.DebugEnable);
            }

            // Select is deferred, so the names are projected from the device list tuples, keeping
            // Item2, each time SupportedDeviceNames is enumerated.
            projectData.SupportedDeviceNames = deviceList.GetDeviceList(true).Select(s => s.Item2);

            // This check comes before any device parsing, so listing devices works without the
            // device option.
            if (parser.SpecifiedOption(Names.ListDevices))
            {
                // Display all supported devices.
                projectData.ListDevices = true;
                return projectData;
            }

            // Initializes device information.
            var type = parser.ReadSingleOptionParameter(Names.Device);
            // FindDevice turns the user's type into a device name. A null or blank result means
            // the type is unknown, and the error quotes the type as typed.
            var deviceName = deviceList.FindDevice(type);
            if (string.IsNullOrWhiteSpace(deviceName))
            {
                throw new ArgumentException(Messages.Cli.InvalidValue(type));
            }

            projectData.Device = deviceList.GetDeviceType(deviceName);
            // SupportedTools is also a deferred query. The Contains check below enumerates it
            // against the device list.
            projectData.SupportedTools = deviceList.GetToolList(deviceName).Select(s => s.Key);

            if (parser.SpecifiedOption(Names.ListTools))
            {
                // Display all supported tools.
                projectData.ListTools = true;
                return projectData;
            }

            // Port listing is reached only after the device resolves, even though it reads no
            // device data.
            if (parser.SpecifiedOption(Names.ListPorts))
            {
                // Display all supported serial port.
                projectData.ListPorts = true;
                return projectData;
            }

            // The port is tested before the tool. A given port therefore fixes the tool as UART
            // with the port name as ToolName, and the tool option is skipped.
            if (parser.SpecifiedOption(Names.Port))
            {
                // Initializes serial port.
                projectData.Tool = CommType.Uart;
                projectData.ToolName = parser.ReadSingleOptionParameter(Names.Port);
                projectData.ToolSpecified = true;
            }
            else if (parser.SpecifiedOption(Names.Tool))
            {
                // The tool value is split at ':'. The first part is mapped through
                // Names.ToolParameters and the second part becomes ToolName, so 'e2l:X' selects
                // CommType.E2Lite with ToolName taken from 'X'.
                var (name, param) = parser.ReadSingleOptionParameter(Names.Tool).ForceSplit(':');
                projectData.Tool = name.ToEnum<CommType>(Names.ToolParameters);
                projectData.ToolName = param;
                projectData.ToolSpecified = true;
            }

            if (projectData.ToolSpecified)
            {
                // A tool the device list does not offer for this device is rejected before any
                // interfaces are looked up.
                if (!projectData.SupportedTools.Contains(projectData.Tool))
                {
                    throw new ArgumentException(Messages.NotSupportFunction(projectData.Tool.DisplayName()));
                }

                // The first interface listed for this device and tool becomes the default. It is
                // replaced below only when the interface option is given.
                projectData.SupportedInterfaces = deviceList.GetInterfaceList(deviceName, projectData.Tool).ToArray();
                projectData.Interface = projectData.SupportedInterfaces[0];
            }

            // Listing interfaces needs a chosen tool, because SupportedInterfaces is filled only
            // in the tool branch above.
            if (parser.SpecifiedOption(Names.ListInterfaces))
            {
                // Display all supported communication interface.
                if (!projectData.ToolSpecified)
                {
                    throw new ArgumentException(Messages.Cli.RequiredOption(Names.Tool));
                }

                projectData.ListInterfaces = true;
                return projectData;
            }

            // The interface name is converted first, so an unknown name fails before the
            // missing-tool check. The tool check must precede Contains, because
            // SupportedInterfaces is filled only when a tool was chosen.
            if (parser.SpecifiedOption(Names.Interface))
            {
                // Initializes communication interface information.
                projectData.Interface = parser.ReadSingleOptionParameter(Names.Interface, Names.InterfaceParameters);
                if (!projectData.ToolSpecified)
                {
                    throw new ArgumentException(Messages.Cli.RequiredOption(Names.Tool));
                }

                if (!projectData.SupportedInterfaces.Contains(projectData.Interface))
                {
                    throw new ArgumentException(Messages.NotSupportFunction(projectData.Interface.DisplayName()));
                }
            }

            {
                // Initializes control options.
                projectData.Speed = parser.ReadSingleOptionParameterOrDefault(Names.Speed, "").ToIntegerWithUnit();
                projectData.Voltage = parser.ReadSingleOptionParameterOrDefault(Names.Voltage, "").ToDouble();
                projectData.WideVoltage = parser.SpecifiedOption(Names.WideVoltage);

                projectData.ModeEntry = deviceList.GetEntryType(deviceName);
                // IOMode defaults to Auto, so only an explicit 'manual' overrides the entry type
                // read from the device list.
                if (parser.ReadSingleOptionParameterOrDefault(Names.IOMode, Names.IOModeParameters, IOModeType.Auto) == IOModeType.Manual)
                {
                    projectData.ModeEntry = ModeEntryType.Pin;
                }

                // Each IO pin falls back to Hiz when its option is absent, so all six Port values
                // are assigned on this path.
                projectData.ModeEntryPort.IO0 = new Port(parser.ReadSingleOptionParameterOrDefault(Names.IO0, Names.IOParameters, PortLevel.Hiz));
                projectData.ModeEntryPort.IO1 = new Port(parser.ReadSingleOptionParameterOrDefault(Names.IO1, Names.IOParameters, PortLevel.Hiz));
                projectData.ModeEntryPort.IO2 = new Port(parser.ReadSingleOptionParameterOrDefault(Names.IO2, Names.IOParameters, PortLevel.Hiz));
                projectData.ModeEntryPort.IO3 = new Port(parser.ReadSingleOptionParameterOrDefault(Names.IO3, Names.IOParameters, PortLevel.Hiz));
                projectData.ModeEntryPort.IO4 = new Port(parser.ReadSingleOptionParameterOrDefault(Names.IO4, Names.IOParameters, PortLevel.Hiz));
                projectData.ModeEntryPort.IO5 = new Port(parser.ReadSingleOptionParameterOrDefault(Names.IO5, Names.IOParameters, PortLevel.Hiz));

                // IsRL78LPDF is true when the resolved device name equals the literal here,
                // compared ignoring case.
                projectData.IsRL78LPDF = string.Equals(deviceName, "RL78LPDF", StringComparison.OrdinalIgnoreCase);
            }

            {
                // Operating environment
                projectData.RunAfterDisconnect = parser.SpecifiedOption(Names.Run);

                // The plain and inverted forms are exclusive, so at most one assignment per signal
                // runs. With neither form given, DtrReset and RtsReset keep their ProjectData
                // defaults.
                if (parser.SpecifiedOption(Names.Dtr))
                {
                    projectData.DtrReset = ComPortReset.Reset;
                }

                if (parser.SpecifiedOption(Names.DtrInv))
                {
                    projectData.DtrReset = ComPortReset.ResetInvert;
                }

                if (parser.SpecifiedOption(Names.Rts))
                {
                    projectData.RtsReset = ComPortReset.Reset;
                }

                if (parser.SpecifiedOption(Names.RtsInv))
                {
                    projectData.RtsReset = ComPortReset.ResetInvert;
                }
            }

            {
                // The clock text is converted with the factor 1000000. An absent option passes an
                // empty string to the same conversion.
                projectData.InputClock = parser.ReadSingleOptionParameterOrDefault(Names.Osc, "").ToIntegerWithFloatingPoint(1000000);
                // Each auth entry is keyed by its SecurityType. 'cid' and 'cida' both map to Cida,
                // so the later of the two replaces the earlier.
                foreach (var security in parser.ReadOptionParameters(Names.Auth))
                {
                    projectData.Authentication.AddOrUpdate(
                        security[0].ToEnum<SecurityType>(Names.AuthParameters),
                        security[1].ToBytes()
                    );
                }

                projectData.Endianness = parser.ReadSingleOptionParameterOrDefault(Names.Endian, Names.EndianParameters, EndiannessType.Little);
                // Each Svr branch sets both flags, so the option given decides the pair. When
                // neither is given, both flags keep their ProjectData defaults.
                if (parser.SpecifiedOption(Names.SvrOverride))
                {
                    projectData.SvrOverride = true;
                    projectData.SvrDisable = false;
                }

                if (parser.SpecifiedOption(Names.SvrDisable))
                {
                    projectData.SvrOverride = false;
                    projectData.SvrDisable = true;
                }
            }

            {
                // Speed and flash-option listing return only after the speed, voltage, IO, reset,
                // clock, auth and endian options have been parsed. A bad value in any of those
                // therefore fails even a listing request.
                if (parser.SpecifiedOption(Names.ListSpeeds))
                {
                    // Display all supported communication speed.
                    projectData.ListSpeeds = true;
                    return projectData;
                }

                if (parser.SpecifiedOption(Names.ListFlashOptions))
                {
                    // Display all supported flash options.
                    projectData.ListFlashOptions = true;
                    return projectData;
                }

                // Area settings
                foreach (var value in parser.ReadOptionParameters(Names.Range))
                {
                    projectData.RangeInclude.Add(value[0].ToAddressRange());
                }

                foreach (var value in parser.ReadOptionParameters(Names.RangeExclude))
                {
                    projectData.RangeExclude.Add(value[0].ToAddressRange());
                }

                // Fill option
                var fillType = parser.ReadSingleOptionParameterOrDefault(Names.Fill, Names.FillParameters, FillTypes.None);
                projectData.FillCodeFlash = fillType.HasFlag(FillTypes.Code);
                projectData.FillDataFlash = fillType.HasFlag(FillTypes.Data);

                // An absent image option converts an empty string, like the log paths.
                projectData.OutputImageFileName = parser.ReadSingleOptionParameterOrDefault(Names.WriteToImageFile, "").ToFilePath();

                // Initializes target files.
                foreach (var value in parser.ReadOptionParameters(Names.File))
                {
                    projectData.HexFiles.Add(value[0].ToFilePath());
                }

                foreach (var value in parser.ReadOptionParameters(Names.Binary))
                {
                    // The address is converted before the path, so a bad address is reported even
                    // when the file path is also wrong.
                    projectData.BinaryFiles.Add(new ProjectData.AddressedFile(value[0].ToAddress(), value[1].ToFilePath()));
                }

                foreach (var value in parser.ReadOptionParameters(Names.Data))
                {
                    projectData.BinaryData.Add(new ProjectData.AddressedData(value[0].ToAddress(), value[1].ToBytes()));
                }

                // The RPE password is kept as the raw string, with an empty string when the option
                // is absent.
                projectData.FilePassword = parser.ReadSingleOptionParameterOrDefault(Names.RpePassword, "");

                // Initializes user key file.
                foreach (var value in parser.ReadOptionParameters(Names.UserKey))
                {
                    // User key files reuse AddressedFile, so they carry the same address-and-path
                    // shape as binary files.
                    projectData.UserKeyFiles.Add(new ProjectData.AddressedFile(value[0].ToAddress(), value[1].ToFilePath()));
                }

                // Initializes device flash options.
                foreach (var value in parser.ReadOptionParameters(Names.FlashOption))
                {
                    // CreateFlashOptionInfo also returns the OptionDataType key. Two entries
                    // mapping to the same key leave only the last data through AddOrUpdate.
                    byte[] target = CreateFlashOptionInfo(value[0].ToEnum<FlashOptionCommandLineType>(Names.FlashOptionNames), value[1], out var optionType);
                    projectData.FlashOptions.AddOrUpdate(optionType, target);
                }

                // Save to file.
                foreach (var value in parser.ReadOptionParameters(Names.OutputFile))
                {
                    projectData.OutputFile = (
                            value[0].ToEnum<FileType>(Names.OutputFileFormatParameters),
                            value[1].ToFilePath()
                        );
                }
            }

            {
                // Proceeding order
                var auto = parser.SpecifiedOption(Names.Auto);
                projectData.Erase = auto || parser.SpecifiedOption(Names.Erase);
                projectData.Program = auto || parser.SpecifiedOption(Names.Program);
                projectData.Verify = auto || parser.SpecifiedOption(Names.Verify);
            }

            {
                // Additional operation
                projectData.EraseChip = parser.SpecifiedOption(Names.EraseChip);
                projectData.Signature = parser.SpecifiedOption(Names.Signature);
                projectData.CheckSum = parser.SpecifiedOption(Names.CheckSum);
                projectData.CheckSumFile = parser.SpecifiedOption(Names.CheckSumFile);
                projectData.BlankCheck = parser.SpecifiedOption(Names.BlankCheck);
                // BlankCheckMode is read separately from BlankCheck, so a mode can be stored even
                // when no blank check is requested.
                projectData.BlankCheckMode = parser.ReadSingleOptionParameterOrDefault(Names.BlankCheckMode, Names.BlankCheckModeParameters, BlankCheckModeType.None);
            }

            {
                // Program sequence option
                projectData.VerifyByTransfer = parser.SpecifiedOption(Names.VerifyByTransfer);
                projectData.UseCrc = parser.SpecifiedOption(Names.Crc);

                projectData.SkipErase = parser.SpecifiedOption(Names.NoErase);
                projectData.SkipVerifyID = parser.SpecifiedOption(Names.NoVerifyID);
                projectData.SkipVerifyFlashOption = parser.SpecifiedOption(Names.NoVerifyFlashOption);
                // NoErrorCheckRange comes from the plain nocheck-range option, unlike
                // SkipCheckAreaOver, which comes from the force variant.
                projectData.NoErrorCheckRange = parser.SpecifiedOption(Names.NoCheckRange);
            }

            {
                // Read option
                projectData.ReadFlashOptions = parser.SpecifiedOption(Names.ReadFlashOptions);
                // An absent read option converts an empty string, so ReadFileName is whatever
                // ToFilePath makes of "".
                projectData.ReadFileName = parser.ReadSingleOptionParameterOrDefault(Names.ReadFile, "").ToFilePath();
                foreach (var value in parser.ReadOptionParameters(Names.ReadBinary))
                {
                    var info = new ProjectData.ReadInfo(
                        value[0].ToAddress(),
                        value[1].ToInteger(),
                        value[2].ToFilePath()
                    );
                    // A size such as 0 lies below 1 and is rejected. The error quotes the size
                    // text as typed.
                    if (!info.Size.IsInRange(1, int.MaxValue))
                    {
                        throw new ArgumentException(Messages.Cli.InvalidSize(value[1]));
                    }

                    projectData.ReadBinary.Add(info);
                }

                // Format defaults to Srec and accepts only srec or hex, a narrower set than the
                // output-file table.
                projectData.Format = parser.ReadSingleOptionParameterOrDefault(Names.Format, Names.FormatParameters, FileType.Srec);
            }

            {
                // View and file output options
                projectData.ViewSize = parser.ReadSingleOptionParameterOrDefault(Names.ViewSize, Names.ViewSizeParameters, ViewSizeType.Size1);
                projectData.SkipBlankRead = parser.SpecifiedOption(Names.SkipBlankRead);
                foreach (var value in parser.ReadOptionParameters(Names.ReadView))
                {
                    // Views have no output file, so ReadInfo gets an empty path.
                    var info = new ProjectData.ReadInfo(
                        value[0].ToAddress(),
                        value[1].ToInteger(),
                        ""
                    );
                    // If the view size's integer value were 4, a size of 6 would fail because 6 %
                    // 4 is 2, while 8 would pass. The size must then also lie in the 1 to 4096
                    // range.
                    if (info.Size % (int) projectData.ViewSize != 0)
                    {
                        throw new ArgumentException(Messages.Cli.InvalidSize(value[1]));
                    }

                    if (!info.Size.IsInRange(1, 4096))
                    {
                        throw new ArgumentException(Messages.Cli.InvalidSize(value[1]));
                    }

                    projectData.ReadView.Add(info);
                }
            }

            {
                // DLM option
                projectData.TransitionState = parser.SpecifiedOption(Names.TransitionDlm);
                projectData.DlmState = parser.ReadSingleOptionParameterOrDefault(Names.TransitionDlm, Names.DlmStateParameters, DlmStateType.SSD);
                projectData.UseUniqueID = parser.SpecifiedOption(Names.UseUniqueID);
                projectData.SwasRecover = parser.SpecifiedOption(Names.SwasRecover);
                // Both passwords default to an empty string before ToBytes. An empty result means
                // the password was not supplied.
                projectData.KeyPassword = parser.ReadSingleOptionParameterOrDefault(Names.KeyPassword, "").ToBytes();
                projectData.MacPassword = parser.ReadSingleOptionParameterOrDefault(Names.MacPassword, "").ToBytes();
                // An empty password skips the length check, and a non-empty one must have exactly
                // SecureLoaderPasswordSize bytes. Whether both are supplied together is checked
                // later in CheckProjectDataConsistency.
                if (projectData.KeyPassword.Any() && projectData.KeyPassword.Length != projectData.SecureLoaderPasswordSize)
                {
                    throw new ArgumentException(Messages.Cli.InvalidDataSize(Names.KeyPassword));
                }

                if (projectData.MacPassword.Any() && projectData.MacPassword.Length != projectData.SecureLoaderPasswordSize)
                {
                    throw new ArgumentException(Messages.Cli.InvalidDataSize(Names.MacPassword));
                }
            }

            {
                // Additional function
                foreach (var value in parser.ReadOptionParameters(Names.Write32))
                {
                    var info = new ProjectData.Write32Info(
                        value[0].ToAddress(),
                        value[1].ToUIntArray()
                    );
                    // Write32Info supplies EndAddress. An entry whose end lies past uint.MaxValue
                    // is rejected, and the error quotes the data text.
                    if (info.EndAddress > uint.MaxValue)
                    {
                        throw new ArgumentException(Messages.Cli.InvalidDataSize(value[1]));
                    }

                    projectData.Write32.Add(info);
                }

                // Only the address and bit position are converted here. The bit value is passed on
                // as raw text.
                foreach (var value in parser.ReadOptionParameters(Names.WriteBit))
                {
                    var info = new ProjectData.WriteBitInfo(
                        value[0].ToAddress(),
                        value[1].ToInteger(),
                        value[2]
                    );
                    // The same end-address limit applies as for write32, but the error quotes the
                    // bit value text.
                    if (info.EndAddress > uint.MaxValue)
                    {
                        throw new ArgumentException(Messages.Cli.InvalidDataSize(value[2]));
                    }

                    projectData.WriteBit.Add(info);
                }
            }

            return projectData;
        }

        /// <summary>
        /// Applies information predicted from a device to <see cref="ProjectData"/>.
        /// </summary>
        private static void ChangeProjectDataForDevice(ProjectData projectData)
        {
            // For this device type, EraseChip, Erase and Verify are cleared whatever the user
            // asked, and Program is kept. Because this runs before CheckProjectDataConsistency,
            // erase-chip combined with program is not rejected for it.
            if (projectData.Device == DeviceType.RH850)
            {
                projectData.EraseChip = false;
                projectData.Erase = false;
                projectData.Verify = false;
            }
        }

        /// <summary>
        /// Determines whether the specified combination is valid.
        /// </summary>
        private static void CheckProjectDataConsistency(ProjectData projectData)
        {
            // The list collects each requested action that is counted in the combination rules.
            // Erase, BlankCheck and Signature are never added, so they combine freely with
            // everything.
            var afterEraseActions = new List<ActionType>();

            // Sequence check
            if (projectData.Program)
            {
                afterEraseActions.Add(ActionType.Program);
            }

            if (projectData.Verify)
            {
                afterEraseActions.Add(ActionType.Verify);
            }

            if (projectData.CheckSum)
            {
                afterEraseActions.Add(ActionType.CheckSum);
            }

            if (projectData.CheckSumFile)
            {
                afterEraseActions.Add(ActionType.CheckSumFile);
            }

            if (projectData.EraseChip)
            {
                afterEraseActions.Add(ActionType.EraseChip);
            }

            if (projectData.TransitionState)
            {
                afterEraseActions.Add(ActionType.TransitionDlm);
            }

            if (projectData.SwasRecover)
            {
                afterEraseActions.Add(ActionType.SwasRecover);
            }

            if (projectData.HasAnyReadAction)
            {
                afterEraseActions.Add(ActionType.Read);
            }

            if (projectData.HasAnyReadModifyWriteAction)
            {
                afterEraseActions.Add(ActionType.ReadModifyWrite);
            }

            // The check is true when the type is in the list together with at least one other
            // entry. For example, [Program, Verify] passes every check, while [Program, EraseChip]
            // fails at EraseChip.
            bool IsNotSpecifiedSingly(ActionType type)
            {
                return afterEraseActions.Contains(type) && afterEraseActions.Any(s => s != type);
            }

            // The checks run in a fixed order. When several single-use actions appear together,
            // the error names the first one tested, with erase-chip tested before dlm.
            if (IsNotSpecifiedSingly(ActionType.EraseChip))
            {
                throw new ArgumentException(Messages.Cli.InvalidCombinedOption(Names.EraseChip));
            }

            if (IsNotSpecifiedSingly(ActionType.TransitionDlm))
            {
                throw new ArgumentException(Messages.Cli.InvalidCombinedOption(Names.TransitionDlm));
            }

            if (IsNotSpecifiedSingly(ActionType.SwasRecover))
            {
                throw new ArgumentException(Messages.Cli.InvalidCombinedOption(Names.SwasRecover));
            }

            // Read and read-modify-write come from HasAnyReadAction and
            // HasAnyReadModifyWriteAction on ProjectData. Their messages use fixed English labels
            // instead of option names.
            if (IsNotSpecifiedSingly(ActionType.Read))
            {
                throw new ArgumentException(Messages.Cli.InvalidCombinedOption("Read"));
            }

            if (IsNotSpecifiedSingly(ActionType.ReadModifyWrite))
            {
                throw new ArgumentException(Messages.Cli.InvalidCombinedOption("Read modify write"));
            }

            // Consistency check
            if (projectData.FlashOptions.ContainsKey(OptionDataType.AccessWindowFlags) && !projectData.FlashOptions.ContainsKey(OptionDataType.AccessWindow))
            {
                throw new ArgumentException(Messages.Cli.RequiredOption(Names.FlashOption + " " + Messages.Cli.EnumName(Names.FlashOptionNames, FlashOptionCommandLineType.AccessWindow)));
            }

            if (projectData.FlashOptions.ContainsKey(OptionDataType.ReadProtectionFlags) && !projectData.FlashOptions.ContainsKey(OptionDataType.ReadProtection))
            {
                throw new ArgumentException(Messages.Cli.RequiredOption(Names.FlashOption + " " + Messages.Cli.EnumName(Names.FlashOptionNames, FlashOptionCommandLineType.ReadProtection)));
            }

            if (projectData.FlashOptions.ContainsKey(OptionDataType.ExtraOptionFlags) && !projectData.FlashOptions.ContainsKey(OptionDataType.ExtraOption))
            {
                throw new ArgumentException(Messages.Cli.RequiredOption(Names.FlashOption + " " + Messages.Cli.EnumName(Names.FlashOptionNames, FlashOptionCommandLineType.ExtraOption)));
            }

            // The key and MAC passwords must be given together. Either one alone raises an error
            // naming the missing option, and both absent passes.
            if (projectData.KeyPassword.Any() && projectData.MacPassword.Empty())
            {
                throw new ArgumentException(Messages.Cli.RequiredOption(Names.MacPassword));
            }

            if (projectData.KeyPassword.Empty() && projectData.MacPassword.Any())
            {
                throw new ArgumentException(Messages.Cli.RequiredOption(Names.KeyPassword));
            }
        }

        /// <summary>
        /// Converts flash option information to a supported format.
        /// </summary>
        private static byte[] CreateFlashOptionInfo(FlashOptionCommandLineType commandType, string parameter, out OptionDataType optionType)
        {
            // optionType is set before the switch so the key cases can use it, and the caller uses
            // it as the FlashOptions key.
            optionType = commandType.ConvertToOptionType();
            switch (commandType)
            {
                // The option bytes need exactly eight 32-bit values. Seven or nine values raise
                // InvalidDataSize quoting the parameter.
                case FlashOptionCommandLineType.OptionByte:
                {
                    var data = parameter.ToUIntArray();
                    if (data.Length != 8)
                    {
                        throw new ArgumentException(Messages.Cli.InvalidDataSize(parameter));
                    }

                    return RfpConvert.UIntToByte(data, false);
                }
                // The extended variant accepts one to eight values, so a partial set is allowed.
                case FlashOptionCommandLineType.OptionByteEx:
                {
                    var data = parameter.ToUIntArray();
                    if (data.Length < 1 || 8 < data.Length)
                    {
                        throw new ArgumentException(Messages.Cli.InvalidDataSize(parameter));
                    }

                    return RfpConvert.UIntToByte(data, false);
                }
                // Both window types take one address range. Its values are flattened by ToUIntList
                // before byte conversion.
                case FlashOptionCommandLineType.AccessWindow:
                case FlashOptionCommandLineType.ReadProtection:
                {
                    return RfpConvert.UIntToByte(parameter.ToAddressRange().ToUIntList(), false);
                }
                // Names are split at commas with empty entries dropped, then ORed starting from
                // None. 'protect,inside' gives Protect | Inside, while '' or ',' leaves None,
                // which converts to zero.
                case FlashOptionCommandLineType.AccessWindowFlags:
                {
                    var data = parameter.Split(',', StringSplitOptions.RemoveEmptyEntries);
                    return RfpConvert.UIntToByte((uint) data.Aggregate(AccessWindowFlags.None, (c, s) => c | s.ToEnum<AccessWindowFlags>(Names.AccessWindowFlagParameters)), false);
                }
                case FlashOptionCommandLineType.ReadProtectionFlags:
                {
                    var data = parameter.Split(',', StringSplitOptions.RemoveEmptyEntries);
                    return RfpConvert.UIntToByte((uint) data.Aggregate(ReadProtectionFlags.None, (c, s) => c | s.ToEnum<ReadProtectionFlags>(Names.ReadProtectionFlagParameters)), false);
                }
                // Protect flags are folded the same way, but from ProtectFlags.Empty, and take
                // their keys from ProtectFlagParameters.
                case FlashOptionCommandLineType.Protect:
                {
                    var data = parameter.Split(',', StringSplitOptions.RemoveEmptyEntries);
                    return RfpConvert.UIntToByte((uint) data.Aggregate(ProtectFlags.Empty, (c, s) => c | s.ToEnum<ProtectFlags>(Names.ProtectFlagParameters)), false);
                }
                // ID and the two passwords are converted straight to bytes, with no length check
                // here.
                case FlashOptionCommandLineType.ID:
                case FlashOptionCommandLineType.Cfpw:
                case FlashOptionCommandLineType.Dfpw:
                {
                    return parameter.ToBytes();
                }
                // Lock bits and OTP take a list of ranges rather than one range, flattened the
                // same way before conversion.
                case FlashOptionCommandLineType.LockBit:
                case FlashOptionCommandLineType.Otp:
                {
                    return RfpConvert.UIntToByte(parameter.ToAddressRangeList().ToUIntList(), false);
                }
                // This lookup uses the smaller FlashOptionDlmStateParameters table, so states
                // accepted by the dlm option, such as blank or cm, are rejected here.
                case FlashOptionCommandLineType.Dlm:
                {
                    var data = parameter.ToEnum<DlmStateType>(Names.FlashOptionDlmStateParameters);
                    return RfpConvert.UIntToByte((uint) data, false);
                }
                // Boundary needs exactly five integers, each cast to uint in the order given.
                case FlashOptionCommandLineType.Boundary:
                {
                    var data = parameter.ToIntegerArray();
                    if (data.Length != 5)
                    {
                        throw new ArgumentException(Messages.Cli.InvalidDataSize(parameter));
                    }

                    return RfpConvert.UIntToByte(data.Select(s => (uint) s), false);
                }
                // The five partition fields are read in a fixed order. Only FileFormatException is
                // turned into an ArgumentException naming the file; any other exception passes out
                // unchanged.
                case FlashOptionCommandLineType.BoundaryFile:
                {
                    var file = parameter.ToFilePath();
                    try
                    {
                        var part = new ElmerexPartitionDataFile();
                        part.LoadFile(file);
                        var data = new[] { part.CodeFlashSecure, part.CodeFlashCallable, part.DataFlashSecure, part.SramSecure, part.SramCallable };
                        return RfpConvert.UIntToByte(data.Select(s => (uint) s), false);
                    }
                    catch (FileFormatException)
                    {
                        throw new ArgumentException(Messages.LoadFileError(file));
                    }
                }
                // The key file is loaded into a HexBuffer under optionType, and the option bytes
                // are taken back out. The using block disposes the buffer after the bytes are
                // returned.
                case FlashOptionCommandLineType.SecKey:
                case FlashOptionCommandLineType.NonSecKey:
                case FlashOptionCommandLineType.RmaKey:
                {
                    var file = parameter.ToFilePath();
                    using (var buffer = new HexBuffer())
                    {
                        buffer.LoadKey(file, optionType);
                        buffer.GetOption(optionType, out var option);
                        return option;
                    }
                }
                // The extra option must be exactly 13 bytes and is returned unchanged.
                case FlashOptionCommandLineType.ExtraOption:
                {
                    var data = parameter.ToBytes();
                    if (data.Length != 13)
                    {
                        throw new ArgumentException(Messages.Cli.InvalidDataSize(parameter));
                    }

                    return data;
                }
                // Extra option flags are folded like the other flag lists, starting from
                // ExtraOptionFlags.None.
                case FlashOptionCommandLineType.ExtraOptionFlags:
                {
                    var data = parameter.Split(',', StringSplitOptions.RemoveEmptyEntries);
                    return RfpConvert.UIntToByte((uint) data.Aggregate(ExtraOptionFlags.None, (c, s) => c | s.ToEnum<ExtraOptionFlags>(Names.ExtraOptionFlagParameters)), false);
                }
                // Any command type without a case here raises ArgumentOutOfRangeException carrying
                // the value.
                default:
                {
                    throw new ArgumentOutOfRangeException(nameof(commandType), commandType, null);
                }
            }
        }

        #endregion

        #region コマンドライン関連の定数

        /// <summary>
        /// Provides command-line name and short name.
        /// </summary>
        internal static class Names
        {
            #region 長い名前

            /// <summary>
            /// Indicates that display all supported devices.
            /// </summary>
            public const string ListDevices = "list-devices";

            /// <summary>
            /// Indicates that display all supported tools.
            /// </summary>
            public const string ListTools = "list-tools";

            /// <summary>
            /// Indicates that display current serial port.
            /// </summary>
            public const string ListPorts = "list-ports";

            /// <summary>
            /// Indicates that display all supported communication interface.
            /// </summary>
            public const string ListInterfaces = "list-interfaces";

            /// <summary>
            /// Indicates that display all supported communication speed.
            /// </summary>
            public const string ListSpeeds = "list-speeds";

            /// <summary>
            /// Indicates that display all supported flash options.
            /// </summary>
            public const string ListFlashOptions = "list-flashoptions";

            /// <summary>
            /// Indicates that select device type.
            /// </summary>
            public const string Device = "device";

            /// <summary>
            /// Indicates that select tool.
            /// </summary>
            public const string Tool = "tool";

            /// <summary>
            /// Indicates that select serial port.
            /// </summary>
            public const string Port = "port";

            /// <summary>
            /// Indicates that select communication type.
            /// </summary>
            public const string Interface = "interface";

            /// <summary>
            /// Specify baud rate or communication speed.
            /// </summary>
            public const string Speed = "speed";

            /// <summary>
            /// Enable power supply.
            /// </summary>
            public const string Voltage = "voltage";

            /// <summary>
            /// Enable wide voltage mode of RL78 device.
            /// </summary>
            public const string WideVoltage = "widevoltage";

            /// <summary>
            /// Select tool mode pin setting on device connection.
            /// </summary>
            public const string IOMode = "iomode";

            /// <summary>
            /// Set io mode pin.
            /// </summary>
            public const string IO0 = "io0";

            /// <summary>
            /// Set io mode pin.
            /// </summary>
            public const string IO1 = "io1";

            /// <summary>
            /// Set io mode pin.
            /// </summary>
            public const string IO2 = "io2";

            /// <summary>
            /// Set io mode pin.
            /// </summary>
            public const string IO3 = "io3";

            /// <summary>
            /// Set io mode pin.
            /// </summary>
            public const string IO4 = "io4";

            /// <summary>
            /// Set io mode pin.
            /// </summary>
            public const string IO5 = "io5";

            /// <summary>
            /// Indicates that release the reset signal and run the target device after disconnection.
            /// </summary>
            public const string Run = "run";

            /// <summary>
            /// Indicates that reset target device after disconnection.
            /// </summary>
            public const string Reset = "reset";

            /// <summary>
            /// Indicates that use DTR as reset signal.
            /// </summary>
            public const string Dtr = "dtr";

            /// <summary>
            /// Indicates that use inverted DTR as reset signal.
            /// </summary>
            public const string DtrInv = "dtr-inv";

            /// <summary>
            /// Indicates that use RTS as reset signal.
            /// </summary>
            public const string Rts = "rts";

            /// <summary>
            /// Indicates that use inverted RTS as reset signal.
            /// </summary>
            public const string RtsInv = "rts-inv";

            /// <summary>
            /// Specify main clock frequency.
            /// </summary>
            public const string Osc = "osc";

            /// <summary>
            /// Specify authentication codes.
            /// </summary>
            public const string Auth = "auth";

            /// <summary>
            /// Select endianness of bi-endian device.
            /// </summary>
            public const string Endian = "endian";

            /// <summary>
            /// Registered with empty help text and exclusive with SvrDisable. When given,
            /// InternalAnalyze sets SvrOverride and clears SvrDisable.
            /// </summary>
            public const string SvrOverride = "svr-override";

            /// <summary>
            /// The counterpart of SvrOverride: when given, it sets SvrDisable and clears
            /// SvrOverride.
            /// </summary>
            public const string SvrDisable = "svr-disable";

            /// <summary>
            /// Specify the address range to target.
            /// </summary>
            public const string Range = "range";

            /// <summary>
            /// Specify the address range to non-target.
            /// </summary>
            public const string RangeExclude = "range-exclude";

            /// <summary>
            /// Fill empty space with 0xff.
            /// </summary>
            public const string Fill = "fill";

            /// <summary>
            /// Write data to the specified image file.
            /// </summary>
            public const string WriteToImageFile = "write-rpi";

            /// <summary>
            /// Use specified hex file.
            /// </summary>
            public const string File = "file";

            /// <summary>
            /// Use specified binary file.
            /// </summary>
            public const string Binary = "bin";

            /// <summary>
            /// Use specified data.
            /// </summary>
            public const string Data = "data";

            /// <summary>
            /// Specify file password to open RPE file.
            /// </summary>
            public const string RpePassword = "rpe-password";

            /// <summary>
            /// Use specified user key file.
            /// </summary>
            public const string UserKey = "userkey";

            /// <summary>
            /// Use specified device flash options.
            /// </summary>
            public const string FlashOption = "flashoption";

            /// <summary>
            /// Save program data to the specified file.
            /// </summary>
            public const string OutputFile = "output-file";

            /// <summary>
            /// Erase, program, verify consecutively doing in this order.
            /// </summary>
            public const string Auto = "auto";

            /// <summary>
            /// Erase all blocks.
            /// </summary>
            public const string Erase = "erase";

            /// <summary>
            /// Write data to device.
            /// </summary>
            public const string Program = "program";

            /// <summary>
            /// Verify data in device.
            /// </summary>
            public const string Verify = "verify";

            /// <summary>
            /// Display device signature information.
            /// </summary>
            public const string Signature = "sig";

            /// <summary>
            /// Perform blank check on device.
            /// </summary>
            public const string BlankCheck = "blankcheck";

            /// <summary>
            /// Display flash memory checksum of the device.
            /// </summary>
            public const string CheckSum = "checksum";

            /// <summary>
            /// Display flash memory checksum of the file.
            /// </summary>
            public const string CheckSumFile = "checksum-file";

            /// <summary>
            /// Stop before process according to the result of the blank check.
            /// </summary>
            public const string BlankCheckMode = "blankcheck-mode";

            /// <summary>
            /// Use retransfer verification method if possible.
            /// </summary>
            public const string VerifyByTransfer = "verifybytransfer";

            /// <summary>
            /// Use CRC for checksum if possible.
            /// </summary>
            public const string Crc = "crc";

            /// <summary>
            /// Skip block-erase before programming.
            /// </summary>
            public const string NoErase = "noerase";

            /// <summary>
            /// Skip Device ID Verify.
            /// </summary>
            public const string NoVerifyID = "noverify-id";

            /// <summary>
            /// Skip Device Flash option Verify.
            /// </summary>
            public const string NoVerifyFlashOption = "noverify-fo";

            /// <summary>
            /// Ignore file out-of-memory area error.
            /// </summary>
            public const string NoCheckRange = "nocheck-range";

            /// <summary>
            /// Has empty help text. It sets ProjectData.SkipCheckAreaOver, independently of the
            /// plain nocheck-range option.
            /// </summary>
            public const string NoCheckRangeForce = "nocheck-range-force";

            /// <summary>
            /// Read flash option data from the device.
            /// </summary>
            public const string ReadFlashOptions = "read-flashoptions";

            /// <summary>
            /// Read data from device and write it to the specified file.
            /// </summary>
            public const string ReadFile = "read";

            /// <summary>
            /// Read data from device and write it to the specified file in binary format.
            /// </summary>
            public const string ReadBinary = "read-bin";

            /// <summary>
            /// Display the contents of device.
            /// </summary>
            public const string ReadView = "read-view";

            /// <summary>
            /// Select save file format.
            /// </summary>
            public const string Format = "format";

            /// <summary>
            /// Select view size.
            /// </summary>
            public const string ViewSize = "view-size";

            /// <summary>
            /// Skip blank area when reading.
            /// </summary>
            public const string SkipBlankRead = "skip-blankread";

            /// <summary>
            /// Block erases are performed for all user program areas and the data area.
            /// In addition, the flash options are also block-erased.
            /// </summary>
            public const string EraseChip = "erase-chip";

            /// <summary>
            /// Transition DLM state.
            /// </summary>
            public const string TransitionDlm = "dlm";

            /// <summary>
            /// Use unique ID when transitioning DLM state.
            /// </summary>
            public const string UseUniqueID = "use-uid";

            /// <summary>
            /// Has empty help text. When given, it adds SwasRecover to the combination check, where
            /// it must be the only counted action.
            /// </summary>
            public const string SwasRecover = "swas-recover";

            /// <summary>
            /// Converted with ToBytes. It must match SecureLoaderPasswordSize and must be given
            /// with mac-password.
            /// </summary>
            public const string KeyPassword = "key-password";

            /// <summary>
            /// Converted with ToBytes. It must match SecureLoaderPasswordSize and must be given
            /// with key-password.
            /// </summary>
            public const string MacPassword = "mac-password";

            /// <summary>
            /// Write specified data to device (32 bits).
            /// </summary>
            public const string Write32 = "write32";

            /// <summary>
            /// Write specified bit-data to device.
            /// </summary>
            public const string WriteBit = "writebit";

            /// <summary>
            /// Suppress any console prompt and treat as cancel.
            /// </summary>
            public const string NoQuery = "noquery";

            /// <summary>
            /// Save log to file.
            /// </summary>
            public const string Log = "log";

            /// <summary>
            /// Suppress progress bar.
            /// </summary>
            public const string NoProgress = "noprogress";

            /// <summary>
            /// Takes a file path that is stored in ProjectData.TraceLog after ToFilePath.
            /// </summary>
            public const string TraceLog = "tracelog";

            /// <summary>
            /// Sets ProjectData.ShowTrace when given.
            /// </summary>
            public const string ShowTrace = "showtrace";

            /// <summary>
            /// Suppress logo display.
            /// </summary>
            public const string NoLogo = "nologo";

            /// <summary>
            /// Sets ProjectData.ShowTime when given.
            /// </summary>
            public const string Time = "time";

            /// <summary>
            /// Sets ProjectData.NoColor when given.
            /// </summary>
            public const string NoColor = "nocolor";

            /// <summary>
            /// Sets ProjectData.DebugMode when given.
            /// </summary>
            public const string DebugEnable = "debug-enable";
            #endregion

            #region 短い名前

            /// <summary>
            /// Keys are the short aliases and values are the long names. InitializeParser swaps
            /// them when calling SetAliasName, so each key becomes an alias of its value.
            /// </summary>
            public static readonly IReadOnlyDictionary<string, string> ShortNames = new Dictionary<string, string>()
            {
                { "a", Auto },
                { "c", CheckSum },
                { "cf", CheckSumFile },
                { "d", Device },
                { "e", Erase },
                { "fo", FlashOption },
                { "if", Interface },
                { "ld", ListDevices },
                { "lfo", ListFlashOptions },
                { "li", ListInterfaces },
                { "lp", ListPorts },
                { "ls", ListSpeeds },
                { "lt", ListTools },
                { "p", CommandLine.Names.Program },
                { "r", ReadFile },
                { "rb", ReadBinary },
                { "rfo", ReadFlashOptions },
                { "rv", ReadView },
                { "s", Speed },
                { "t", Tool },
                { "v", Verify },
                { "vo", Voltage },
                { "wv", WideVoltage },
            };

            /// <summary>
            /// Maps the first flash option parameter to FlashOptionCommandLineType. Each key also
            /// names its base option in the flags-without-base errors.
            /// </summary>
            public static readonly IReadOnlyDictionary<string, FlashOptionCommandLineType> FlashOptionNames = new Dictionary<string, FlashOptionCommandLineType>()
            {
                { "opbt", FlashOptionCommandLineType.OptionByte },
                { "opbtex", FlashOptionCommandLineType.OptionByteEx },
                { "aw", FlashOptionCommandLineType.AccessWindow },
                { "aw-flags", FlashOptionCommandLineType.AccessWindowFlags },
                { "flags", FlashOptionCommandLineType.Protect },
                { "id", FlashOptionCommandLineType.ID },
                { "cfpw", FlashOptionCommandLineType.Cfpw },
                { "dfpw", FlashOptionCommandLineType.Dfpw },
                { "lb", FlashOptionCommandLineType.LockBit },
                { "otp", FlashOptionCommandLineType.Otp },
                { "state", FlashOptionCommandLineType.Dlm },
                { "boundary", FlashOptionCommandLineType.Boundary },
                { "boundary-file", FlashOptionCommandLineType.BoundaryFile },
                { "seckey", FlashOptionCommandLineType.SecKey },
                { "nonseckey", FlashOptionCommandLineType.NonSecKey },
                { "rmakey", FlashOptionCommandLineType.RmaKey },
                { "rp", FlashOptionCommandLineType.ReadProtection },
                { "rp-flags", FlashOptionCommandLineType.ReadProtectionFlags },
                { "ex", FlashOptionCommandLineType.ExtraOption },
                { "ex-flags", FlashOptionCommandLineType.ExtraOptionFlags },
            };

            #endregion

            #region 引数名

            /// <summary>
            /// 'e20' maps to E2Emu and 'e2' to E2, so the two keys select different tools.
            /// </summary>
            public static readonly IReadOnlyDictionary<string, CommType> ToolParameters = new Dictionary<string, CommType>()
            {
                { "com", CommType.Uart },
                { "e1", CommType.E1 },
                { "e20", CommType.E2Emu },
                { "e2", CommType.E2 },
                { "e2l", CommType.E2Lite },
                { "jlink", CommType.JLink },
                { "usb", CommType.Usb },
            };

            /// <summary>
            /// Both 'uart' and 'uart2' select InterfaceType.Uart, so either spelling is accepted
            /// for the same interface.
            /// </summary>
            public static readonly IReadOnlyDictionary<string, InterfaceType> InterfaceParameters = new Dictionary<string, InterfaceType>()
            {
                { "uart1", InterfaceType.Uart1 },
                { "uart", InterfaceType.Uart },
                { "fine", InterfaceType.FineUart },
                { "csi", InterfaceType.Csi },
                { "usb", InterfaceType.Usb },
                { "uart2", InterfaceType.Uart }
            };

            /// <summary>
            /// The Auto constant supplies the key 'auto', so this table shares that text with the
            /// auto option name.
            /// </summary>
            public static readonly IReadOnlyDictionary<string, IOModeType> IOModeParameters = new Dictionary<string, IOModeType>()
            {
                { Auto, IOModeType.Auto },
                { "manual", IOModeType.Manual }
            };

            /// <summary>
            /// Maps pin signal names to PortLevel. Hiz is also the value used for pins not given on
            /// the command line.
            /// </summary>
            public static readonly IReadOnlyDictionary<string, PortLevel> IOParameters = new Dictionary<string, PortLevel>()
            {
                { "low", PortLevel.Low },
                { "high", PortLevel.High },
                { "hiz", PortLevel.Hiz }
            };

            /// <summary>
            /// 'cid' and 'cida' both select SecurityType.Cida. The three key names select the
            /// SelectSecureKey, SelectNonSecureKey and SelectRmaKey types.
            /// </summary>
            public static readonly IReadOnlyDictionary<string, SecurityType> AuthParameters = new Dictionary<string, SecurityType>()
            {
                { "id", SecurityType.IDCode },
                { "cfpw", SecurityType.Cfpw },
                { "dfpw", SecurityType.Dfpw },
                { "oid", SecurityType.OptionID },
                { "cid", SecurityType.Cida },
                { "cida", SecurityType.Cida },
                { "cidb", SecurityType.Cidb },
                { "cidc", SecurityType.Cidc },
                { "ctid", SecurityType.ControlId },
                { "sifid", SecurityType.SifId },
                { "dfid", SecurityType.DevelopmentId },
                { "seckey", SecurityType.SelectSecureKey },
                { "nonseckey", SecurityType.SelectNonSecureKey },
                { "rmakey", SecurityType.SelectRmaKey },
            };

            public static readonly IReadOnlyDictionary<string, EndiannessType> EndianParameters = new Dictionary<string, EndiannessType>()
            {
                { "little", EndiannessType.Little },
                { "big", EndiannessType.Big }
            };

            /// <summary>
            /// 'all' maps to FillTypes.All, and InternalAnalyze tests it against the Code and Data
            /// flags.
            /// </summary>
            public static readonly IReadOnlyDictionary<string, FillTypes> FillParameters = new Dictionary<string, FillTypes>()
            {
                { "all", FillTypes.All },
                { "code", FillTypes.Code },
                { "data", FillTypes.Data },
            };

            /// <summary>
            /// 'blank' selects StopWhenNotBlank and 'notblank' selects StopWhenBlank, so the key
            /// names the state that lets the run continue.
            /// </summary>
            public static readonly IReadOnlyDictionary<string, BlankCheckModeType> BlankCheckModeParameters = new Dictionary<string, BlankCheckModeType>()
            {
                { "none", BlankCheckModeType.None },
                { "blank", BlankCheckModeType.StopWhenNotBlank },
                { "notblank", BlankCheckModeType.StopWhenBlank }
            };

            /// <summary>
            /// Used for the read format. It holds only srec and hex, while
            /// OutputFileFormatParameters adds rpi.
            /// </summary>
            public static readonly IReadOnlyDictionary<string, FileType> FormatParameters = new Dictionary<string, FileType>()
            {
                { "srec", FileType.Srec },
                { "hex", FileType.Hex }
            };

            public static readonly IReadOnlyDictionary<string, FileType> OutputFileFormatParameters = new Dictionary<string, FileType>()
            {
                { "srec", FileType.Srec },
                { "hex", FileType.Hex },
                { "rpi", FileType.RfpImageFile }
            };

            /// <summary>
            /// The keys are text digits. The read-view size check uses the integer value of the
            /// selected ViewSizeType.
            /// </summary>
            public static readonly IReadOnlyDictionary<string, ViewSizeType> ViewSizeParameters = new Dictionary<string, ViewSizeType>()
            {
                { "1", ViewSizeType.Size1 },
                { "2", ViewSizeType.Size2 },
                { "4", ViewSizeType.Size4 }
            };

            /// <summary>
            /// The full state table used by the dlm option. The flash option 'state' uses the
            /// five-entry table below.
            /// </summary>
            public static readonly IReadOnlyDictionary<string, DlmStateType> DlmStateParameters = new Dictionary<string, DlmStateType>()
            {
                { "blank", DlmStateType.BLANK },
                { "cm", DlmStateType.CM },
                { "ssd", DlmStateType.SSD },
                { "nsecsd", DlmStateType.NSECSD },
                { "dpl", DlmStateType.DPL },
                { "lck_dbg", DlmStateType.LCK_DBG },
                { "lck_boot", DlmStateType.LCK_BOOT },
                { "rma_req", DlmStateType.RMA_REQ },
                { "rma_ack", DlmStateType.RMA_ACK }
            };

            /// <summary>
            /// Holds five of the nine states in DlmStateParameters. Blank, cm, rma_req and rma_ack
            /// are rejected as flash option values.
            /// </summary>
            public static readonly IReadOnlyDictionary<string, DlmStateType> FlashOptionDlmStateParameters = new Dictionary<string, DlmStateType>()
            {
                { "ssd", DlmStateType.SSD },
                { "nsecsd", DlmStateType.NSECSD },
                { "dpl", DlmStateType.DPL },
                { "lck_dbg", DlmStateType.LCK_DBG },
                { "lck_boot", DlmStateType.LCK_BOOT },
            };

            /// <summary>
            /// Keys are ORed in order by CreateFlashOptionInfo, so repeating a key has no further
            /// effect.
            /// </summary>
            public static readonly IReadOnlyDictionary<string, AccessWindowFlags> AccessWindowFlagParameters = new Dictionary<string, AccessWindowFlags>()
            {
                { "protect", AccessWindowFlags.Protect },
                { "inside", AccessWindowFlags.Inside },
            };

            public static readonly IReadOnlyDictionary<string, ReadProtectionFlags> ReadProtectionFlagParameters = new Dictionary<string, ReadProtectionFlags>()
            {
                { "protect", ReadProtectionFlags.Protect },
            };

            public static readonly IReadOnlyDictionary<string, ExtraOptionFlags> ExtraOptionFlagParameters = new Dictionary<string, ExtraOptionFlags>()
            {
                { "protect", ExtraOptionFlags.Protect },
            };

            /// <summary>
            /// 'id' maps to ProtectFlags.BB1, and the other keys match their flag names in lower
            /// case.
            /// </summary>
            public static readonly IReadOnlyDictionary<string, ProtectFlags> ProtectFlagParameters = new Dictionary<string, ProtectFlags>()
            {
                { "id", ProtectFlags.BB1 },
                { "e", ProtectFlags.E },
                { "p", ProtectFlags.P },
                { "r", ProtectFlags.R },
                { "b", ProtectFlags.B },
                { "t", ProtectFlags.T },
                { "ce", ProtectFlags.Ce },
                { "con", ProtectFlags.Con },
                { "icus", ProtectFlags.Icus }
            };
            #endregion
        }
        #endregion

        #region Config file関連

        /// <summary>
        /// Names the actions collected by CheckProjectDataConsistency. Erase is never added there,
        /// so it takes no part in the single-action rules.
        /// </summary>
        internal enum ActionType
        {
            Erase,
            Program,
            Verify,
            EraseChip,
            CheckSum,
            CheckSumFile,
            TransitionDlm,
            SwasRecover,
            Read,
            ReadModifyWrite
        }

        #endregion
    }
}
