/*
 * Holds a sparse memory image as a sorted map from address to byte, so only bytes that were
 * written exist and gaps read back as filler. Loading Intel HEX or S-record text, image files
 * (optionally encrypted), raw binaries and key files all goes through the private Write, which can
 * refuse bytes that overlap data already stored. Saving walks GetDataRanges to emit records; image
 * files also get one OPTION line for each entry in Options. Reading, checksums and binary saves go
 * through Read, which fills missing bytes. SetPassword must come before LoadFile on a .rpe file,
 * because Decrypt reads the stored password.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Hashing;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using CaltaTor.FlashProgrammer.Api;

namespace CaltaTor.FlashProgrammer.DataType
{
    /// <summary>
    /// A sparse memory image with flash options, loaded from and saved to program files.
    /// </summary>
    public class HexBuffer : IDisposable
    {
        // Field
        // =====

        #region Private fields

        private readonly SortedDictionary<uint, byte> _memory = new();

        /// <summary>
        /// Read only by Decrypt, so it has to be set before a .rpe file is loaded.
        /// </summary>
        private string _password = "";

        #endregion

        // Property
        // ========

        #region Public properties

        /// <summary>
        /// Gets the flash options of the image.
        /// </summary>
        public Dictionary<OptionDataType, byte[]> Options { get; } = new();

        /// <summary>
        /// Gets whether an RPI or RPE image file was loaded.
        /// </summary>
        public bool IsImageFileLoaded { get; private set; }

        /// <summary>
        /// Set only by SetSecureLoaderPassword, which keeps the caller's arrays rather than copies.
        /// </summary>
        public byte[] KeyPassword { get; private set; } = [];

        public byte[] MacPassword { get; private set; } = [];

        #endregion

        // Method
        // ======

        #region Memory

        /// <summary>
        /// Writes bytes at an address, replacing what was there.
        /// </summary>
        public void Write(uint address, byte[] data)
        {
            // The public write always overwrites, so it never raises the overlap error that the
            // loaders can.
            Write(address, data, true, "");
        }

        /// <summary>
        /// Reads bytes; a missing byte is 0xFF with <see cref="GetDataFlags.FillBlank"/>, else 0x00.
        /// </summary>
        public byte[] Read(uint address, int size, GetDataFlags flags)
        {
            var data = new byte[size];
            for (var i = 0; i < size; i++)
            {
                // unchecked lets the address wrap instead of throwing: 0xFFFFFFFE with size 4
                // reads 0xFFFFFFFE, 0xFFFFFFFF, 0 and 1.
                data[i] = _memory.TryGetValue(unchecked(address + (uint) i), out var value) ? value
                    : flags.HasFlag(GetDataFlags.FillBlank) ? (byte) 0xFF : (byte) 0x00;
            }

            return data;
        }

        public uint ReadUInt(uint address, bool bigEndian)
        {
            var data = Read(address, 4, GetDataFlags.FillBlank);
            // BitConverter uses host byte order. On a little-endian host the bytes 12 34 56 78
            // give 0x78563412, or 0x12345678 when bigEndian reverses them first.
            return BitConverter.ToUInt32(bigEndian ? data.Reverse().ToArray() : data);
        }

        public void WriteUInt(uint address, uint value, bool bigEndian)
        {
            Write(address, RfpConvert.UIntToByte(value, bigEndian));
        }

        /// <summary>
        /// Gets the extents of the data: one range a run of contiguous bytes.
        /// </summary>
        public IEnumerable<AddressRange> GetDataRanges()
        {
            AddressRange? current = null;
            foreach (var address in _memory.Keys)
            {
                // The keys arrive sorted, so a key one past End extends the run, and the long cast
                // stops End 0xFFFFFFFF plus 1 from wrapping to 0. Keys 10, 11, 12 and 20 give
                // 10–12 and 20–20.
                if (current != null && address == (long) current.End + 1)
                {
                    current = current with { End = address };
                    continue;
                }

                if (current != null)
                    yield return current;
                current = new AddressRange(address, address);
            }

            // Emits the last run, which the loop only holds.
            if (current != null)
                yield return current;
        }

        /// <summary>
        /// Removes the data in a range.
        /// </summary>
        public void Clear(AddressRange range)
        {
            // ToList takes a snapshot first, because removing entries while enumerating Keys would
            // throw.
            foreach (var address in _memory.Keys.Where(s => range.Start <= s && s <= range.End).ToList())
                _memory.Remove(address);
        }

        public void GetChecksum(SumTypes type, AddressRange range, out uint checksum)
        {
            // Missing bytes count as 0xFF, so blank space adds to the sum: two missing bytes give
            // a Sum16 of 0x1FE.
            var data = Read(range.Start, (int) range.Size, GetDataFlags.FillBlank);
            // Sum16 keeps the low 16 bits of the byte total, Sum32 wraps modulo 2^32, and any
            // other type gets CRC-32.
            checksum = type switch
            {
                SumTypes.Sum16 => (uint) data.Sum(s => s) & 0xFFFF,
                SumTypes.Sum32 => data.Aggregate(0u, (c, s) => c + s),
                _ => Crc32.HashToUInt32(data),
            };
        }

        #endregion

        #region Flash options

        public void SetOption(OptionDataType type, byte[] data)
        {
            Options[type] = data;
        }

        public bool HasOption(OptionDataType type)
        {
            return Options.ContainsKey(type);
        }

        public bool GetOption(OptionDataType type, out byte[] data)
        {
            // An absent type gives an empty array and false, so callers can use data without a
            // null check.
            data = Options.GetValueOrDefault(type, []);
            return Options.ContainsKey(type);
        }

        public void SetSecureLoaderPassword(int size, byte[] key, byte[] mac)
        {
            KeyPassword = key;
            MacPassword = mac;
        }

        #endregion

        #region Files

        /// <summary>
        /// Sets the password that opens an RPE file.
        /// </summary>
        public void SetPassword(string password)
        {
            _password = password;
        }

        /// <summary>
        /// Loads an Intel HEX or Motorola S-record file, or an RPI/RPE image.
        /// </summary>
        public void LoadFile(string path)
        {
            // The image test comes from the path before any read. A .rpe extension in any case is
            // decrypted, and anything else is read as text.
            var isImage = RfpFile.IsImageFile(path);
            var text = Path.GetExtension(path).Equals(".rpe", StringComparison.OrdinalIgnoreCase)
                ? Decrypt(File.ReadAllBytes(path), path.DP())
                : File.ReadAllText(path);
            // IsImageFileLoaded is ORed in next, so once an image is loaded it stays true across
            // later loads.
            LoadText(text, path.DP(), isImage);
            IsImageFileLoaded |= isImage;
        }

        public void LoadBinary(string path, uint address, FileFlags flags)
        {
            // Bytes that overlap loaded data throw unless FileFlags.Overwrite is set.
            Write(address, File.ReadAllBytes(path), flags.HasFlag(FileFlags.Overwrite), path.DP());
        }

        public void LoadUserKey(string path, uint address)
        {
            // Key bytes never overwrite: any overlap throws.
            Write(address, ReadKey(path), false, path.DP());
        }

        public void LoadKey(string path, OptionDataType type)
        {
            SetOption(type, ReadKey(path));
        }

        /// <summary>
        /// Saves the image as S-records, Intel HEX or an RPI image (S-records and one OPTION line an option).
        /// </summary>
        public void SaveFile(string path, FileType type, SaveFileFlags flags)
        {
            // An existing file without Overwrite throws before any text is built.
            CheckOverwrite(path, flags.HasFlag(SaveFileFlags.Overwrite));
            var sb = new StringBuilder();
            // Every type except Hex, image files included, is written as S-records, starting with
            // an S0 header of address 0.
            if (type != FileType.Hex)
                sb.AppendLine(SRecord('0', [0, 0]));

            uint upper = 0;
            foreach (var range in GetDataRanges())
            {
                for (var address = (long) range.Start; address <= range.End;)
                {
                    // A record holds at most 16 bytes and never crosses a 64 KiB boundary, because
                    // a HEX data record carries only the low 16 address bits. A 32-byte run at
                    // 0xFFF8 gives records of 8, 16 and 8 bytes. The address is a long so the loop
                    // can end after 0xFFFFFFFF.
                    var size = (int) Math.Min(Math.Min(16, range.End - address + 1), 0x10000 - (address & 0xFFFF));
                    // Within a run every byte exists, so no fill is needed.
                    var data = Read((uint) address, size, GetDataFlags.None);
                    if (type != FileType.Hex)
                    {
                        // Each S3 record's address bytes must be most significant first to load
                        // back, because LoadText builds addresses that way.
                        sb.AppendLine(SRecord('3', [.. RfpConvert.UIntToByte((uint) address, true), .. data]));
                    }
                    else
                    {
                        // An extended linear address record (type 4) is written only when the
                        // upper 16 bits change; upper starts at 0, so data below 0x10000 needs
                        // none.
                        if (address >> 16 != upper)
                        {
                            upper = (uint) (address >> 16);
                            sb.AppendLine(HexRecord(0, 4, [(byte) (upper >> 8), (byte) upper]));
                        }

                        sb.AppendLine(HexRecord((ushort) address, 0, data));
                    }

                    address += size;
                }
            }

            // Ends with an S7 record holding start address 0, or a HEX end-of-file record.
            sb.AppendLine(type != FileType.Hex ? SRecord('7', [0, 0, 0, 0]) : HexRecord(0, 1, []));
            // Options come after S7. LoadText works out an address size of 8 for S7, skips it and
            // reads on, so the OPTION lines load back.
            if (type == FileType.RfpImageFile)
            {
                foreach (var (option, data) in Options)
                    sb.AppendLine($"OPTION {option} {Convert.ToHexString(data)}");
            }

            File.WriteAllText(path, sb.ToString());
        }

        public void SaveBinary(string path, uint start, int size, FileFlags flags)
        {
            CheckOverwrite(path, flags.HasFlag(FileFlags.Overwrite));
            // Writes exactly size bytes and fills the gaps with 0xFF.
            File.WriteAllBytes(path, Read(start, size, GetDataFlags.FillBlank));
        }

        #endregion

        public void Dispose()
        {
            // Only the byte map is cleared; Options and the passwords stay.
            _memory.Clear();
            GC.SuppressFinalize(this);
        }

        #region Private methods

        private void Write(uint address, byte[] data, bool overwrite, string source)
        {
            for (var i = 0; i < data.Length; i++)
            {
                var target = unchecked(address + (uint) i);
                // Bytes before the overlapping one are already stored when this throws.
                if (!overwrite && _memory.ContainsKey(target))
                    throw new InvalidDataException($"{source}: data overlaps at {target:X8}");

                _memory[target] = data[i];
            }
        }

        private void LoadText(string text, string name, bool isImage)
        {
            // Holds the base from the last type 2 or 4 record, which is added to each data
            // record's 16-bit offset.
            uint upper = 0;
            // Splitting on '\n' and trimming also removes the '\r' of CRLF files.
            var lines = text.Split('\n');
            for (var n = 0; n < lines.Length; n++)
            {
                var line = lines[n].Trim();
                // n + 1 gives a 1-based line number in the messages.
                FileFormatException Error(string message) => new($"{name}({n + 1}): {message}");
                try
                {
                    if (line.Length == 0)
                        continue;

                    // OPTION lines count only in image files; anywhere else they reach "Unknown
                    // record".
                    if (isImage && line.StartsWith("OPTION "))
                    {
                        var parts = line.Split(' ');
                        // A missing value gives empty option data, and an unknown name makes
                        // Enum.Parse throw, which is reported as "Invalid record".
                        SetOption(Enum.Parse<OptionDataType>(parts[1]), Convert.FromHexString(parts.Length > 2 ? parts[2] : ""));
                    }
                    else if (line[0] == ':')
                    {
                        var bytes = Convert.FromHexString(line[1..]);
                        // Count, two address bytes, type and checksum give count + 5 bytes:
                        // ":020000040001F9" decodes to 7 bytes, and 7 = 2 + 5.
                        if (bytes.Length < 5 || bytes.Length != bytes[0] + 5)
                            throw Error("Invalid record length");
                        // All bytes, checksum included, sum to 0 modulo 256: 02 + 04 + 01 + F9 is
                        // 0x100.
                        if (bytes.Sum(s => s) % 256 != 0)
                            throw Error("Checksum error");

                        var data = bytes[4..^1];
                        switch (bytes[3])
                        {
                            case 0:
                                // Data records never overwrite, so an address repeated within a
                                // file, or across files loaded one after another, throws.
                                Write(upper + (uint) (bytes[1] << 8 | bytes[2]), data, false, name);
                                break;
                            case 1:
                                // The end-of-file record stops parsing, and any later lines are
                                // ignored.
                                return;
                            case 2:
                                // Type 2 sets a segment base of value × 16 (0x1000 gives 0x10000),
                                // and type 4 sets the upper 16 bits (0x0001 gives 0x10000); other
                                // types are ignored.
                                upper = (uint) (data[0] << 8 | data[1]) << 4;
                                break;
                            case 4:
                                upper = (uint) (data[0] << 8 | data[1]) << 16;
                                break;
                        }
                    }
                    else if (line[0] == 'S' && line.Length >= 4)
                    {
                        // The count byte must equal the number of bytes after it.
                        var bytes = Convert.FromHexString(line[2..]);
                        if (bytes.Length != bytes[0] + 1)
                            throw Error("Invalid record length");
                        // The checksum is a ones' complement, so count, address, data and checksum
                        // sum to 0xFF modulo 256.
                        if (bytes.Sum(s => s) % 256 != 0xFF)
                            throw Error("Checksum error");

                        // S1, S2 and S3 give 2, 3 and 4 address bytes. S0 (1) and S5 to S9 (6 to
                        // 10) fall outside 2..4 and carry no data.
                        var addressSize = line[1] - '0' + 1;
                        if (addressSize is >= 2 and <= 4)
                        {
                            // Address bytes are most significant first.
                            var address = bytes[1..(1 + addressSize)].Aggregate(0u, (c, s) => c << 8 | s);
                            Write(address, bytes[(1 + addressSize)..^1], false, name);
                        }
                    }
                    else
                    {
                        throw Error("Unknown record");
                    }
                }
                catch (Exception e) when (e is FormatException and not FileFormatException or IndexOutOfRangeException or ArgumentException)
                {
                    // Slicing and parse errors become one message with the line number;
                    // FileFormatException derives from FormatException and is excluded above, so
                    // the specific errors pass through.
                    throw Error("Invalid record");
                }
            }
        }

        /// <summary>
        /// Decrypts an RPE file: an RPI encrypted as "openssl enc -aes-256-cbc -pbkdf2 -salt" does.
        /// </summary>
        private string Decrypt(byte[] data, string name)
        {
            // The layout is the 8-byte "Salted__" tag, an 8-byte salt, then ciphertext; 32 bytes
            // is the header plus one 16-byte AES block.
            if (data.Length < 32 || Encoding.ASCII.GetString(data, 0, 8) != "Salted__")
                throw new FileFormatException($"{name}: not an RPE file");

            // PBKDF2-SHA256 with 10000 iterations gives 48 bytes: a 32-byte AES-256 key, then a
            // 16-byte IV.
            var keyIv = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(_password), data[8..16], 10000, HashAlgorithmName.SHA256, 48);
            using var aes = Aes.Create();
            aes.Key = keyIv[..32];
            try
            {
                // DecryptCbc checks PKCS7 padding, which a wrong key usually fails; that failure
                // is reported as a wrong password.
                return Encoding.UTF8.GetString(aes.DecryptCbc(data[16..], keyIv[32..]));
            }
            catch (CryptographicException)
            {
                throw new FileFormatException($"{name}: wrong password");
            }
        }

        /// <summary>
        /// Reads a key file: hex digits, '#' starts a comment.
        /// </summary>
        private static byte[] ReadKey(string path)
        {
            // Drops text after '#' on each line and all whitespace, then joins the lines: "0A 0B #
            // x" and "0C" give "0A0B0C".
            var text = string.Concat(File.ReadLines(path).Select(s => s.Split('#')[0]))
                             .Where(s => !char.IsWhiteSpace(s)).ToArray();
            try
            {
                // A file with no digits raises the same error as one with bad hex.
                return text.Length == 0 ? throw new FormatException() : Convert.FromHexString(text);
            }
            catch (FormatException)
            {
                throw new FileFormatException($"{path.DP()}: invalid key file");
            }
        }

        private static void CheckOverwrite(string path, bool overwrite)
        {
            if (!overwrite && File.Exists(path))
                throw new IOException($"File already exists: {path.DP()}");
        }

        private static string SRecord(char type, byte[] body)
        {
            var count = (byte) (body.Length + 1);
            // The checksum is the ones' complement of count plus body; the S0 header {0,0} has
            // count 3, so it gives "S0030000FC".
            var checksum = (byte) ~(count + body.Sum(s => s));
            return $"S{type}{count:X2}{Convert.ToHexString(body)}{checksum:X2}";
        }

        private static string HexRecord(ushort address, byte type, byte[] data)
        {
            byte[] bytes = [(byte) data.Length, (byte) (address >> 8), (byte) address, type, .. data];
            // The checksum is the two's complement of the byte sum, so the end record 00 00 00 01
            // gives ":00000001FF".
            return $":{Convert.ToHexString(bytes)}{(byte) -bytes.Sum(s => s):X2}";
        }

        #endregion
    }

    /// <summary>
    /// Reads flash options of a <see cref="HexBuffer"/> as 32-bit little-endian values.
    /// </summary>
    public static class HexBufferExtensions
    {
        public static bool GetOption(this HexBuffer buffer, OptionDataType type, out uint[] data)
        {
            var result = buffer.GetOption(type, out byte[] bytes);
            // Reads whole 4-byte words in host byte order; 1 to 3 trailing bytes are dropped, and
            // an absent option gives an empty array with false.
            data = Enumerable.Range(0, bytes.Length / 4).Select(s => BitConverter.ToUInt32(bytes, s * 4)).ToArray();
            return result;
        }

        public static bool GetOption(this HexBuffer buffer, OptionDataType type, out uint data)
        {
            var result = buffer.GetOption(type, out uint[] values);
            // The first word, or 0 when there is none; only the returned flag tells whether the
            // option exists.
            data = values.FirstOrDefault();
            return result;
        }
    }
}
