/*
 * Defines the values the flash API passes around: tool, interface, device and area kinds, security
 * code kinds, event process kinds, warning and error codes, and several [Flags] sets whose members
 * are single bits combined with OR. Members that carry a Description attribute keep their display
 * text there. A small extension class answers questions about a device type or a checksum type.
 * Members without explicit values number from 0 in declaration order, so inserting a member shifts
 * every later value.
 */
using System;
using System.ComponentModel;

namespace CaltaTor.FlashProgrammer.Api
{
    /// <summary>
    /// Specifies the tool that connects to the device.
    /// </summary>
    public enum CommType
    {
        /// <summary>
        /// Only members with a Description attribute have display text attached; the rest have none
        /// to read.
        /// </summary>
        [Description("Serial port")]
        Uart,
        [Description("E1 emulator")]
        E1,
        [Description("E20 emulator")]
        E2Emu,
        [Description("E2 emulator")]
        E2,
        [Description("E2 emulator Lite")]
        E2Lite,
        [Description("J-Link")]
        JLink,
        [Description("USB direct")]
        Usb,
    }

    /// <summary>
    /// Specifies the communication interface.
    /// </summary>
    public enum InterfaceType
    {
        [Description("1 wire UART")]
        Uart1,
        [Description("2 wire UART")]
        Uart,
        [Description("FINE")]
        FineUart,
        [Description("CSI")]
        Csi,
        [Description("USB")]
        Usb,
    }

    /// <summary>
    /// Only RL78 is singled out, through IsRL78Family at the end of this file.
    /// </summary>
    public enum DeviceType
    {
        RA,
        RE,
        RX,
        RL78,
        RH850,
    }

    public enum ModeEntryType
    {
        Low,
        High,
        Pin,
    }

    /// <summary>
    /// Hiz is 0, so default(PortLevel) is Hiz, which is also the level ModeEntryPort gives every
    /// pin at first.
    /// </summary>
    public enum PortLevel
    {
        Hiz,
        Low,
        High,
    }

    /// <summary>
    /// Specifies the kind of an authentication code.
    /// </summary>
    public enum SecurityType
    {
        [Description("ID Code")]
        IDCode,
        [Description("Code Flash Password")]
        Cfpw,
        [Description("Data Flash Password")]
        Dfpw,
        [Description("Option ID")]
        OptionID,
        /// <summary>
        /// From here on members have no Description, and their implicit values continue from
        /// OptionID.
        /// </summary>
        Cida,
        Cidb,
        Cidc,
        ControlId,
        SifId,
        DevelopmentId,
        SelectSecureKey,
        SelectNonSecureKey,
        SelectRmaKey,
    }

    /// <summary>
    /// Specifies a device lifecycle management state, one bit each.
    /// </summary>
    [Flags]
    public enum DlmStateType : uint
    {
        /// <summary>
        /// Each state is one bit, so a set of states is their OR: BLANK | CM is 0x003.
        /// </summary>
        BLANK = 0x001,
        CM = 0x002,
        SSD = 0x004,
        NSECSD = 0x008,
        DPL = 0x010,
        LCK_DBG = 0x020,
        LCK_BOOT = 0x040,
        RMA_REQ = 0x080,
        RMA_ACK = 0x100,
        /// <summary>
        /// Erased and Locked reuse the values of CM and SSD, so flag tests cannot tell the aliases
        /// apart, and converting 0x002 to text may give either name.
        /// </summary>
        [Description("CM")]
        Erased = CM,
        [Description("SSD")]
        Locked = SSD,
    }

    [Flags]
    public enum AccessWindowFlags : uint
    {
        /// <summary>
        /// Because None is 0, HasFlag(None) is true for every value, so test the real bits instead.
        /// </summary>
        None = 0,
        Protect = 0x1,
        Inside = 0x2,
    }

    [Flags]
    public enum ReadProtectionFlags : uint
    {
        None = 0,
        Protect = 0x1,
    }

    [Flags]
    public enum ExtraOptionFlags : uint
    {
        None = 0,
        Protect = 0x1,
    }

    [Flags]
    public enum ProtectFlags : uint
    {
        /// <summary>
        /// Empty means no bit is set; every other member is a single bit from 0x001 to 0x100.
        /// </summary>
        Empty = 0,
        BB1 = 0x001,
        E = 0x002,
        P = 0x004,
        R = 0x008,
        B = 0x010,
        T = 0x020,
        Ce = 0x040,
        Con = 0x080,
        Icus = 0x100,
    }

    public enum AreaType
    {
        All,
        Code,
        Data,
        UserKey,
        Option,
    }

    /// <summary>
    /// Sum16 gives a 2-byte checksum and the other two give 4 bytes, as CheckSumSize below returns.
    /// </summary>
    public enum SumTypes
    {
        [Description("SUM16")]
        Sum16,
        [Description("SUM32")]
        Sum32,
        [Description("CRC-32")]
        Crc32,
    }

    [Flags]
    public enum FlashFlags
    {
        None = 0,
        HexFillCF = 0x01,
        HexFillDF = 0x02,
        NoEraseRequired = 0x04,
        VerifyAfterWrite = 0x08,
        VerifyByTransfer = 0x10,
        SkipVerifyID = 0x20,
    }

    [Flags]
    public enum ReadFlags
    {
        None = 0,
        NotReadBlank = 0x1,
    }

    [Flags]
    public enum OpenFlags
    {
        None = 0,
        DtrReset = 0x1,
        DtrInvert = 0x2,
        RtsReset = 0x4,
        RtsInvert = 0x8,
    }

    [Flags]
    public enum ConnectFlags
    {
        None = 0,
        /// <summary>
        /// BigEndian and LittleEndian are separate bits, so a value may hold both or neither; the
        /// enum does not choose between them.
        /// </summary>
        WideVoltageMode = 0x01,
        BigEndian = 0x02,
        LittleEndian = 0x04,
        SvrOverride = 0x08,
        SvrDisable = 0x10,
        UseSetClockCommand = 0x20,
    }

    public enum CloseType
    {
        Non,
        GoFinalize,
    }

    [Flags]
    public enum WriteDeviceOptionFlags
    {
        None = 0,
        ValidateOnly = 0x1,
    }

    /// <summary>
    /// Specifies the process that a flash event reports.
    /// </summary>
    public enum EventProcessType
    {
        /// <summary>
        /// Unknown is 0, so a default EventProcessType reads as Unknown.
        /// </summary>
        Unknown,
        [Description("Connecting the target device")]
        ConnectDevice,
        [Description("Disconnecting the tool")]
        DisconnectDevice,
        [Description("Blank checking")]
        BlankChecking,
        [Description("Erasing the target device")]
        Erasing,
        [Description("Writing data to the target device")]
        Programming,
        [Description("Verifying data on the target device")]
        Verifying,
        [Description("Reading data from the target device")]
        Reading,
        [Description("Transitioning the device state")]
        TransitionState,
        [Description("Recovering the startup area")]
        SwasRecover,
    }

    public enum ApiWarningCode
    {
        IDAuthentication,
        IDAuthenticationCode,
        IDAuthenticationData,
        IDAuthenticationDisabled,
    }

    /// <summary>
    /// Codes are implicit from 0 (ProcessCanceled is 0), so reordering changes their numbers.
    /// </summary>
    public enum ApiErrorCode
    {
        ProcessCanceled,
        ToolNotFound,
        NotSupported,
        NotConnected,
        Authentication,
        NotErased,
        VerifyFailed,
        StateTransition,
    }

    /// <summary>
    /// Provides extension methods for the API's enums.
    /// </summary>
    public static class ApiEnumExtensions
    {
        /// <summary>
        /// True only for RL78; every other family gives false.
        /// </summary>
        public static bool IsRL78Family(this DeviceType type) => type == DeviceType.RL78;

        /// <summary>
        /// Only Sum16 gives false; Sum32 and Crc32 give true.
        /// </summary>
        public static bool SupportsRangeCheckSum(this SumTypes type) => type != SumTypes.Sum16;

        /// <summary>
        /// 2 for Sum16 and 4 otherwise, which matches HexBuffer.GetChecksum keeping only the low 16
        /// bits for Sum16.
        /// </summary>
        public static int CheckSumSize(this SumTypes type) => type == SumTypes.Sum16 ? 2 : 4;
    }
}
