// Stand-in for the Elmerex Flash API: the E1, E2, E2 Lite, J-Link, USB and serial port tools and the target
// microcontrollers cannot be had here. This class simulates one connected tool of each type and one device per
// DeviceType. Each device's flash memory, flash options, DLM state and keys live in an RPI file in the folder
// ELMEREX_SIM_DIR (default: elmerex-sim in the temp folder), so what one run programs the next run reads.
// The driver events carry the bytes of the simulated commands and replies.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CaltaTor.FlashProgrammer.DataType;

namespace CaltaTor.FlashProgrammer.Api
{
    /// <summary>
    /// Simulates the tools and the target devices.
    /// </summary>
    public class Flash
    {
        // Field
        // =====

        #region Private fields

        private static readonly DlmStateType[] StateOrder = [DlmStateType.CM, DlmStateType.SSD, DlmStateType.NSECSD, DlmStateType.DPL, DlmStateType.LCK_DBG, DlmStateType.LCK_BOOT];

        private readonly Dictionary<SecurityType, byte[]> _connectInfo = new();

        private HexBuffer? _memory;

        #endregion

        // Event
        // =====

        #region Events

        public event FlashEventHandler<FlashBeginEventArgs>? OnFlashBegin;

        public event FlashEventHandler<FlashEndEventArgs>? OnFlashEnd;

        public event FlashCancelEventHandler<FlashProgressChangedEventArgs>? OnFlashProgressChanged;

        public event FlashEventHandler<FlashAreaChangedEventArgs>? OnFlashAreaChanged;

        public event FlashEventHandler<FlashWarningEventArgs>? OnFlashWarning;

        public event FlashCancelEventHandler<QueryIDEventArgs>? OnQueryID;

        public event FlashEventHandler<DriverSendRecvEventArgs>? OnDriverSendToDevice;

        public event FlashEventHandler<DriverSendRecvEventArgs>? OnDriverRecvFromDevice;

        #endregion

        // Property
        // ========

        #region Public properties

        public ToolInfo Tool { get; private set; } = new();

        public DeviceType DeviceType { get; private set; }

        public int DefaultInitialBaudrate => 115200;

        public DeviceInfo Device { get; private set; } = new();

        /// <summary>
        /// Gets or sets whether the begin, end and area events are left out.
        /// </summary>
        public bool SuppressInformationEvent { get; set; }

        private HexBuffer Memory => _memory ?? throw new RfpException(ApiErrorCode.NotConnected, "The device is not connected");

        private string SimulationFile => Path.Combine(Environment.GetEnvironmentVariable("ELMEREX_SIM_DIR") ?? Path.Combine(Path.GetTempPath(), "elmerex-sim"), $"{DeviceType}.rpi");

        #endregion

        // Method
        // ======

        #region Tool

        /// <summary>
        /// Gets the serial names of the connected tools of a type: one simulated tool each.
        /// </summary>
        public static string[] GetConnectedTools(CommType type) => [type == CommType.Uart ? "COM1" : $"{type.ToString().ToUpperInvariant()}SIM001"];

        public void Open(DeviceType device, CommType tool, string name, InterfaceType interfaceType, OpenFlags flags)
        {
            var serial = GetConnectedTools(tool)[0];
            if (!name.IsNullOrWhiteSpace() && !name.Equals(serial, StringComparison.OrdinalIgnoreCase))
                throw new RfpException(ApiErrorCode.ToolNotFound, $"Tool not found: {tool.DisplayName()} ({name})");

            DeviceType = device;
            Tool = new ToolInfo
            {
                Type = tool, Name = tool.DisplayName(), SerialName = serial, InterfaceName = interfaceType.DisplayName(),
                HasVersion = tool != CommType.Uart, Version = "1.00.00",
                HasPowerSupply = tool is CommType.E1 or CommType.E2 or CommType.E2Lite,
                HasUserIO = tool == CommType.E2, HasSpeed = tool != CommType.Usb,
            };
            Send(0x01, [(byte) device, (byte) tool, (byte) interfaceType, (byte) flags]);
        }

        /// <summary>
        /// Disconnects; the memory of a connected device is saved for the next run.
        /// </summary>
        public void Close(CloseType type)
        {
            Send(0x02, [(byte) type]);
            if (_memory == null)
                return;

            Begin(EventProcessType.DisconnectDevice);
            FilePath.CreateFileDirectory(SimulationFile);
            _memory.SaveFile(SimulationFile, FileType.RfpImageFile, SaveFileFlags.Overwrite);
            _memory.Dispose();
            _memory = null;
            End();
        }

        public void SetPowerSupply(double voltage) => Send(0x03, [(byte) (voltage * 10)]);

        public void SetConnectInfo(SecurityType type, byte[] code) => _connectInfo[type] = code;

        public void SetModePin(ModeEntryPort port)
        {
            Send(0x04, new[] { port.IO0, port.IO1, port.IO2, port.IO3, port.IO4, port.IO5 }.Select(s => (byte) s.Level).ToArray());
        }

        #endregion

        #region Connection

        /// <summary>
        /// Connects to the device; a programmed ID code must be given with the connect information or answered to the query.
        /// </summary>
        public void Connect(ModeEntryType mode, int speed, ConnectFlags flags, HexBuffer data)
        {
            Begin(EventProcessType.ConnectDevice);
            Send(0x05, [(byte) mode, .. U32((uint) speed), .. U32((uint) flags)]);
            if (data.KeyPassword.Any())
                Send(0x06, [.. data.KeyPassword, .. data.MacPassword]);
            foreach (var (type, code) in _connectInfo)
                Send(0x07, [(byte) type, .. code]);

            var memory = new HexBuffer();
            if (File.Exists(SimulationFile))
                memory.LoadFile(SimulationFile);
            else if (DeviceType == DeviceType.RA)
                memory.SetOption(OptionDataType.DlmState, U32((uint) DlmStateType.CM));

            if (memory.GetOption(OptionDataType.ID, out byte[] id) && id.Any(s => s != 0xFF))
            {
                var given = _connectInfo.GetValueOrDefault(SecurityType.IDCode);
                while (given == null || !given.SequenceEqual(id))
                {
                    OnFlashWarning?.Invoke(this, new FlashWarningEventArgs(ApiWarningCode.IDAuthentication));
                    var query = new QueryIDEventArgs(SecurityType.IDCode, id.Length);
                    if ((OnQueryID?.Invoke(this, query) ?? 1) != 0)
                        throw new RfpException(ApiErrorCode.Authentication, "ID authentication failed");
                    given = query.ID;
                    Send(0x07, [(byte) SecurityType.IDCode, .. given]);
                }
            }

            _memory = memory;
            End();
        }

        public void GetClockInfo(out ClockInfo clockInfo)
        {
            clockInfo = DeviceType == DeviceType.RX
                ? new ClockInfo { IsSetupRequired = true, HasRangeInputClock = true, InputClock = new ClockRange(8000000, 24000000) }
                : new ClockInfo();
        }

        public void SetupClock(int inputClock, int systemClock, int peripheralClock)
        {
            GetClockInfo(out var clockInfo);
            if (clockInfo.HasRangeInputClock && !clockInfo.InputClock.InRange(inputClock))
                throw new RfpException(ApiErrorCode.NotSupported, $"Main clock out of range: {inputClock / 1000000.0} MHz");
            Send(0x08, U32((uint) inputClock));
        }

        public void GetBaudrateInfo(out BaudrateInfo baudrateInfo)
        {
            baudrateInfo = new BaudrateInfo
            {
                DefaultBaudrate = 1000000, IsSetupRequired = Tool.HasSpeed,
                Baudrates = DeviceType.IsRL78Family() ? [115200, 250000, 500000, 1000000] : [115200, 250000, 500000, 1000000, 1500000, 2000000],
            };
        }

        public void SetupBaudrate(int speed)
        {
            GetBaudrateInfo(out var baudrateInfo);
            if (!baudrateInfo.Baudrates.Contains(speed))
                throw new RfpException(ApiErrorCode.NotSupported, $"Speed not supported: {speed} bps");
            Send(0x09, U32((uint) speed));
        }

        public void GetDeviceInfo()
        {
            Send(0x0A, []);
            Device = CreateDevice(DeviceType);
        }

        #endregion

        #region Memory

        public void Erase(IEnumerable<AddressRange> ranges)
        {
            Begin(EventProcessType.Erasing);
            ForEach(ranges.AlignEraseUnit(Device), range =>
            {
                Send(0x10, [.. U32(range.Start), .. U32(range.End)]);
                Memory.Clear(range);
            });
            End();
        }

        /// <summary>
        /// Erases the areas of a type; <see cref="AreaType.All"/> also clears the flash options but the DLM state.
        /// </summary>
        public void Erase(AreaType type)
        {
            Begin(EventProcessType.Erasing);
            foreach (var area in Areas(type))
            {
                Area(new FlashAreaChangedEventArgs { Area = area.Type, HasArea = true });
                Send(0x10, [.. U32(area.StartAddress), .. U32(area.EndAddress)]);
                Memory.Clear(new AddressRange(area.StartAddress, area.EndAddress));
            }

            if (type == AreaType.All)
            {
                foreach (var option in Memory.Options.Keys.Where(s => s != OptionDataType.DlmState).ToList())
                    Memory.Options.Remove(option);
            }

            End();
        }

        /// <summary>
        /// Programs the data in the ranges; cells that hold data must be erased first, which is done unless NoEraseRequired.
        /// </summary>
        public void Write(HexBuffer data, IEnumerable<AddressRange> ranges, FlashFlags flags)
        {
            var list = ranges.ToArray();
            Begin(EventProcessType.Programming);
            if (!flags.HasFlag(FlashFlags.NoEraseRequired))
            {
                foreach (var block in list.SelectMany(s => DataIn(data, s, flags)).AlignEraseUnit(Device))
                    Memory.Clear(block);
            }

            ForEach(list, range =>
            {
                foreach (var part in DataIn(data, range, flags))
                {
                    Send(0x11, [.. U32(part.Start), .. U32((uint) part.Size)]);
                    var bytes = data.Read(part.Start, (int) part.Size, GetDataFlags.FillBlank);
                    var cells = Memory.Read(part.Start, (int) part.Size, GetDataFlags.FillBlank);
                    for (var i = 0u; i < bytes.Length; i++)
                    {
                        if (bytes[i] == 0xFF)
                            continue;
                        if (cells[i] != 0xFF)
                            throw new RfpException(ApiErrorCode.NotErased, $"Flash memory is not erased at {part.Start + i:X8}");
                        Memory.Write(part.Start + i, [bytes[i]]);
                    }
                }
            });
            End();
            if (flags.HasFlag(FlashFlags.VerifyAfterWrite))
                Verify(data, list, flags);
        }

        /// <summary>
        /// Programs the user key area or the flash options; an option the device does not support is an error.
        /// </summary>
        public void Write(HexBuffer data, AreaType type, FlashFlags flags)
        {
            if (type != AreaType.Option)
            {
                Write(data, Areas(type).ToAddressRange(), flags);
                return;
            }

            foreach (var option in data.Options.Keys.Where(s => !Device.SupportedFlashOptions.Contains(s)))
                throw new RfpException(ApiErrorCode.NotSupported, $"Flash option not supported: {option.DisplayName()}");
            if (data.GetOption(OptionDataType.ID, out byte[] id) && id.Length != IDSize(DeviceType))
                throw new RfpException(ApiErrorCode.NotSupported, $"ID code must be {IDSize(DeviceType)} bytes");

            Begin(EventProcessType.Programming);
            foreach (var (option, value) in data.Options)
            {
                data.GetOption(option, out uint flag);
                Area(option == OptionDataType.Protect
                    ? new FlashAreaChangedEventArgs { ProtectFlag = (ProtectFlags) flag, HasProtectFlag = true }
                    : new FlashAreaChangedEventArgs { OptionData = option, HasOptionData = true });
                Send(0x16, [(byte) option, .. value]);
                if (option == OptionDataType.DlmState)
                    ChangeState((DlmStateType) flag);
                else
                    Memory.SetOption(option, value);
            }

            End();
            if (flags.HasFlag(FlashFlags.VerifyAfterWrite))
                Verify(data, type, flags);
        }

        /// <summary>
        /// Compares the data in the ranges with the device; a difference is an error.
        /// </summary>
        public void Verify(HexBuffer data, IEnumerable<AddressRange> ranges, FlashFlags flags)
        {
            Begin(EventProcessType.Verifying);
            ForEach(ranges, range =>
            {
                foreach (var part in DataIn(data, range, flags))
                {
                    Send(flags.HasFlag(FlashFlags.VerifyByTransfer) ? (byte) 0x12 : (byte) 0x13, [.. U32(part.Start), .. U32((uint) part.Size)]);
                    var expected = data.Read(part.Start, (int) part.Size, GetDataFlags.FillBlank);
                    var actual = Memory.Read(part.Start, (int) part.Size, GetDataFlags.FillBlank);
                    for (var i = 0u; i < expected.Length; i++)
                    {
                        if (expected[i] != actual[i])
                            throw new RfpException(ApiErrorCode.VerifyFailed, $"Verify error at {part.Start + i:X8}: device {actual[i]:X2}, data {expected[i]:X2}");
                    }
                }
            });
            End();
        }

        /// <summary>
        /// Compares the user key area or the flash options (the ID code unless SkipVerifyID) with the device.
        /// </summary>
        public void Verify(HexBuffer data, AreaType type, FlashFlags flags)
        {
            if (type != AreaType.Option)
            {
                Verify(data, Areas(type).ToAddressRange(), flags);
                return;
            }

            Begin(EventProcessType.Verifying);
            foreach (var (option, value) in data.Options.Where(s => !(flags.HasFlag(FlashFlags.SkipVerifyID) && s.Key == OptionDataType.ID)))
            {
                Area(new FlashAreaChangedEventArgs { OptionData = option, HasOptionData = true });
                Send(0x17, [(byte) option]);
                if (!Memory.GetOption(option, out byte[] actual) || !actual.SequenceEqual(value))
                    throw new RfpException(ApiErrorCode.VerifyFailed, $"Verify error: {option.DisplayName()}");
            }

            End();
        }

        public void BlankCheck(AddressRange range, out bool isBlank)
        {
            Send(0x14, [.. U32(range.Start), .. U32(range.End)]);
            isBlank = Memory.GetDataRanges().FilterAddress([range]).Empty();
        }

        /// <summary>
        /// Checks whether the areas of a type are blank and gives the first address that is not.
        /// </summary>
        public void BlankCheck(AreaType type, out bool isBlank, out uint notBlankAddress)
        {
            var data = Memory.GetDataRanges().FilterAddress(Areas(type).ToAddressRange()).FirstOrDefault();
            Send(0x14, [(byte) type]);
            isBlank = data == null;
            notBlankAddress = data?.Start ?? 0;
        }

        public void Checksum(SumTypes type, AddressRange range, out uint checksum)
        {
            Send(0x15, [(byte) type, .. U32(range.Start), .. U32(range.End)]);
            Memory.GetChecksum(type, range, out checksum);
        }

        public void Checksum(SumTypes type, AreaType area, out uint checksum)
        {
            Send(0x15, [(byte) type, (byte) area]);
            HexChecksum(Memory, type, area, out checksum);
        }

        /// <summary>
        /// Calculates the checksum of data over the area of a type, as the device would.
        /// </summary>
        public void HexChecksum(HexBuffer data, SumTypes type, AreaType area, out uint checksum)
        {
            data.GetChecksum(type, Areas(area).ToAddressRange().First(), out checksum);
        }

        /// <summary>
        /// Copies the data in the ranges; HexFillCF and HexFillDF fill the blank bytes of code and data areas with 0xFF.
        /// </summary>
        public void WriteToHexBuffer(HexBuffer source, HexBuffer destination, IEnumerable<AddressRange> ranges, FlashFlags flags)
        {
            foreach (var part in ranges.SelectMany(s => DataIn(source, s, flags)))
                destination.Write(part.Start, source.Read(part.Start, (int) part.Size, GetDataFlags.FillBlank));
            foreach (var (option, value) in source.Options)
                destination.SetOption(option, value);
        }

        /// <summary>
        /// Reads the ranges; NotReadBlank leaves the erased blocks out.
        /// </summary>
        public void Read(HexBuffer data, IEnumerable<AddressRange> ranges, ReadFlags flags = ReadFlags.None)
        {
            Begin(EventProcessType.Reading);
            ForEach(ranges, range =>
            {
                var parts = flags.HasFlag(ReadFlags.NotReadBlank)
                    ? Memory.GetDataRanges().FilterAddress([range]).AlignEraseUnit(Device).FilterAddress([range])
                    : [range];
                foreach (var part in parts)
                {
                    Send(0x13, [.. U32(part.Start), .. U32((uint) part.Size)]);
                    data.Write(part.Start, Memory.Read(part.Start, (int) part.Size, GetDataFlags.FillBlank));
                }
            });
            End();
        }

        public void Read(HexBuffer data, AddressRange range) => Read(data, [range]);

        public void Read(HexBuffer data, AreaType type)
        {
            if (type != AreaType.Option)
            {
                Read(data, Areas(type).ToAddressRange());
                return;
            }

            Begin(EventProcessType.Reading);
            Send(0x17, [(byte) type]);
            foreach (var (option, value) in Memory.Options)
                data.SetOption(option, value);
            End();
        }

        #endregion

        #region Device state

        public DlmStateType ReadState()
        {
            if (!Device.HasTrustZone)
                throw new RfpException(ApiErrorCode.NotSupported, "The device has no DLM state");

            Send(0x18, []);
            Memory.GetOption(OptionDataType.DlmState, out uint state);
            return (DlmStateType) state;
        }

        public void WriteState(DlmStateType state, bool useUniqueID)
        {
            Begin(EventProcessType.TransitionState);
            Send(0x19, [.. U32((uint) state), (byte) (useUniqueID ? 1 : 0), .. useUniqueID ? Convert.FromHexString(Device.DeviceID) : []]);
            ChangeState(state);
            End();
        }

        /// <summary>
        /// Writes a device option from the data; ValidateOnly checks that a DLM state change is allowed.
        /// </summary>
        public void WriteDeviceOption(HexBuffer data, OptionDataType type, WriteDeviceOptionFlags flags)
        {
            if (!data.GetOption(type, out byte[] value))
                throw new RfpException(ApiErrorCode.NotSupported, $"No data for {type.DisplayName()}");

            data.GetOption(type, out uint state);
            if (type == OptionDataType.DlmState)
                CheckTransition(ReadState(), (DlmStateType) state);
            if (!flags.HasFlag(WriteDeviceOptionFlags.ValidateOnly))
                Memory.SetOption(type, value);
        }

        public bool HasStateKeyInDevice(OptionDataType type)
        {
            Send(0x1A, [(byte) type]);
            return Memory.HasOption(type);
        }

        public void SwasRecover()
        {
            Begin(EventProcessType.SwasRecover);
            Send(0x1B, []);
            End();
        }

        #endregion

        #region Private methods

        private static byte[] U32(uint value) => RfpConvert.UIntToByte(value, false);

        private static int IDSize(DeviceType type) => type == DeviceType.RH850 ? 32 : 16;

        private static MemoryAreaInfo CreateArea(string name, AreaType type, uint start, uint size, uint blockSize, uint writeUnit)
        {
            var isMemory = type != AreaType.UserKey;
            return new MemoryAreaInfo
            {
                Name = name, Type = type, StartAddress = start, EndAddress = start + size - 1, BlockSize = blockSize, WriteUnit = writeUnit,
                SupportsErase = isMemory, SupportsWrite = isMemory, SupportsBlankCheck = isMemory, SupportsCheckSum = isMemory,
            };
        }

        /// <summary>
        /// Gets the simulated device of a type: its memory map, checksums and flash options.
        /// </summary>
        private static DeviceInfo CreateDevice(DeviceType type)
        {
            var (code, data, options) = type switch
            {
                DeviceType.RA => (0x00000000u, 0x08000000u, new[] { OptionDataType.ID, OptionDataType.AccessWindow, OptionDataType.AccessWindowFlags, OptionDataType.DlmState, OptionDataType.BOUNDARY, OptionDataType.SecDbgScrambleKey, OptionDataType.NonSecDbgScrambleKey, OptionDataType.RmaScrambleKey }),
                DeviceType.RE => (0x00000000u, 0x01000000u, new[] { OptionDataType.ID, OptionDataType.ExtraOption, OptionDataType.ExtraOptionFlags }),
                DeviceType.RX => (0xFFFF0000u, 0x00100000u, new[] { OptionDataType.OptionByte, OptionDataType.OptionByteEx, OptionDataType.ID, OptionDataType.AccessWindow, OptionDataType.AccessWindowFlags }),
                DeviceType.RL78 => (0x00000000u, 0x000F1000u, new[] { OptionDataType.Protect }),
                _ => (0x00000000u, 0xFF200000u, new[] { OptionDataType.ID, OptionDataType.CFPW, OptionDataType.DFPW, OptionDataType.OptionByte, OptionDataType.OptionByteEx, OptionDataType.LockBit, OptionDataType.OTP, OptionDataType.ReadProtection, OptionDataType.ReadProtectionFlags, OptionDataType.Protect }),
            };
            var isRL78 = type.IsRL78Family();
            var areas = new List<MemoryAreaInfo>
            {
                CreateArea("Code Flash", AreaType.Code, code, 0x10000, isRL78 ? 0x400u : 0x2000u, isRL78 ? 4u : 128u),
                CreateArea("Data Flash", AreaType.Data, data, 0x1000, isRL78 ? 0x400u : 64u, isRL78 ? 1u : 4u),
            };
            if (type == DeviceType.RA)
                areas.Add(CreateArea("User Key", AreaType.UserKey, 0x08010000, 0x400, 0x100, 16));

            return new DeviceInfo
            {
                DeviceName = $"Simulated {type}", DeviceVersion = "V1.00",
                DeviceID = isRL78 ? "" : $"{(int) type + 1:X2}0123456789ABCDEF0123456789ABCD",
                DeviceCode = isRL78 ? "10000000" : "",
                HasTrustZone = type == DeviceType.RA,
                Memory = new MemoryInfo { Areas = areas.ToArray() },
                SupportsRangeBlankCheck = !isRL78,
                DefaultChecksumType = isRL78 ? SumTypes.Sum16 : SumTypes.Sum32,
                SupportsChecksumTypes = isRL78 ? [SumTypes.Sum16] : [SumTypes.Sum32, SumTypes.Crc32],
                SupportedFlashOptions = options,
            };
        }

        private IEnumerable<MemoryAreaInfo> Areas(AreaType type) => Device.Memory.Areas.Where(s => type == AreaType.All || s.Type == type);

        /// <summary>
        /// Gets the parts of a range to program: the whole range in an area that is filled, else the data in it.
        /// </summary>
        private IEnumerable<AddressRange> DataIn(HexBuffer data, AddressRange range, FlashFlags flags)
        {
            var area = Device.Memory.FindArea(range.Start)?.Type;
            return area == AreaType.Code && flags.HasFlag(FlashFlags.HexFillCF) || area == AreaType.Data && flags.HasFlag(FlashFlags.HexFillDF)
                ? [range]
                : data.GetDataRanges().FilterAddress([range]).ToArray();
        }

        private static void CheckTransition(DlmStateType current, DlmStateType target)
        {
            var index = Array.IndexOf(StateOrder, current);
            if (target != DlmStateType.RMA_REQ && (index < 0 || Array.IndexOf(StateOrder, target) < index))
                throw new RfpException(ApiErrorCode.StateTransition, $"State transition not allowed: {current.DisplayName()} -> {target.DisplayName()}");
        }

        private void ChangeState(DlmStateType state)
        {
            CheckTransition(ReadState(), state);
            Memory.SetOption(OptionDataType.DlmState, U32((uint) state));
        }

        private void ForEach(IEnumerable<AddressRange> ranges, Action<AddressRange> action)
        {
            var list = ranges.ToArray();
            for (var i = 0; i < list.Length; i++)
            {
                Area(new FlashAreaChangedEventArgs { Area = AreaType.All, Address = list[i], HasAddress = true });
                action(list[i]);
                if (OnFlashProgressChanged?.Invoke(this, new FlashProgressChangedEventArgs((i + 1) * 100 / list.Length)) == 1)
                    throw new RfpException(ApiErrorCode.ProcessCanceled, "User Cancelled");
            }
        }

        private void Send(byte command, byte[] parameters)
        {
            OnDriverSendToDevice?.Invoke(this, new DriverSendRecvEventArgs([command, .. parameters]));
            OnDriverRecvFromDevice?.Invoke(this, new DriverSendRecvEventArgs([(byte) (command | 0x80), 0x00]));
        }

        private void Begin(EventProcessType process)
        {
            if (!SuppressInformationEvent)
                OnFlashBegin?.Invoke(this, new FlashBeginEventArgs(process));
        }

        private void End()
        {
            if (!SuppressInformationEvent)
                OnFlashEnd?.Invoke(this, new FlashEndEventArgs());
        }

        private void Area(FlashAreaChangedEventArgs e)
        {
            if (!SuppressInformationEvent)
                OnFlashAreaChanged?.Invoke(this, e);
        }

        #endregion
    }
}
