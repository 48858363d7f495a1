using System;

namespace CaltaTor.FlashProgrammer.RFP.CLI
{
    /// <summary>
    /// Specifies the flash option names of the -flashoption option.
    /// </summary>
    public enum FlashOptionCommandLineType
    {
        OptionByte,
        OptionByteEx,
        AccessWindow,
        AccessWindowFlags,
        Protect,
        ID,
        Cfpw,
        Dfpw,
        LockBit,
        Otp,
        Dlm,
        Boundary,
        BoundaryFile,
        BlankKey,
        SecKey,
        NonSecKey,
        RmaKey,
        RmaAckKey,
        Security,
        ReadProtection,
        ReadProtectionFlags,
        ExtraOption,
        ExtraOptionFlags,
    }

    public enum IOModeType
    {
        Auto,
        Manual,
    }

    [Flags]
    public enum FillTypes
    {
        None = 0,
        Code = 0x1,
        Data = 0x2,
        All = Code | Data,
    }

    public enum BlankCheckModeType
    {
        None,
        StopWhenNotBlank,
        StopWhenBlank,
    }

    public enum ViewSizeType
    {
        Size1 = 1,
        Size2 = 2,
        Size4 = 4,
    }

    public enum ComPortReset
    {
        None,
        Reset,
        ResetInvert,
    }

    public enum EndiannessType
    {
        Little,
        Big,
    }

    /// <summary>
    /// The exception that is thrown when the command line cannot be carried out.
    /// </summary>
    public class RfpCliException(string message) : Exception(message);
}
