/*
 * Exercises loading, merging and writing program data through the command line, then checks the
 * address range helpers directly. The file tests write small Intel HEX, S-record, image, key and
 * boundary files and run the program with -output-file. They then compare the written text or the
 * error message, which includes the file name and line of a bad record. The last test runs the
 * range extension methods against a two-area memory map built in code.
 */
using System;
using System.IO;
using System.Linq;
using CaltaTor.FlashProgrammer.Api;
using CaltaTor.FlashProgrammer.DataType;
using Xunit;

namespace RfpCli.Tests
{
    public class DataTests : CliTest
    {
        /// <summary>
        /// Three Intel HEX records: an extended linear address of zero, sixteen bytes 00 to 0F at
        /// address 0, and end of file. The text is 72 characters long (16 + 44 + 12), which is the
        /// size the loader reports.
        /// </summary>
        private const string Hex = ":020000040000FA\n:10000000000102030405060708090A0B0C0D0E0F78\n:00000001FF\n";

        private const string Id = "00112233445566778899AABBCCDDEEFF";

        [Fact]
        public void OutputFileHoldsFileBinaryAndData()
        {
            File.WriteAllText("a.hex", Hex);
            File.WriteAllBytes("b.bin", [0x11, 0x22, 0x33, 0x44]);
            // Sources are merged by address. The hex bytes at 0, the binary at 0x8000 and the
            // -data bytes at 0x8100 each become one S3 record, between the header and end records.
            var output = Ok("-d RA -file a.hex -bin 8000 b.bin -data 8100 0102A0FF -output-file srec out.mot");
            Assert.Contains("Load: a.hex (Size=72, CRC=7E823B12)", output);
            Assert.Equal(
                "S0030000FC\nS31500000000000102030405060708090A0B0C0D0E0F72\nS3090000800011223344CC\nS309000081000102A0FFD3\nS70500000000FA\n",
                File.ReadAllText("out.mot"));
        }

        [Fact]
        public void HexOutputLoadsBackToTheSameBytes()
        {
            File.WriteAllBytes("b.bin", Enumerable.Range(0, 40).Select(s => (byte) s).ToArray());
            Ok("-d RA -bin FFF0 b.bin -output-file hex out.hex");
            // Forty bytes from 0xFFF0 end at 0x10017, past 0xFFFF, so the hex writer emits an
            // extended linear address record with upper value 0001.
            Assert.Contains(":020000040001F9", File.ReadAllText("out.hex"));
            Ok("-d RA out.hex -output-file srec again.mot");
            Ok("-d RA -bin FFF0 b.bin -output-file srec first.mot");
            Assert.Equal(File.ReadAllText("first.mot"), File.ReadAllText("again.mot"));
            // Two files that cover the same addresses are rejected, and the message names the
            // first shared address.
            Assert.Contains("again.mot: data overlaps at 0000FFF0", Fails("-d RA out.hex again.mot -output-file srec x.mot"));
            Ok("-d RA out.hex -bin FFF0 b.bin -output-file srec x.mot");
        }

        [Fact]
        public void ImageFileKeepsDataAndOptions()
        {
            File.WriteAllText("a.hex", Hex);
            Ok($"-d RA -file a.hex -fo id {Id} -output-file rpi x.rpi");
            // The image format appends flash options as OPTION lines after the data records.
            // Reading the image back gives the same data as the plain hex.
            Assert.EndsWith($"OPTION ID {Id}\n", File.ReadAllText("x.rpi"));
            Ok("-d RA -file x.rpi -output-file srec y.mot");
            Ok("-d RA -file a.hex -output-file srec a.mot");
            Assert.Equal(File.ReadAllText("a.mot"), File.ReadAllText("y.mot"));
            File.WriteAllText("k.key", Id);
            Assert.Contains("Option -userkey cannot be used with an image file", Fails("-d RA -file x.rpi -userkey 0 k.key"));
            Assert.Contains("Option -flashoption cannot be used with an image file", Fails($"-d RA -file x.rpi -fo id {Id}"));
            Assert.Contains("Multiple files cannot be specified with image file", Fails("-d RA x.rpi a.hex"));
        }

        [Fact]
        public void EncryptedImageOpensWithItsPassword()
        {
            // Made by: openssl enc -aes-256-cbc -pbkdf2 -salt -pass pass:secret
            File.WriteAllBytes("x.rpe", Convert.FromBase64String(
                "U2FsdGVkX19f2NhVycJFq3yahPQLh2UgXv6EKn3XoHc7g3Cwlb8i8MhEVnB4RFnTY1V+JBTru/eo6NVQozqyY/YOuzH2gJ8uxTurcIVLFANCb17cOK23r2f8BK9UX6nmMcSSX2TJbynbo/HBGSbkqg=="));
            Ok("-d RA -file x.rpe -rpe-password secret -output-file rpi z.rpi");
            Assert.Equal($"S0030000FC\nS31500000000000102030405060708090A0B0C0D0E0F72\nS70500000000FA\nOPTION ID {Id}\n", File.ReadAllText("z.rpi"));
            Assert.Contains("x.rpe: wrong password", Fails("-d RA -file x.rpe -rpe-password wrong -output-file rpi z.rpi"));
        }

        [Fact]
        public void BoundaryFileGivesTheBoundaryOption()
        {
            File.WriteAllText("part.txt", "CodeFlashSecure=0x8000\nCodeFlashCallable=0\nDataFlashSecure=1024\nSramSecure=0x1000\nSramCallable=0\n");
            Ok("-d RA -fo boundary-file part.txt -output-file rpi p.rpi");
            // Each of the five values is written as four little-endian bytes, in file order. For
            // example, 0x8000 gives 00800000, decimal 1024 gives 00040000 and 0x1000 gives
            // 00100000, so both decimal and 0x forms are read.
            Assert.Contains("OPTION BOUNDARY 0080000000000000000400000010000000000000", File.ReadAllText("p.rpi"));
            File.WriteAllText("bad.txt", "CodeFlashSecure=zz\n");
            Assert.Contains("Failed to load file: bad.txt", Fails("-d RA -fo boundary-file bad.txt"));
            File.WriteAllText("bad.txt", "CodeFlashSecure=1\n");
            // A value of 1 parses but is still refused, so the loader checks values beyond their
            // syntax.
            Assert.Contains("Failed to load file: bad.txt", Fails("-d RA -fo boundary-file bad.txt"));
        }

        [Theory]
        [InlineData("a.hex", ":10000000000102030405060708090A0B0C0D0E0F77\n", "a.hex(1): Checksum error")]
        [InlineData("a.hex", ":020000040000FA\n:0F000000000102030405060708090A0B0C0D0E0F78\n", "a.hex(2): Invalid record length")]
        [InlineData("a.hex", ":1000000000010203\n", "a.hex(1): Invalid record length")]
        [InlineData("a.hex", ":020000040000F9\n", "a.hex(1): Checksum error")]
        [InlineData("a.mot", "S0030000FC\nS31500000000000102030405060708090A0B0C0D0E0F73\n", "a.mot(2): Checksum error")]
        [InlineData("a.mot", "S30500000000\n", "a.mot(1): Invalid record length")]
        [InlineData("a.mot", "S3XX\n", "a.mot(1): Invalid record")]
        [InlineData("a.mot", "hello\n", "a.mot(1): Unknown record")]
        [InlineData("a.rpi", "OPTION NOSUCH 00\n", "a.rpi(1): Invalid record")]
        [InlineData("k.key", "# no key\n", "k.key: invalid key file")]
        [InlineData("k.key", "0011G\n", "k.key: invalid key file")]
        public void ParseErrors(string name, string text, string message)
        {
            File.WriteAllText(name, text);
            // Key files go through -fo seckey. Every other file is loaded as data and converted,
            // so its parse error comes out.
            var args = name == "k.key" ? "-d RA -fo seckey k.key" : "-d RA " + name + " -output-file srec out.mot";
            Assert.Contains(message, Fails(args));
        }

        [Fact]
        public void MissingFilesAreErrors()
        {
            Assert.Contains("Could not find file", Fails("-d RA nofile.hex -output-file srec out.mot"));
            Assert.Contains("Could not find file", Fails("-d RA -bin 0 nofile.bin -output-file srec out.mot"));
        }

        /// <summary>
        /// The low 64 KiB area has 0x2000-byte blocks and 0x80-byte write units. The top 64 KiB
        /// area has 0x40-byte blocks and 4-byte units. Everything between them is in no area.
        /// </summary>
        private static readonly MemoryInfo Memory = new()
        {
            Areas =
            [
                new MemoryAreaInfo { StartAddress = 0x0000, EndAddress = 0xFFFF, BlockSize = 0x2000, WriteUnit = 0x80 },
                new MemoryAreaInfo { StartAddress = 0xFFFF0000, EndAddress = 0xFFFFFFFF, BlockSize = 0x40, WriteUnit = 4 },
            ],
        };

        private static string Text(System.Collections.Generic.IEnumerable<AddressRange> ranges)
        {
            return string.Join(" ", ranges.Select(s => $"{s.Start:X}-{s.End:X}"));
        }

        [Fact]
        public void RangeOperations()
        {
            AddressRange[] all = [new(0, 0xFFFFFFFF)];
            // An empty filter keeps every address.
            Assert.Equal("0-FFFFFFFF", Text(all.FilterAddress([])));
            Assert.Equal("10-1F 30-3F", Text(all.FilterAddress([new(0x10, 0x1F), new(0x30, 0x3F)])));
            Assert.Equal("0-F 20-FFFFFFFF", Text(all.RemoveAddress([new(0x10, 0x1F)])));
            // Removing single addresses at both ends leaves the middle, with no wrap past
            // 0xFFFFFFFF.
            Assert.Equal("1-FFFFFFFE", Text(all.RemoveAddress([new(0, 0), new(0xFFFFFFFF, 0xFFFFFFFF)])));
            Assert.Equal("", Text(all.RemoveAddress([new(0, 0xFFFFFFFF)])));
            Assert.Equal("0-FFFF FFFF0000-FFFFFFFF", Text(all.SplitByArea(Memory)));
            // The part from 0x10000 to 0x1000F lies in no area and is dropped.
            Assert.Equal("FFF0-FFFF", Text(new AddressRange[] { new(0xFFF0, 0x1000F) }.SplitByArea(Memory)));
            // After sorting by start, overlapping ranges merge, so 0-10 joins 10-2F and
            // FFFFFFF8-FFFFFFFF folds into FFFFFFF0-FFFFFFFF.
            Assert.Equal("0-2F FFFFFFF0-FFFFFFFF", Text(new AddressRange[] { new(0xFFFFFFF0, 0xFFFFFFFF), new(0x10, 0x2F), new(0, 0x10), new(0xFFFFFFF8, 0xFFFFFFFF) }.SortAndMerge()));
            // These stay apart because 0x10 lies between them uncovered.
            Assert.Equal("0-F 11-11", Text(new AddressRange[] { new(0x11, 0x11), new(0, 0xF) }.SortAndMerge()));
            var device = new DeviceInfo { Memory = Memory };
            // 0x7F-0x80 widens to whole 0x80-byte units, 0 to 0xFF. 0xFFFFFFFD widens to its
            // 4-byte unit at the top of the address space.
            Assert.Equal("0-FF FFFFFFFC-FFFFFFFF", Text(new AddressRange[] { new(0x7F, 0x80), new(0xFFFFFFFD, 0xFFFFFFFD) }.AlignWriteUnit(device)));
            // Addresses 0x100 and 0x2000 grow to their 0x2000-byte blocks, 0-1FFF and 2000-3FFF,
            // which then merge into one range.
            Assert.Equal("0-3FFF", Text(new AddressRange[] { new(0x100, 0x100), new(0x2000, 0x2000) }.AlignEraseUnit(device)));
            // A range outside every area is left as given.
            Assert.Equal("20000-20003", Text(new AddressRange[] { new(0x20000, 0x20003) }.AlignEraseUnit(device)));
        }
    }
}
