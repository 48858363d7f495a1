/*
 * Parses the command line, builds the project from it and the device list, and runs one of two
 * paths. A list request prints its list and stops. Otherwise the user data is loaded, optionally
 * saved to a file, and then a tool and device are connected and the requested actions run in a
 * fixed order. Any exception ends up in Main, which prints it and returns exit code 1. Terminal
 * settings and log files apply only after Setup and are closed in Main's finally block.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using CaltaTor.FlashProgrammer.Api;
using CaltaTor.FlashProgrammer.DataType;
using Names = CaltaTor.FlashProgrammer.RFP.CLI.CommandLine.Names;

namespace CaltaTor.FlashProgrammer.RFP.CLI
{
    /// <summary>
    /// The start of rfp-cli.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Runs the command line and returns the exit code: 0 on success, 1 on an error.
        /// </summary>
        public static int Main(string[] args)
        {
            // The parser is created outside the try, so the catch can still ask it for the debug
            // option when Parse throws.
            var parser = CommandLine.InitializeParser();
            try
            {
                parser.Parse(args);
                // The title comes before the help and version checks, so those outputs also start
                // with it unless -nologo is given.
                if (!parser.SpecifiedOption(Names.NoLogo))
                {
                    Terminal.WriteLine($"{parser.Title} {parser.Version}");
                    Terminal.WriteLine();
                }

                if (parser.IsHelpRequested)
                {
                    Terminal.Write(parser.GetHelpText());
                    return 0;
                }

                if (parser.IsVersionRequested)
                {
                    Terminal.WriteLine(parser.Version);
                    return 0;
                }

                // The device list is found next to the executable, not in the working directory.
                var project = CommandLine.Analyze(parser, Path.Combine(AppContext.BaseDirectory, "DeviceList.xml"));
                Terminal.Setup(project);
                Run(project);
                return 0;
            }
            catch (Exception e)
            {
                // With the debug option the full exception, including its stack trace, is shown;
                // otherwise only its message.
                Terminal.WriteErrorMessage(parser.SpecifiedOption(Names.DebugEnable) ? e.ToString() : e.Message);
                return 1;
            }
            finally
            {
                // Runs on every path, including help, version and errors, so log files opened by
                // Setup are closed.
                Terminal.Close();
            }
        }

        /// <summary>
        /// Shows the lists, loads the data, then carries out the actions on the device in their order.
        /// </summary>
        private static void Run(ProjectData project)
        {
            // The list options are checked in this order, and the first one set returns before any
            // data is loaded or any tool is connected.
            if (project.ListDevices)
            {
                foreach (var name in project.SupportedDeviceNames)
                    Terminal.WriteLine(name);
                return;
            }

            if (project.ListTools)
            {
                foreach (var tool in project.SupportedTools)
                {
                    var serials = Flash.GetConnectedTools(tool);
                    // The alignment -6 pads the option name to a six-character column.
                    Terminal.WriteLine($"{Messages.Cli.EnumName(Names.ToolParameters, tool),-6}{tool.DisplayName()}: {(serials.Any() ? string.Join(", ", serials) : "not connected")}");
                }

                return;
            }

            if (project.ListPorts)
            {
                var ports = SerialPort.GetPortNames();
                Terminal.WriteLine(ports.Any() ? string.Join(Environment.NewLine, ports) : "No serial ports found");
                return;
            }

            if (project.ListInterfaces)
            {
                foreach (var type in project.SupportedInterfaces)
                    Terminal.WriteLine($"{Messages.Cli.EnumName(Names.InterfaceParameters, type),-6}{type.DisplayName()}");
                return;
            }

            // The using disposes the buffer when Run leaves, also on an exception.
            using var writeData = new HexBuffer();
            FlashWriter.LoadUserData(writeData, project);
            if (project.OutputFile is { } output)
            {
                Terminal.WriteLine("Save file: " + output.FileName.DP());
                FilePath.CreateFileDirectory(output.FileName);
                writeData.SaveFile(output.FileName, output.Type, SaveFileFlags.Overwrite);
                // Saving without a tool only converts the files and ends here, without connecting
                // anything.
                if (!project.ToolSpecified)
                    return;
            }

            var flash = new Flash();
            FlashEvent.Setup(flash);
            // This call is outside the try, so a failed connection is not followed by
            // DisconnectFromTool; once connected, the finally disconnects on every path.
            FlashWriter.ConnectToTool(flash, project);
            try
            {
                if (project.ListSpeeds)
                {
                    // Speeds need only the tool, so they are listed before power is supplied or
                    // the device is connected.
                    flash.GetBaudrateInfo(out var baudrateInfo);
                    foreach (var speed in baudrateInfo.Baudrates)
                        Terminal.WriteLine($"{speed:#,0} bps");
                    return;
                }

                // Power must be on before the device is connected, and the device must be
                // connected before its clock and baudrate are set.
                FlashWriter.OutputPowerSupply(flash, project);
                FlashWriter.ConnectToDevice(flash, project, writeData);
                FlashWriter.SetupDeviceClock(flash, project);
                FlashWriter.SetupDeviceBaudrate(flash, project);
                if (project.ListFlashOptions)
                {
                    // Only option names whose converted type the connected device supports are
                    // printed.
                    foreach (var (name, type) in Names.FlashOptionNames.Where(s => flash.Device.SupportedFlashOptions.Contains(s.Value.ConvertToOptionType())))
                        Terminal.WriteLine(name);
                    return;
                }

                // The range check follows the device connection because it needs the device memory
                // areas.
                CheckDataRange(flash, writeData, project);
                if (project.TransitionState)
                    writeData.SetOption(OptionDataType.DlmState, RfpConvert.UIntToByte((uint) project.DlmState, false));
                FlashWriter.PrepareDeviceStateTransition(flash, writeData, project);
                RunActions(flash, writeData, project);
            }
            finally
            {
                FlashWriter.DisconnectFromTool(flash, project);
            }
        }

        private static void RunActions(Flash flash, HexBuffer writeData, ProjectData project)
        {
            // Each action runs only when requested, in this fixed order; an exception stops all
            // later actions.
            if (project.Signature)
                FlashWriter.ShowDeviceSignature(flash);
            if (!project.OutputImageFileName.IsNullOrWhiteSpace())
                FlashWriter.WriteToImageFile(flash, writeData, project);
            if (project.BlankCheck || project.BlankCheckMode != BlankCheckModeType.None)
            {
                var blank = FlashWriter.BlankCheck(flash, project);
                // The device stops only in the matching case. For example, with StopWhenNotBlank
                // and data present, blank is false, so it throws and nothing is erased or
                // programmed. With only -blankcheck set, the mode is None and it never throws.
                if (blank ? project.BlankCheckMode == BlankCheckModeType.StopWhenBlank : project.BlankCheckMode == BlankCheckModeType.StopWhenNotBlank)
                    throw new RfpCliException($"Stopped by the blank check: the device is {(blank ? "blank" : "not blank")}");
            }

            // Erasing comes before programming, and the state transition comes after programming
            // and checksums.
            if (project.EraseChip)
                FlashWriter.EraseChip(flash);
            if (project.Erase)
                FlashWriter.Erase(flash, project);
            if (project.RunProgramUserData || project.RunVerifyUserData)
                FlashWriter.ProgramAndVerifyUserData(flash, writeData, project);
            if (project.RunProgramUserKey || project.RunVerifyUserKey)
                FlashWriter.ProgramAndVerifyUserKey(flash, writeData, project);
            if (project.RunProgramFlashOption || project.RunVerifyFlashOption)
                FlashWriter.ProgramAndVerifyFlashOption(flash, writeData, project);
            if (project.CheckSum || project.CheckSumFile)
                FlashWriter.CheckSum(flash, writeData, project);
            if (project.TransitionState)
                FlashWriter.TransitionState(flash, project);
            if (project.SwasRecover)
                FlashWriter.SwasRecover(flash);
            if (project.HasAnyReadAction)
                FlashWriter.Read(flash, project);
            if (project.HasAnyReadModifyWriteAction)
                FlashWriter.ReadModifyWrite(flash, project);
        }

        /// <summary>
        /// Checks that the loaded data lies in the device memory: an error, a warning with -nocheck-range, nothing with -nocheck-range-force.
        /// </summary>
        private static void CheckDataRange(Flash flash, HexBuffer writeData, ProjectData project)
        {
            // -nocheck-range-force skips the check completely.
            if (project.SkipCheckAreaOver)
                return;

            // Removing every device memory range from the data ranges leaves only the data that
            // lies outside the device.
            var outside = writeData.GetDataRanges().RemoveAddress(flash.Device.Memory.Areas.ToAddressRange()).ToArray();
            if (outside.Empty())
                return;

            var message = "Data out of the device memory: " + string.Join(", ", outside.Select(s => $"{s.Start:X8} - {s.End:X8}"));
            // Without -nocheck-range this is an error; with it, only a warning is written.
            if (!project.NoErrorCheckRange)
                throw new RfpCliException(message);

            Terminal.WriteWarningMessage(message);
        }
    }
}
