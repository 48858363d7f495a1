/*
 * Runs a command-line flash programming session through the Flash API and prints progress to the
 * Terminal. It loads user data from ProjectData into a HexBuffer, then opens the tool and connects
 * to the device. After that it can erase, blank check, program and verify, compute checksums,
 * change the device state, and read memory back to files or the screen. Each operation builds its
 * address ranges from the device memory areas that support it, narrowed by the project's include
 * and exclude ranges. ConnectToTool must run first because later methods read flash.Tool.
 * ConnectToDevice and SetupDeviceBaudrate write resolved defaults back into ProjectData.Speed, so
 * these calls share state through the project.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CaltaTor.FlashProgrammer.Api;
using CaltaTor.FlashProgrammer.CommandLine;
using CaltaTor.FlashProgrammer.DataType;
using Names = CaltaTor.FlashProgrammer.RFP.CLI.CommandLine.Names;

namespace CaltaTor.FlashProgrammer.RFP.CLI
{
 /// <summary>
 /// Holds no fields; all state moves through the Flash, HexBuffer and ProjectData arguments, so the
 /// order in which the caller invokes these methods is what links them.
 /// </summary>
 internal static class FlashWriter
 {
  /// <summary>
  /// Fills writeData in a fixed order: password, hex or image files, binary files, raw binary data,
  /// user keys, flash options, then the secure loader password. Binary files are loaded with
  /// FileFlags.Overwrite after the hex files, so their bytes replace hex content at the same
  /// addresses.
  /// </summary>
  public static void LoadUserData(HexBuffer writeData, ProjectData project)
  {
   // The password is set before any LoadFile call, so it is already in place when the files are
   // read.
   if (!project.FilePassword.IsNullOrWhiteSpace())
   {
    writeData.SetPassword(project.FilePassword);
   }

   //IMF
   if (project.HexFiles.Count > 1 && project.HexFiles.Any(RfpFile.IsImageFile))
   {
    // An image file must be the only hex file. A single image passes, and an image plus one more
    // file throws before anything is loaded.
    throw new ArgumentException("Multiple files cannot be specified with image file");
   }

   // Each file's size and CRC are printed before the load, with the CRC as eight hex digits, e.g.
   // 0x1234 prints as 00001234.
   foreach (var fileName in project.HexFiles)
   {
    var fileInfo = RfpFile.GetFileInfo(fileName);
    Terminal.WriteLine($"Load: {fileName.DP()} (Size={fileInfo.Size}, CRC={fileInfo.Crc:X8})");
    writeData.LoadFile(fileName);
   }

   //Binary File
   foreach (var file in project.BinaryFiles)
   {
    Terminal.WriteLine($"Load: {file.FileName.DP()} (Offset={file.Address:X8})");
    writeData.LoadBinary(file.FileName, file.Address, FileFlags.Overwrite);
   }

   //Binary Data
   foreach (var data in project.BinaryData)
   {
    writeData.Write(data.Address, data.Data);
   }

   //UserKey
   foreach (var file in project.UserKeyFiles)
   {
    Terminal.WriteLine($"Load: {file.FileName.DP()} (Offset={file.Address:X8})");
    // The check runs inside the loop after the name is printed, so with an image loaded the first
    // user key file throws. An empty UserKeyFiles list skips the check entirely.
    if (writeData.IsImageFileLoaded)
    {
     throw new ArgumentException(Messages.ImageFileWithUnusedOption("userkey"));
    }

    writeData.LoadUserKey(file.FileName, file.Address);
   }

   //FlashOption
   foreach (var pair in project.FlashOptions)
   {
    // Same rule as for user keys: any flash option entry combined with a loaded image file throws
    // at the first entry.
    if (writeData.IsImageFileLoaded)
    {
     throw new ArgumentException(Messages.ImageFileWithUnusedOption("flashoption"));
    }

    writeData.SetOption(pair.Key, pair.Value);
   }

   //SecureLoaderPassword
   if (project.KeyPassword.Length == project.SecureLoaderPasswordSize &&
       project.MacPassword.Length == project.SecureLoaderPasswordSize)
   {
    // Runs only when both passwords have exactly SecureLoaderPasswordSize bytes. For example, with
    // size 16, a 16-byte key and a 15-byte MAC set nothing and raise no error.
    writeData.SetSecureLoaderPassword(project.SecureLoaderPasswordSize, project.KeyPassword, project.MacPassword);
   }
  }

  /// <summary>
  /// Turns the areas into address ranges, keeps what lies inside RangeInclude, removes
  /// RangeExclude, then splits the result at the device's memory area boundaries so that no range
  /// spans two areas.
  /// </summary>
  private static AddressRange[] GetFilteredAddressRanges(Flash flash, IEnumerable<MemoryAreaInfo> memoryAreas,
                                                         ProjectData project)
  {
   var ranges = memoryAreas.ToAddressRange()
                           .FilterAddress(project.RangeInclude)
                           .RemoveAddress(project.RangeExclude)
                           .SplitByArea(flash.Device.Memory)
                           .ToArray();

   // An empty result becomes an ArgumentException, so callers never go on to an operation with
   // zero ranges.
   if (ranges.Empty())
   {
    throw new ArgumentException("No range for processing");
   }

   return ranges;
  }

  /// <summary>
  /// Each of these getters differs from the others only in the area capability it filters on before
  /// the shared filtering step.
  /// </summary>
  internal static AddressRange[] GetEraseAddressRanges(Flash flash, ProjectData project)
  {
   return GetFilteredAddressRanges(flash, flash.Device.Memory.Areas.Where(s => s.SupportsErase), project);
  }

  internal static AddressRange[] GetWriteAddressRanges(Flash flash, ProjectData project)
  {
   return GetFilteredAddressRanges(flash, flash.Device.Memory.Areas.Where(s => s.SupportsWrite), project);
  }

  internal static AddressRange[] GetBlankCheckAddressRanges(Flash flash, ProjectData project)
  {
   return GetFilteredAddressRanges(flash, flash.Device.Memory.Areas.Where(s => s.SupportsBlankCheck), project);
  }

  internal static AddressRange[] GetCheckSumAddressRanges(Flash flash, ProjectData project)
  {
   return GetFilteredAddressRanges(flash, flash.Device.Memory.Areas.Where(s => s.SupportsCheckSum), project);
  }

  internal static AddressRange[] GetReadAddressRanges(Flash flash, ProjectData project)
  {
   // Read uses every memory area with no capability filter.
   return GetFilteredAddressRanges(flash, flash.Device.Memory.Areas, project);
  }

  /// <summary>
  /// Starts from writable areas and keeps only the sorted, merged addresses of the Write32 and
  /// WriteBit items. It then aligns them to the device write unit and then to the erase unit.
  /// ReadModifyWrite reads and rewrites exactly these ranges, so bytes inside them that are not
  /// patched are written back with their read values.
  /// </summary>
  internal static AddressRange[] GetReadModifyWriteAddressRanges(Flash flash, ProjectData project)
  {
   var ranges = flash.Device.Memory.Areas.Where(s => s.SupportsWrite).ToAddressRange()
                     .FilterAddress(
                      project.Write32.Select(s => s.AddressRange).Concat(project.WriteBit.Select(s => s.AddressRange))
                             .SortAndMerge())
                     .AlignWriteUnit(flash.Device)
                     .AlignEraseUnit(flash.Device).ToArray();

   if (ranges.Empty())
   {
    throw new ArgumentException("No range for processing");
   }

   return ranges;
  }

  /// <summary>
  /// Needs -tool or -port. Each of the DTR and RTS lines maps Reset to its reset flag and
  /// ResetInvert to its invert flag; any other value adds no flag.
  /// </summary>
  public static void ConnectToTool(Flash flash, ProjectData project)
  {
   if (!project.ToolSpecified)
   {
    throw new ArgumentException("Option required: -tool or -port");
   }

   // default(OpenFlags) starts with no flags set.
   var openFlags = default(OpenFlags);

   if (project.DtrReset == ComPortReset.Reset)
   {
    openFlags |= OpenFlags.DtrReset;
   }

   if (project.DtrReset == ComPortReset.ResetInvert)
   {
    openFlags |= OpenFlags.DtrInvert;
   }

   if (project.RtsReset == ComPortReset.Reset)
   {
    openFlags |= OpenFlags.RtsReset;
   }

   if (project.RtsReset == ComPortReset.ResetInvert)
   {
    openFlags |= OpenFlags.RtsInvert;
   }

   // Open must come before the reads of flash.Tool below, which describe the tool just opened.
   flash.Open(project.Device, project.Tool, project.ToolName, project.Interface, openFlags);

   // The serial name is added in parentheses only when it is not blank, e.g. "Tool: name
   // (serial)".
   if (flash.Tool.SerialName.IsNullOrWhiteSpace())
   {
    Terminal.WriteLine("Tool: " + flash.Tool.Name);
   }
   else
   {
    Terminal.WriteLine("Tool: " + flash.Tool.Name + " (" + flash.Tool.SerialName + ")");
   }

   if (!flash.Tool.InterfaceName.IsNullOrWhiteSpace())
   {
    Terminal.WriteLine("Interface: " + flash.Tool.InterfaceName);
   }

   // The update line and the version line are independent, so after an update both can print.
   if (flash.Tool.IsUpdated)
   {
    Terminal.WriteLine("Tool Firmware Update: V" + flash.Tool.OldVersion + " -> V" + flash.Tool.Version);
   }

   if (flash.Tool.HasVersion)
   {
    Terminal.WriteLine("Tool Firmware Version: V" + flash.Tool.Version);
   }
  }

  public static void DisconnectFromTool(Flash flash, ProjectData project)
  {
   Terminal.WriteLine();
   // GoFinalize is used only when RunAfterDisconnect is set; otherwise Non is passed.
   flash.Close(project.RunAfterDisconnect ? CloseType.GoFinalize : CloseType.Non);
  }

  public static void OutputPowerSupply(Flash flash, ProjectData project)
  {
   // Tools without a power supply print nothing. A voltage of 0 or less prints OFF and never calls
   // SetPowerSupply. 3.3 prints "3.3V" and 5 prints "5.0V".
   if (flash.Tool.HasPowerSupply)
   {
    string text = "OFF";
    if (project.Voltage > 0)
    {
     flash.SetPowerSupply(project.Voltage);
     text = $"{project.Voltage:0.0}V";
    }

    Terminal.WriteLine("Emulator power supply: " + text);
   }
  }

  /// <summary>
  /// Authentication entries are passed to the Flash object before Connect so they are available
  /// during the connect.
  /// </summary>
  public static void ConnectToDevice(Flash flash, ProjectData project, HexBuffer writeData)
  {
   foreach (var pair in project.Authentication)
   {
    flash.SetConnectInfo(pair.Key, pair.Value);
   }

   // High Level Mode Entry Pin
   if (flash.Tool.HasUserIO && project.ModeEntry == ModeEntryType.High)
   {
    // The mode pin is driven only when the tool has user I/O and high-level mode entry is chosen;
    // both conditions must hold.
    flash.SetModePin(project.ModeEntryPort);

    System.Threading.Thread.Sleep(10); //'For electrical characteristics wait for 10 m sec
   }

   var flags = default(ConnectFlags);

   if (project.WideVoltage) // Wide Voltage Mode
   {
    flags |= ConnectFlags.WideVoltageMode;
   }

   // Exactly one endian flag is always set; every value other than Big selects LittleEndian.
   if (project.Endianness == EndiannessType.Big)
   {
    flags |= ConnectFlags.BigEndian;
   }
   else
   {
    flags |= ConnectFlags.LittleEndian;
   }

   // SvrOverride takes precedence: when both options are set, only the override flag is added.
   if (project.SvrOverride)
   {
    flags |= ConnectFlags.SvrOverride;
   }
   else if (project.SvrDisable)
   {
    flags |= ConnectFlags.SvrDisable;
   }

   if (project.IsRL78LPDF)
   {
    flags |= ConnectFlags.UseSetClockCommand;
   }

   // Speed stays 0 for non-RL78 devices. For RL78 with no speed set, the default initial baud rate
   // is written back to project.Speed, so SetupDeviceBaudrate later finds a nonzero speed and
   // keeps it instead of using its own default.
   var speed = 0;
   if (flash.DeviceType.IsRL78Family())
   {
    if (project.Speed == 0)
    {
     project.Speed = flash.DefaultInitialBaudrate;
    }

    speed = project.Speed;
   }

   flash.Connect(project.ModeEntry, speed, flags, writeData);
  }

  /// <summary>
  /// Runs only when the device reports that clock setup is required. InputClock 0 means unset: it
  /// is asked from the user when the device gives a range, and otherwise set to the range minimum.
  /// The value is in Hz, e.g. 12000000 prints "12 MHz".
  /// </summary>
  public static void SetupDeviceClock(Flash flash, ProjectData project)
  {
   flash.GetClockInfo(out var clockInfo);
   if (clockInfo.IsSetupRequired)
   {
    if (project.InputClock == 0)
    {
     if (clockInfo.HasRangeInputClock)
     {
      project.InputClock = QueryInputClock(clockInfo);
     }
     else
     {
      project.InputClock = clockInfo.InputClock.Min;
     }
    }

    // InputClock can still be 0 here if the minimum is 0. The print is then skipped, but
    // SetupClock is still called.
    if (project.InputClock > 0)
    {
     Terminal.WriteLine($"Main Clock: {project.InputClock / 1000000.0} MHz");
    }

    flash.SetupClock(project.InputClock, 0, 0);
   }
  }

  /// <summary>
  /// Repeats the prompt until the value falls in the device range. Blank input raises a
  /// ProcessCanceled RfpException. The prompt shows the bounds in MHz, e.g. 1000000 to 20000000
  /// shows "(1.0 - 20.0)", and the answer is converted with scale 1000000 into the Hz unit
  /// InputClock uses.
  /// </summary>
  private static int QueryInputClock(ClockInfo clockInfo)
  {
   var result = 0;
   do
   {
    var clock = Terminal.Query($"Main clock [MHz] ({clockInfo.InputClock.Min / 1000000.0:0.0} - {clockInfo.InputClock.Max / 1000000.0:0.0})");
    if (clock.IsNullOrWhiteSpace())
    {
     throw new RfpException(ApiErrorCode.ProcessCanceled, "User Cancelled");
    }

    result = clock.ToIntegerWithFloatingPoint(1000000);
   }
   while (!clockInfo.InputClock.InRange(result));

   return result;
  }

  public static void SetupDeviceBaudrate(Flash flash, ProjectData project)
  {
   flash.GetBaudrateInfo(out var baudrateInfo);
   // A speed of 0 is replaced by the device default; a speed already resolved in ConnectToDevice
   // is kept.
   if (project.Speed == 0)
   {
    project.Speed = baudrateInfo.DefaultBaudrate;
   }

   if (flash.Tool.HasSpeed)
   {
    // Printed with group separators, e.g. 115200 shows "115,200 bps".
    Terminal.WriteLine($"Speed: {project.Speed:#,0} bps");
   }

   if (baudrateInfo.IsSetupRequired)
   {
    flash.SetupBaudrate(project.Speed);
   }

   // GetDeviceInfo runs after any baud rate setup, and flash.Device.DeviceName is read only after
   // it.
   flash.GetDeviceInfo();
   Terminal.WriteLine("Connected to " + flash.Device.DeviceName);
  }

  private static bool NeedsAutomaticStateTransition(ProjectData project)
  {
   // True when any erase, write, verify or memory read action is planned, or an explicit state
   // transition is requested.
   return project.HasActionWithDeviceErase || project.HasActionWithDeviceWrite ||
          project.HasActionWithDeviceVerify || project.HasActionWithDeviceMemoryRead || project.TransitionState;
  }

  /// <summary>
  /// Applies only to TrustZone devices. The state is read once at entry with information events
  /// suppressed. The DlmState option is then checked with ValidateOnly when a transition is
  /// requested or programming carries that option. Finally, an Erased device moves to Locked before
  /// any access action.
  /// </summary>
  public static void PrepareDeviceStateTransition(Flash flash, HexBuffer writeData, ProjectData project)
  {
   if (flash.Device.HasTrustZone)
   {
    flash.SuppressInformationEvent = true;
    var state = flash.ReadState();
    if (project.TransitionState || (project.Program && writeData.HasOption(OptionDataType.DlmState)))
    {
     Terminal.Write("Checking whether the state transition is possible: ");
     // ValidateOnly asks for the check without writing; "OK" is printed only after the call
     // returns.
     flash.WriteDeviceOption(writeData, OptionDataType.DlmState, WriteDeviceOptionFlags.ValidateOnly);
     Terminal.WriteLine("OK");
    }

    flash.SuppressInformationEvent = false;

    if (state == DlmStateType.Erased && NeedsAutomaticStateTransition(project))
    {
     // Passes false for the second argument; unlike TransitionState, this automatic step does not
     // take project.UseUniqueID.
     flash.WriteState(DlmStateType.Locked, false);
    }
   }
  }

  public static void TransitionState(Flash flash, ProjectData project)
  {
   // Writes the state the project asks for, with the project's UseUniqueID choice.
   flash.WriteState(project.DlmState, project.UseUniqueID);
   Terminal.WriteLine();
  }

  public static void ShowDeviceSignature(Flash flash)
  {
   Terminal.WriteLine("Signature:");

   // Each signature field is printed only when it is not blank.
   if (!flash.Device.DeviceName.IsNullOrWhiteSpace())
   {
    Terminal.WriteLine("Device: " + flash.Device.DeviceName);
   }

   if (!flash.Device.DeviceVersion.IsNullOrWhiteSpace())
   {
    Terminal.WriteLine("Firmware Version: " + flash.Device.DeviceVersion);
   }

   if (!flash.Device.DeviceID.IsNullOrWhiteSpace())
   {
    Terminal.WriteLine("Unique ID: " + flash.Device.DeviceID);
   }

   if (!flash.Device.DeviceCode.IsNullOrWhiteSpace())
   {
    Terminal.WriteLine("Device Code: " + flash.Device.DeviceCode);
   }

   // On TrustZone devices, also prints the current state and whether each of the three scramble
   // keys is present, with information events suppressed during these queries.
   if (flash.Device.HasTrustZone)
   {
    flash.SuppressInformationEvent = true;
    Terminal.Write("Current state: ");
    Terminal.WriteLine(flash.ReadState().DisplayName());
    Terminal.Write("SECDBG Key Injection: ");
    Terminal.WriteLine(flash.HasStateKeyInDevice(OptionDataType.SecDbgScrambleKey).ToYesNoString());
    Terminal.Write("NONSECDBG Key Injection: ");
    Terminal.WriteLine(flash.HasStateKeyInDevice(OptionDataType.NonSecDbgScrambleKey).ToYesNoString());
    Terminal.Write("RMA Key Injection: ");
    Terminal.WriteLine(flash.HasStateKeyInDevice(OptionDataType.RmaScrambleKey).ToYesNoString());

    flash.SuppressInformationEvent = false;
   }

   Terminal.WriteLine();
   Terminal.WriteLine("Memory Info:");
   foreach (var area in flash.Device.Memory.Areas)
   {
    // Start and end addresses print as eight hex digits, e.g. 00000000 - 0003FFFF.
    Terminal.WriteLine(
     $"{area.StartAddress:X8} - {area.EndAddress:X8}: {area.Name} (Block Size: {area.BlockSize.ToByteSizeWithUnit()})");
   }

   Terminal.WriteLine();
  }

  /// <summary>
  /// Returns true only when every checked range or area is blank. A single non-blank result makes
  /// it false, but the loop still goes on and reports every remaining range.
  /// </summary>
  public static bool BlankCheck(Flash flash, ProjectData project)
  {
   var allBlank = true;
   var ranges = GetBlankCheckAddressRanges(flash, project);
   Terminal.WriteLine(EventProcessType.BlankChecking.DisplayName());
   flash.SuppressInformationEvent = true;
   // Devices with range blank check get each range aligned to the write unit. Other devices are
   // checked per area type covering the ranges, so a range that covers only part of an area still
   // checks the whole area.
   if (flash.Device.SupportsRangeBlankCheck)
   {
    foreach (var range in ranges.AlignWriteUnit(flash.Device))
    {
     Terminal.Write($"{flash.RangeLogMessage(range)}: ");
     flash.BlankCheck(range, out var ret);

     if (!ret)
     {
      allBlank = false;
     }

     Terminal.WriteLine(ret ? "Blank" : "Not Blank");
    }
   }
   else
   {
    foreach (var areaType in flash.Device.Memory.GetAreaTypes(ranges))
    {
     Terminal.Write($"{flash.RangeLogMessage(areaType)}: ");
     flash.BlankCheck(areaType, out var ret, out _);

     if (!ret)
     {
      allBlank = false;
     }


     Terminal.WriteLine(ret ? "Blank" : "Not Blank");

    }

   }

   flash.SuppressInformationEvent = false;
   Terminal.WriteLine();
   return allBlank;
  }

  public static void Erase(Flash flash, ProjectData project)
  {
   // Only erasable areas within the include and exclude filters are erased; an empty selection
   // throws before Erase is called.
   var ranges = GetEraseAddressRanges(flash, project);

   flash.Erase(ranges);

   Terminal.WriteLine();
  }

  /// <summary>
  /// Fills writeData in place, using it as both source and destination for the write ranges. It
  /// then saves the buffer as an RFP image file, creating the output directory first and
  /// overwriting any existing file.
  /// </summary>
  public static void WriteToImageFile(Flash flash, HexBuffer writeData, ProjectData project)
  {
   var ranges = GetWriteAddressRanges(flash, project);

   var hexFillFlags = default(FlashFlags);
   if (project.FillCodeFlash)
   {
    hexFillFlags |= FlashFlags.HexFillCF;
   }

   if (project.FillDataFlash)
   {
    hexFillFlags |= FlashFlags.HexFillDF;
   }

   flash.WriteToHexBuffer(writeData, writeData, ranges, hexFillFlags);

   Terminal.WriteLine("Write to file: " + project.OutputImageFileName);
   FilePath.CreateFileDirectory(project.OutputImageFileName);
   writeData.SaveFile(project.OutputImageFileName, FileType.RfpImageFile, SaveFileFlags.Overwrite);

   Terminal.WriteLine();
  }

  /// <summary>
  /// Program path: fill flags plus optional NoEraseRequired, VerifyAfterWrite, VerifyByTransfer and
  /// SkipVerifyID. When only verify is requested, Verify runs with fill, transfer and skip-ID
  /// flags. With neither option set, only a blank line is printed.
  /// </summary>
  public static void ProgramAndVerifyUserData(Flash flash, HexBuffer writeData, ProjectData project)
  {
   var ranges = GetWriteAddressRanges(flash, project);

   var hexFillFlags = default(FlashFlags);
   if (project.FillCodeFlash)
   {
    hexFillFlags |= FlashFlags.HexFillCF;
   }

   if (project.FillDataFlash)
   {
    hexFillFlags |= FlashFlags.HexFillDF;
   }

   if (project.RunProgramUserData)
   {
    var flags = hexFillFlags;
    if (project.SkipErase)
    {
     flags |= FlashFlags.NoEraseRequired;
    }

    if (project.RunVerifyUserData)
    {
     flags |= FlashFlags.VerifyAfterWrite;
    }

    if (project.VerifyByTransfer)
    {
     flags |= FlashFlags.VerifyByTransfer;
    }

    if (project.SkipVerifyID)
    {
     flags |= FlashFlags.SkipVerifyID;
    }

    flash.Write(writeData, ranges, flags);
   }
   else if (project.RunVerifyUserData)
   {
    // Verify-only path: erase and verify-after-write flags do not apply, so only fill, transfer
    // and skip-ID flags are carried.
    var flags = hexFillFlags;
    if (project.VerifyByTransfer)
    {
     flags |= FlashFlags.VerifyByTransfer;
    }

    if (project.SkipVerifyID)
    {
     flags |= FlashFlags.SkipVerifyID;
    }

    flash.Verify(writeData, ranges, flags);
   }

   Terminal.WriteLine();
  }

  /// <summary>
  /// Programs the UserKey area, verifying after write when asked. Verify alone uses
  /// FlashFlags.None.
  /// </summary>
  public static void ProgramAndVerifyUserKey(Flash flash, HexBuffer writeData, ProjectData project)
  {
   if (project.RunProgramUserKey)
   {
    var flags = default(FlashFlags);
    if (project.RunVerifyUserKey)
    {
     flags |= FlashFlags.VerifyAfterWrite;
    }

    flash.Write(writeData, AreaType.UserKey, flags);
   }
   else if (project.RunVerifyUserKey)
   {
    flash.Verify(writeData, AreaType.UserKey, FlashFlags.None);
   }

   Terminal.WriteLine();
  }

  /// <summary>
  /// Same pattern for the Option area, except that SkipVerifyID applies to both the program path
  /// and the verify-only path.
  /// </summary>
  public static void ProgramAndVerifyFlashOption(Flash flash, HexBuffer writeData, ProjectData project)
  {
   if (project.RunProgramFlashOption)
   {
    var flags = default(FlashFlags);
    if (project.RunVerifyFlashOption)
    {
     flags |= FlashFlags.VerifyAfterWrite;
    }

    if (project.SkipVerifyID)
    {
     flags |= FlashFlags.SkipVerifyID;
    }

    flash.Write(writeData, AreaType.Option, flags);
   }
   else if (project.RunVerifyFlashOption)
   {
    var flags = default(FlashFlags);
    if (project.SkipVerifyID)
    {
     flags |= FlashFlags.SkipVerifyID;
    }

    flash.Verify(writeData, AreaType.Option, flags);
   }

   Terminal.WriteLine();
  }

  public static void CheckSum(Flash flash, HexBuffer writeData, ProjectData project)
  {
   var sumType = flash.Device.DefaultChecksumType;
   // Uses CRC32 only when asked for and supported by the device; otherwise the device default is
   // used without a warning.
   if (project.UseCrc && flash.Device.SupportsChecksumTypes.Contains(SumTypes.Crc32))
   {
    sumType = SumTypes.Crc32;
   }

   // Device and file checksums use the same ranges and sum type, so their printed lines can be
   // compared entry by entry. The returned lists are not used here.
   var ranges = GetCheckSumAddressRanges(flash, project);
   if (project.CheckSum)
   {
    Terminal.WriteLine("Calculating checksum of the device (" + sumType.DisplayName() + ")");
    ProcessCheckSum(flash, ranges, sumType, writeData, false);
    Terminal.WriteLine();
   }

   if (project.CheckSumFile)
   {
    Terminal.WriteLine("Calculating checksum of the file (" + sumType.DisplayName() + ")");
    ProcessCheckSum(flash, ranges, sumType, writeData, true);
    Terminal.WriteLine();
   }

   Terminal.WriteLine();
  }

  /// <summary>
  /// Sum types that support ranges are computed per range aligned to the checksum unit. Other types
  /// are computed per area type covering the ranges. File sums come from the HexBuffer for ranges
  /// and from flash.HexChecksum for areas. Device sums come from flash.Checksum in both cases.
  /// </summary>
  private static IEnumerable<uint> ProcessCheckSum(Flash flash, IEnumerable<AddressRange> targetRanges, SumTypes sumType,
                                                   HexBuffer hexBuffer, bool isFileSum)
  {
   var checkSumList = new List<uint>();

   flash.SuppressInformationEvent = true;
   if (sumType.SupportsRangeCheckSum())
   {
    foreach (var range in targetRanges.AlignCheckSumUnit(flash.Device))
    {
     Terminal.Write($"{flash.RangeLogMessage(range)}: ");

     uint chk;
     if (isFileSum)
     {
      hexBuffer.GetChecksum(sumType, range, out chk);
     }
     else
     {
      flash.Checksum(sumType, range, out chk);
     }

     // A 2-byte sum prints four hex digits and any other size prints eight, e.g. 0x1A2B shows
     // "1A2B" or "00001A2B".
     Terminal.WriteLine(sumType.CheckSumSize() == 2 ? $"{chk:X4}" : $"{chk:X8}");
     checkSumList.Add(chk);
    }
   }
   else
   {
    foreach (var areaType in flash.Device.Memory.GetAreaTypes(targetRanges))
    {
     Terminal.Write($"{flash.RangeLogMessage(areaType)}: ");

     uint checkSum;
     if (isFileSum)
     {
      flash.HexChecksum(hexBuffer, sumType, areaType, out checkSum);
     }
     else
     {
      flash.Checksum(sumType, areaType, out checkSum);
     }

     Terminal.WriteLine(sumType.CheckSumSize() == 2 ? $"{checkSum:X4}" : $"{checkSum:X8}");
     checkSumList.Add(checkSum);
    }
   }

   flash.SuppressInformationEvent = false;

   return checkSumList;
  }

  public static void EraseChip(Flash flash)
  {
   // Erases AreaType.All directly, with no include or exclude filtering.
   flash.Erase(AreaType.All);
   Terminal.WriteLine();
  }

  public static void SwasRecover(Flash flash)
  {
   flash.SwasRecover();
   Terminal.WriteLine();
  }

  /// <summary>
  /// Reads the aligned ranges into a fresh buffer, applies the Write32 words, then the WriteBit
  /// edits, and writes back with verify. WriteBit runs second, so a bit edit on an address also set
  /// by Write32 acts on the new word.
  /// </summary>
  public static void ReadModifyWrite(Flash flash, ProjectData project)
  {
   using var writeData = new HexBuffer();

   var ranges = GetReadModifyWriteAddressRanges(flash, project);

   var isBigEndian = project.Endianness == EndiannessType.Big;

   flash.Read(writeData, ranges);

   foreach (var item in project.Write32)
   {
    // Each 32-bit value is converted to bytes in the project's endianness before it is stored.
    writeData.Write(item.Address, item.Data.UIntToByte(isBigEndian));
   }

   foreach (var item in project.WriteBit)
   {
    // Reads the current word, lets the item apply its bits, and stores the result in the same byte
    // order.
    var val = writeData.ReadUInt(item.Address, isBigEndian);
    writeData.WriteUInt(item.Address, item.ApplyBit(val), isBigEndian);
   }

   flash.Write(writeData, ranges, FlashFlags.VerifyAfterWrite);

   Terminal.WriteLine();
  }

  /// <summary>
  /// Can produce up to four outputs in turn: a full read file, binary range files, on-screen memory
  /// views and flash options. Each read uses its own buffer, which is disposed at the end of its
  /// block.
  /// </summary>
  public static void Read(Flash flash, ProjectData project)
  {
   if (!project.ReadFileName.IsNullOrWhiteSpace())
   {
    using var writeData = new HexBuffer();

    var ranges = GetReadAddressRanges(flash, project);

    // With SkipBlankRead, NotReadBlank is passed to the read; otherwise no read flags are used.
    flash.Read(writeData, ranges, project.SkipBlankRead ? ReadFlags.NotReadBlank : ReadFlags.None);
    Terminal.WriteLine("Save file: " + project.ReadFileName);
    FilePath.CreateFileDirectory(project.ReadFileName);
    writeData.SaveFile(project.ReadFileName, project.Format, SaveFileFlags.Overwrite);

    Terminal.WriteLine();
   }

   foreach (var read in project.ReadBinary)
   {
    using var writeData = new HexBuffer();
    var range = read.AddressRange;
    flash.Read(writeData, range);
    Terminal.WriteLine("Save file: " + read.FileName);
    FilePath.CreateFileDirectory(read.FileName);
    // The range size is cast to int for SaveBinary, and only that span from range.Start is saved.
    writeData.SaveBinary(read.FileName, range.Start, (int) range.Size, FileFlags.Overwrite);

    Terminal.WriteLine();
   }

   foreach (var read in project.ReadView)
   {
    using var writeData = new HexBuffer();
    var range = read.AddressRange;
    flash.Read(writeData, range);
    // Reads back with FillBlank for ViewMemory, which groups the bytes by ViewSize in the
    // project's endianness.
    var buffer = writeData.Read(range.Start, (int) range.Size, GetDataFlags.FillBlank);
    Terminal.WriteLine();
    Terminal.ViewMemory(range.Start, buffer, (uint) project.ViewSize, project.Endianness == EndiannessType.Big);
    Terminal.WriteLine();
   }

   if (project.ReadFlashOptions)
   {
    ReadFlashOptions(flash);
    Terminal.WriteLine();
   }
  }

  /// <summary>
  /// Reads the Option area and prints each option the device supports that is present in the
  /// buffer. The switch picks the formatter per option type, and a supported type with no case
  /// throws InvalidOperationException.
  /// </summary>
  private static void ReadFlashOptions(Flash flash)
  {
   using var writeData = new HexBuffer();

   flash.Read(writeData, AreaType.Option);
   Terminal.WriteLine();
   Terminal.WriteLine("[Read flash options]");

   foreach (var optionDataType in flash.Device.SupportedFlashOptions)
   {
    if (writeData.HasOption(optionDataType))
    {
     Terminal.Write(optionDataType.DisplayName() + ": ");
     switch (optionDataType)
     {
      case OptionDataType.OptionByte:
      case OptionDataType.OptionByteEx:
       WriteFlashOptionStringUIntArray(writeData, optionDataType);
       break;
      case OptionDataType.AccessWindowFlags:
       WriteFlashOptionStringFlag(writeData, optionDataType, Names.AccessWindowFlagParameters);
       break;
      case OptionDataType.Protect:
       WriteFlashOptionStringFlag(writeData, optionDataType, Names.ProtectFlagParameters);
       break;
      case OptionDataType.ID:
      case OptionDataType.CFPW:
      case OptionDataType.DFPW:
       WriteFlashOptionStringByteArray(writeData, optionDataType);
       break;
      case OptionDataType.AccessWindow:
      case OptionDataType.LockBit:
      case OptionDataType.OTP:
      case OptionDataType.ReadProtection:
       WriteFlashOptionStringUIntArray(writeData, optionDataType);
       break;
      case OptionDataType.DlmState:
       WriteFlashOptionStringState(writeData, optionDataType, Names.DlmStateParameters);
       break;
      case OptionDataType.BOUNDARY:
       WriteFlashOptionStringIntegerArray(writeData, optionDataType);
       break;
      case OptionDataType.ReadProtectionFlags:
       WriteFlashOptionStringFlag(writeData, optionDataType, Names.ReadProtectionFlagParameters);
       break;
      case OptionDataType.ExtraOption:
       WriteFlashOptionStringByteArray(writeData, optionDataType);
       break;
      case OptionDataType.ExtraOptionFlags:
       WriteFlashOptionStringFlag(writeData, optionDataType, Names.ExtraOptionFlagParameters);
       break;
      case OptionDataType.SecDbgScrambleKey:
      case OptionDataType.NonSecDbgScrambleKey:
      case OptionDataType.RmaScrambleKey:
       WriteFlashOptionStringByteArray(writeData, optionDataType);
       break;
      default:
       throw new InvalidOperationException($"Unknown flash option: {optionDataType}");
     }
    }
   }
  }

  private static void WriteFlashOptionStringUIntArray(HexBuffer readBuffer, OptionDataType type)
  {
   readBuffer.GetOption(type, out uint[] dataArray);
   // Comma-separated eight-digit hex, e.g. {0x1F, 0xFF00} prints "0000001F,0000FF00".
   Terminal.WriteLine(string.Join(',', dataArray.Select(s => $"{s:X8}")));
  }

  private static void WriteFlashOptionStringIntegerArray(HexBuffer readBuffer, OptionDataType type)
  {
   readBuffer.GetOption(type, out uint[] dataArray);
   // Same values as decimal, e.g. {16, 256} prints "16,256".
   Terminal.WriteLine(string.Join(',', dataArray.Select(s => $"{s}")));
  }

  private static void WriteFlashOptionStringByteArray(HexBuffer readBuffer, OptionDataType type)
  {
   readBuffer.GetOption(type, out byte[] byteArray);

   // BitConverter gives "0A-FF" for {0x0A, 0xFF}; removing the dashes prints "0AFF".
   Terminal.WriteLine(BitConverter.ToString(byteArray).Replace("-", ""));
  }

  /// <summary>
  /// Boxes the raw uint and unboxes it as T, which requires T's underlying type to be uint. It
  /// lists every dictionary name whose value is contained in the flag. An entry with value 0 always
  /// matches, since HasFlag(0) is true. With no option or no match it prints "none".
  /// </summary>
  private static void WriteFlashOptionStringFlag<T>(HexBuffer readBuffer, OptionDataType type,
                                                    IReadOnlyDictionary<string, T> commandLineParameters) where T : Enum
  {
   var flagList = new List<string>();
   if (readBuffer.GetOption(type, out uint rawFlag))
   {
    var flag = (T) (object) rawFlag;
    flagList.AddRange(commandLineParameters.Where(s => flag.HasFlag(s.Value)).Select(s => s.Key));
   }

   if (flagList.Any())
   {
    Terminal.WriteLine(string.Join(',', flagList));
   }
   else
   {
    Terminal.WriteLine("none");
   }
  }

  /// <summary>
  /// Uses the same cast and matching as the flag printer, but prints only the first matching name
  /// in dictionary order, in upper case. With no option or no match it prints nothing.
  /// </summary>
  private static void WriteFlashOptionStringState<T>(HexBuffer readBuffer, OptionDataType type,
                                                     IReadOnlyDictionary<string, T> commandLineParameters) where T : Enum
  {
   if (readBuffer.GetOption(type, out uint rawFlag))
   {
    var flag = (T) (object) rawFlag;
    var list = commandLineParameters.Where(s => flag.HasFlag(s.Value)).Select(s => s.Key).ToArray();

    if (list.Any())
    {
     Terminal.WriteLine(list[0].ToUpperInvariant());
    }
   }
  }
 }
}
