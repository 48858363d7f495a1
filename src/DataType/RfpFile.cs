using System;
using System.IO;
using System.IO.Hashing;

namespace CaltaTor.FlashProgrammer.DataType
{
    public enum FileType
    {
        Srec,
        Hex,
        RfpImageFile,
    }

    [Flags]
    public enum FileFlags
    {
        None = 0,
        Overwrite = 0x1,
    }

    [Flags]
    public enum SaveFileFlags
    {
        None = 0,
        Overwrite = 0x1,
    }

    [Flags]
    public enum GetDataFlags
    {
        None = 0,
        FillBlank = 0x1,
    }

    /// <summary>
    /// Provides information about program files.
    /// </summary>
    public static class RfpFile
    {
        /// <summary>
        /// Determines whether a file is an RFP image file (.rpi or .rpe).
        /// </summary>
        public static bool IsImageFile(string path)
        {
            var extension = Path.GetExtension(path);
            return extension.Equals(".rpi", StringComparison.OrdinalIgnoreCase) || extension.Equals(".rpe", StringComparison.OrdinalIgnoreCase);
        }

        public static (long Size, uint Crc) GetFileInfo(string path)
        {
            var data = File.ReadAllBytes(path);
            return (data.Length, Crc32.HashToUInt32(data));
        }
    }

    public static class FilePath
    {
        /// <summary>
        /// Creates the folder of a file when missing.
        /// </summary>
        public static void CreateFileDirectory(string path)
        {
            var directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);
        }
    }
}
