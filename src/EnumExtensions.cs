using System;
using System.Runtime.CompilerServices;

using CaltaTor.FlashProgrammer.CommandLine;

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
            return value switch
            {
                FlashOptionCommandLineType.OptionByte => OptionDataType.OptionByte,
                FlashOptionCommandLineType.OptionByteEx => OptionDataType.OptionByteEx,
                FlashOptionCommandLineType.AccessWindow => OptionDataType.AccessWindow,
                FlashOptionCommandLineType.AccessWindowFlags => OptionDataType.AccessWindowFlag,
                FlashOptionCommandLineType.Protect => OptionDataType.Protect,
                FlashOptionCommandLineType.ID => OptionDataType.ID,
                FlashOptionCommandLineType.Cfpw => OptionDataType.CFPW,
                FlashOptionCommandLineType.Dfpw => OptionDataType.DFPW,
                FlashOptionCommandLineType.LockBit => OptionDataType.LockBit,
                FlashOptionCommandLineType.Otp => OptionDataType.OTP,
                FlashOptionCommandLineType.Dlm => OptionDataType.DLM,
                FlashOptionCommandLineType.Boundary => OptionDataType.BOUNDARY,
                FlashOptionCommandLineType.BoundaryFile => OptionDataType.BOUNDARY,
                FlashOptionCommandLineType.BlankKey => OptionDataType.BlankKey,
                FlashOptionCommandLineType.SecKey => OptionDataType.SecKey,
                FlashOptionCommandLineType.NonSecKey => OptionDataType.NonSecKey,
                FlashOptionCommandLineType.RmaKey => OptionDataType.RmaKey,
                FlashOptionCommandLineType.RmaAckKey => OptionDataType.RmaAckKey,
                FlashOptionCommandLineType.Security => OptionDataType.Security,
                FlashOptionCommandLineType.ReadProtection => OptionDataType.ReadProtection,
                FlashOptionCommandLineType.ReadProtectionFlags => OptionDataType.ReadProtectionFlag,
                FlashOptionCommandLineType.ExtraOption => OptionDataType.ExtraOption,
                FlashOptionCommandLineType.ExtraOptionFlags => OptionDataType.ExtraOptionFlag,
                _ => throw new ArgumentException("Unknown FlashOptionCommandLineType"),
            };
        }

        #endregion
    }
}
