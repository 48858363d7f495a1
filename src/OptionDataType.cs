/*
 * Lists the kinds of flash option data, giving most of them a readable label through a
 * System.ComponentModel Description attribute; OTP and Security carry no label.
 */
using System.ComponentModel;

namespace CaltaTor.FlashProgrammer
{
    /// <summary>
    /// Specifies the kind of a flash option.
    /// </summary>
    public enum OptionDataType
    {
        /// <summary>
        /// Members take implicit values from 0 in declaration order, so inserting or reordering
        /// members changes the number of every member after that point.
        /// </summary>
        [Description("Option Bytes")]
        OptionByte,
        [Description("Extended Option Bytes")]
        OptionByteEx,
        [Description("Access Window")]
        AccessWindow,
        [Description("Access Window Flags")]
        AccessWindowFlags,
        [Description("Protection Flags")]
        Protect,
        [Description("ID Code")]
        ID,
        [Description("Code Flash Password")]
        CFPW,
        [Description("Data Flash Password")]
        DFPW,
        [Description("Lock Bits")]
        LockBit,
        OTP,
        [Description("DLM State")]
        DlmState,
        [Description("Boundary")]
        BOUNDARY,
        [Description("Blank Key")]
        BlankKey,
        [Description("SECDBG Key")]
        SecDbgScrambleKey,
        [Description("NONSECDBG Key")]
        NonSecDbgScrambleKey,
        [Description("RMA Key")]
        RmaScrambleKey,
        [Description("RMA ACK Key")]
        RmaAckKey,
        Security,
        [Description("Read Protection")]
        ReadProtection,
        [Description("Read Protection Flags")]
        ReadProtectionFlags,
        [Description("Extra Option")]
        ExtraOption,
        [Description("Extra Option Flags")]
        ExtraOptionFlags,
    }
}
