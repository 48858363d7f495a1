/*
 * Maps each command-line flash option kind onto the matching option data type through a single
 * extension method, so callers can write value.ConvertToOptionType() and get a value they can pass
 * on to code that works with option data types.
 */
using System;

namespace CaltaTor.FlashProgrammer.RFP.CLI
{
    /// <summary>
    /// This class is an enum extension.
    /// </summary>
    public static class EnumExtensions
    {
        // Method
        // ======

        #region Public methods

        public static OptionDataType ConvertToOptionType(this FlashOptionCommandLineType value) 
        {
            // The switch expression checks each case in order and returns the first match. The
            // mapping is not one-to-one: both Boundary and BoundaryFile give BOUNDARY, so the
            // reverse cannot be worked out from the result. Some targets have other names, for
            // example Dlm gives DlmState and SecKey gives SecDbgScrambleKey. Any value with no
            // arm, such as an integer cast to the enum that no arm names, reaches the discard case
            // and throws ArgumentException. A new command-line kind therefore needs its own arm
            // here, or this method will throw for it.
            return value switch
            {
                FlashOptionCommandLineType.OptionByte => OptionDataType.OptionByte,
                FlashOptionCommandLineType.OptionByteEx => OptionDataType.OptionByteEx,
                FlashOptionCommandLineType.AccessWindow => OptionDataType.AccessWindow,
                FlashOptionCommandLineType.AccessWindowFlags => OptionDataType.AccessWindowFlags,
                FlashOptionCommandLineType.Protect => OptionDataType.Protect,
                FlashOptionCommandLineType.ID => OptionDataType.ID,
                FlashOptionCommandLineType.Cfpw => OptionDataType.CFPW,
                FlashOptionCommandLineType.Dfpw => OptionDataType.DFPW,
                FlashOptionCommandLineType.LockBit => OptionDataType.LockBit,
                FlashOptionCommandLineType.Otp => OptionDataType.OTP,
                FlashOptionCommandLineType.Dlm => OptionDataType.DlmState,
                FlashOptionCommandLineType.Boundary => OptionDataType.BOUNDARY,
                FlashOptionCommandLineType.BoundaryFile => OptionDataType.BOUNDARY,
                FlashOptionCommandLineType.BlankKey => OptionDataType.BlankKey,
                FlashOptionCommandLineType.SecKey => OptionDataType.SecDbgScrambleKey,
                FlashOptionCommandLineType.NonSecKey => OptionDataType.NonSecDbgScrambleKey,
                FlashOptionCommandLineType.RmaKey => OptionDataType.RmaScrambleKey,
                FlashOptionCommandLineType.RmaAckKey => OptionDataType.RmaAckKey,
                FlashOptionCommandLineType.Security => OptionDataType.Security,
                FlashOptionCommandLineType.ReadProtection => OptionDataType.ReadProtection,
                FlashOptionCommandLineType.ReadProtectionFlags => OptionDataType.ReadProtectionFlags,
                FlashOptionCommandLineType.ExtraOption => OptionDataType.ExtraOption,
                FlashOptionCommandLineType.ExtraOptionFlags => OptionDataType.ExtraOptionFlags,
                _ => throw new ArgumentException("Unknown FlashOptionCommandLineType"),
            };
        }

        #endregion
    }
}
