/*
 * Holds the settings parsed from the command line in one mutable object, grouped as terminal and
 * list switches, connection settings, data sources and actions. The derived properties combine
 * these so that a program or verify step runs only when its action switch is set and matching data
 * exists. The HasActionWithDevice properties then tell whether the device will be erased, written,
 * verified or read. The nested types carry addressed files and bytes, read requests, and 32-bit or
 * single-bit writes, and each computes an inclusive address range from its start address.
 * Terminal.Setup reads the terminal switches and log paths from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CaltaTor.FlashProgrammer.Api;
using CaltaTor.FlashProgrammer.DataType;

namespace CaltaTor.FlashProgrammer.RFP.CLI
{
    /// <summary>
    /// Holds what the command line asks for.
    /// </summary>
    internal class ProjectData
    {
        #region Terminal and lists

        public bool NoQuery { get; set; }

        public string Log { get; set; } = "";

        public string TraceLog { get; set; } = "";

        public bool NoProgress { get; set; }

        public bool ShowTime { get; set; }

        public bool NoColor { get; set; }

        public bool ShowTrace { get; set; }

        public bool DebugMode { get; set; }

        public bool ListDevices { get; set; }

        public bool ListTools { get; set; }

        public bool ListPorts { get; set; }

        public bool ListInterfaces { get; set; }

        public bool ListSpeeds { get; set; }

        public bool ListFlashOptions { get; set; }

        #endregion

        #region Connection

        /// <summary>
        /// The collection properties start empty rather than null, so the derived properties can
        /// call Any() on them before anything is assigned.
        /// </summary>
        public IEnumerable<string> SupportedDeviceNames { get; set; } = [];

        public DeviceType Device { get; set; }

        public bool IsRL78LPDF { get; set; }

        public IEnumerable<CommType> SupportedTools { get; set; } = [];

        public CommType Tool { get; set; }

        public string ToolName { get; set; } = "";

        public bool ToolSpecified { get; set; }

        public InterfaceType[] SupportedInterfaces { get; set; } = [];

        public InterfaceType Interface { get; set; }

        public int Speed { get; set; }

        public double Voltage { get; set; }

        public bool WideVoltage { get; set; }

        public ModeEntryType ModeEntry { get; set; }

        /// <summary>
        /// This property has no setter, so the one instance created here is changed in place rather
        /// than replaced.
        /// </summary>
        public ModeEntryPort ModeEntryPort { get; } = new();

        public bool RunAfterDisconnect { get; set; }

        public ComPortReset DtrReset { get; set; }

        public ComPortReset RtsReset { get; set; }

        public int InputClock { get; set; }

        /// <summary>
        /// Keyed by security type, so it holds at most one code per type.
        /// </summary>
        public Dictionary<SecurityType, byte[]> Authentication { get; } = new();

        public EndiannessType Endianness { get; set; }

        public bool SvrOverride { get; set; }

        public bool SvrDisable { get; set; }

        #endregion

        #region Data

        /// <summary>
        /// The include and exclude lists have no setter and are filled in place.
        /// </summary>
        public List<AddressRange> RangeInclude { get; } = new();

        public List<AddressRange> RangeExclude { get; } = new();

        public bool FillCodeFlash { get; set; }

        public bool FillDataFlash { get; set; }

        public string OutputImageFileName { get; set; } = "";

        public List<string> HexFiles { get; } = new();

        public List<AddressedFile> BinaryFiles { get; } = new();

        public List<AddressedData> BinaryData { get; } = new();

        public string FilePassword { get; set; } = "";

        public List<AddressedFile> UserKeyFiles { get; } = new();

        /// <summary>
        /// Holds at most one value per flash option type.
        /// </summary>
        public Dictionary<OptionDataType, byte[]> FlashOptions { get; } = new();

        /// <summary>
        /// This is a nullable tuple, so it has a value only once both a file type and a file name
        /// have been assigned.
        /// </summary>
        public (FileType Type, string FileName)? OutputFile { get; set; }

        #endregion

        #region Actions

        public bool Erase { get; set; }

        public bool Program { get; set; }

        public bool Verify { get; set; }

        public bool EraseChip { get; set; }

        public bool Signature { get; set; }

        public bool CheckSum { get; set; }

        public bool CheckSumFile { get; set; }

        public bool BlankCheck { get; set; }

        public BlankCheckModeType BlankCheckMode { get; set; }

        public bool VerifyByTransfer { get; set; }

        public bool UseCrc { get; set; }

        public bool SkipErase { get; set; }

        public bool SkipVerifyID { get; set; }

        public bool SkipVerifyFlashOption { get; set; }

        public bool NoErrorCheckRange { get; set; }

        public bool SkipCheckAreaOver { get; set; }

        public bool ReadFlashOptions { get; set; }

        public string ReadFileName { get; set; } = "";

        public List<ReadInfo> ReadBinary { get; } = new();

        public List<ReadInfo> ReadView { get; } = new();

        public FileType Format { get; set; }

        public ViewSizeType ViewSize { get; set; }

        public bool SkipBlankRead { get; set; }

        public bool TransitionState { get; set; }

        public DlmStateType DlmState { get; set; }

        public bool UseUniqueID { get; set; }

        public bool SwasRecover { get; set; }

        public byte[] KeyPassword { get; set; } = [];

        public byte[] MacPassword { get; set; } = [];

        /// <summary>
        /// This is fixed at 16 bytes whatever the device.
        /// </summary>
        public int SecureLoaderPasswordSize => 16;

        public List<Write32Info> Write32 { get; } = new();

        public List<WriteBitInfo> WriteBit { get; } = new();

        #endregion

        #region Derived

        /// <summary>
        /// A read action counts when the read file name is not blank, when any binary or view read
        /// is queued, or when flash options are to be read.
        /// </summary>
        public bool HasAnyReadAction => !ReadFileName.IsNullOrWhiteSpace() || ReadBinary.Any() || ReadView.Any() || ReadFlashOptions;

        public bool HasAnyReadModifyWriteAction => Write32.Any() || WriteBit.Any();

        private bool HasUserData => HexFiles.Any() || BinaryFiles.Any() || BinaryData.Any();

        /// <summary>
        /// Any hex file whose extension is .rpi or .rpe, in any letter case, also counts as flash
        /// option data, even when no -flashoption value was given.
        /// </summary>
        private bool HasFlashOptionData => FlashOptions.Any() || HexFiles.Any(RfpFile.IsImageFile);

        public bool RunProgramUserData => Program && HasUserData;

        public bool RunVerifyUserData => Verify && HasUserData;

        public bool RunProgramUserKey => Program && UserKeyFiles.Any();

        public bool RunVerifyUserKey => Verify && UserKeyFiles.Any();

        public bool RunProgramFlashOption => Program && HasFlashOptionData;

        /// <summary>
        /// SkipVerifyFlashOption turns off only the verify step; RunProgramFlashOption is not
        /// affected.
        /// </summary>
        public bool RunVerifyFlashOption => Verify && HasFlashOptionData && !SkipVerifyFlashOption;

        public bool HasActionWithDeviceErase => Erase || EraseChip;

        /// <summary>
        /// The Write32 and WriteBit requests count as device writes even when Program is not set.
        /// </summary>
        public bool HasActionWithDeviceWrite => RunProgramUserData || RunProgramUserKey || RunProgramFlashOption || HasAnyReadModifyWriteAction;

        public bool HasActionWithDeviceVerify => RunVerifyUserData || RunVerifyUserKey || RunVerifyFlashOption;

        /// <summary>
        /// A BlankCheckMode other than None counts as a memory read even when BlankCheck is false.
        /// </summary>
        public bool HasActionWithDeviceMemoryRead => HasAnyReadAction || BlankCheck || BlankCheckMode != BlankCheckModeType.None || CheckSum;

        #endregion

        #region Nested types

        /// <summary>
        /// Pairs a start address with a file name; both values are fixed at construction.
        /// </summary>
        public class AddressedFile(uint address, string fileName)
        {
            public uint Address { get; } = address;

            public string FileName { get; } = fileName;
        }

        public class AddressedData(uint address, byte[] data)
        {
            public uint Address { get; } = address;

            public byte[] Data { get; } = data;
        }

        /// <summary>
        /// Describes one request to read Size bytes starting at Address, with a file name.
        /// </summary>
        public class ReadInfo(uint address, int size, string fileName)
        {
            public uint Address { get; } = address;

            public int Size { get; } = size;

            public string FileName { get; } = fileName;

            /// <summary>
            /// The end is inclusive and is summed as a long before the cast to uint; for example,
            /// Address 0x1000 and Size 0x100 give 0x1000 - 0x10FF.
            /// </summary>
            public AddressRange AddressRange => new(Address, (uint) (Address + (long) Size - 1));
        }

        public class Write32Info(uint address, uint[] data)
        {
            public uint Address { get; } = address;

            public uint[] Data { get; } = data;

            /// <summary>
            /// Gets the address of the last byte written.
            /// </summary>
            public long EndAddress => Address + Data.Length * 4L - 1;

            /// <summary>
            /// Each value is 4 bytes, so Address 0x2000 with two values gives the range 0x2000 -
            /// 0x2007.
            /// </summary>
            public AddressRange AddressRange => new(Address, (uint) EndAddress);
        }

        public class WriteBitInfo(uint address, int bitPos, string bit)
        {
            public uint Address { get; } = address;

            /// <summary>
            /// A bit write always covers exactly one 32-bit word; for example, Address 0x100 gives
            /// the range 0x100 - 0x103.
            /// </summary>
            public long EndAddress => Address + 3L;

            public AddressRange AddressRange => new(Address, (uint) EndAddress);

            /// <summary>
            /// Sets or clears the bit; another bit value or position is an <see cref="ArgumentException"/>.
            /// </summary>
            public uint ApplyBit(uint value)
            {
                // The bit position and the bit value are checked only here, when the bit is
                // applied, and not in the constructor.
                if (!bitPos.IsInRange(0, 31) || bit is not ("0" or "1"))
                {
                    throw new ArgumentException(Messages.Cli.InvalidValue($"{bitPos} {bit}"));
                }

                // For example, value 0x0F with bitPos 4 and bit "1" gives 0x1F, while bitPos 0 and
                // bit "0" gives 0x0E.
                return bit == "1" ? value | 1u << bitPos : value & ~(1u << bitPos);
            }
        }

        #endregion
    }
}
