/*
 * Tests that run the command-line flash programmer against simulated tools and devices, then check
 * the printed output, the files it writes and its trace logs. Within a test, each run sees the
 * device state left by the runs before it, so a test can program, then read, verify or checksum,
 * and compare. The base class supplies Ok and Fails, which both return the printed text; Ok can
 * also take text that answers the program's prompts. WriteApp writes app.bin and returns bytes the
 * tests compare with what they read back.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CaltaTor.FlashProgrammer.DataType;
using Xunit;

namespace RfpCli.Tests
{
    public class DeviceTests : CliTest
    {
        /// <summary>
        /// A 16-byte ID code as 32 hex digits; RH850 wants 32 bytes, so it is rejected there.
        /// </summary>
        private const string Id = "00112233445566778899AABBCCDDEEFF";

        /// <summary>
        /// Prefix for RA runs through the e2l tool; the trailing space lets options be appended
        /// directly.
        /// </summary>
        private const string RA = "-d RA -t e2l ";

        /// <summary>
        /// Keeps only the lines starting with '[', which are the per-area results such as "[Code
        /// Flash] 00000000 - 0000FFFF: value". Two runs can then be compared on their checksums
        /// alone, ignoring headers and timing text.
        /// </summary>
        private static string Sums(string output) => string.Join("\n", output.Split('\n').Where(s => s.StartsWith('[')));

        [Fact]
        public void ListToolsShowsTheConnectedTools()
        {
            Assert.Contains("e2l   E2 emulator Lite: E2LITESIM001\n", Ok("-d RA -lt"));
            // "e2l:NOSUCH" asks for a tool by serial, so an unknown serial must fail with the
            // serial in the message.
            Assert.Contains("Tool not found: E2 emulator Lite (NOSUCH)", Fails("-d RA -t e2l:NOSUCH -sig"));
        }

        [Fact]
        public void SignatureShowsToolDeviceAndMemory()
        {
            var output = Ok(RA + "-sig -vo 3.3");
            foreach (var line in new[] { "Tool: E2 emulator Lite (E2LITESIM001)", "Interface: 2 wire UART", "Emulator power supply: 3.3V",
                         "Device: Simulated RA", "Unique ID: 010123456789ABCDEF0123456789ABCD", "Current state: CM", "SECDBG Key Injection: No",
                         "00000000 - 0000FFFF: Code Flash (Block Size: 8 KB)", "08000000 - 08000FFF: Data Flash (Block Size: 64 Bytes)" })
                Assert.Contains(line + "\n", output);
        }

        [Fact]
        public void RXAsksForTheMainClock()
        {
            // With -noquery and no -osc the program cannot ask for the clock, so it stops with a
            // cancellation.
            Assert.Contains("Error: User Cancelled", Fails("-d RX -t e2 -sig -noquery"));
            Assert.Contains("Main Clock: 12 MHz", Ok("-d RX -t e2 -sig -osc 12"));
            // The answer 30 is outside 8.0 - 24.0, so the prompt repeats and 12.5 is taken; hence
            // two prompts.
            var output = Ok("-d RX -t e2 -sig", "30\n12.5\n");
            Assert.Equal(2, Regex.Matches(output, @"Main clock \[MHz\] \(8\.0 - 24\.0\): ").Count);
            Assert.Contains("Main Clock: 12.5 MHz", output);
        }

        [Fact]
        public void AutoProgramsWhatReadGivesBack()
        {
            var app = WriteApp();
            // Auto mode erases, programs and verifies in one run.
            var output = Ok(RA + "-a -bin 0 app.bin");
            Assert.Contains("Erasing the target device\n[Code Flash] 00000000 - 0000FFFF\n", output);
            Assert.Contains("Verifying data on the target device\n", output);
            // With -skip-blankread, blank flash is left out of the file, so only the programmed
            // range appears.
            Ok(RA + "-read out.mot -skip-blankread");
            using var read = new HexBuffer();
            read.LoadFile("out.mot");
            Assert.Equal(new AddressRange(0, 0x3FFF), read.GetDataRanges().Single());
            Assert.Equal(app, read.Read(0, app.Length, GetDataFlags.None));
            // Without that option the whole of each area is read, including an area beyond the two
            // the signature lists.
            Ok(RA + "-read out.hex -format hex");
            using var full = new HexBuffer();
            full.LoadFile("out.hex");
            Assert.Equal("0-FFFF 8000000-8000FFF 8010000-80103FF", string.Join(" ", full.GetDataRanges().Select(s => $"{s.Start:X}-{s.End:X}")));
        }

        [Fact]
        public void ChecksumOfTheDeviceEqualsThatOfTheFile()
        {
            WriteApp();
            Ok(RA + "-p -bin 0 app.bin");
            var device = Ok(RA + "-c");
            Assert.Contains("Calculating checksum of the device (SUM32)\n[Code Flash] 00000000 - 0000FFFF: ", device);
            Assert.Equal(Sums(device), Sums(Ok(RA + "-cf -bin 0 app.bin")));
            // XOR with 1 flips one bit of the first byte, and -data 0 overrides that byte, so the
            // file's checksum must differ from the device's.
            Assert.NotEqual(Sums(device), Sums(Ok(RA + "-cf -bin 0 app.bin -data 0 " + (File.ReadAllBytes("app.bin")[0] ^ 1).ToString("X2"))));
            var crc = Ok(RA + "-c -crc");
            Assert.Contains("(CRC-32)", crc);
            Assert.Equal(Sums(crc), Sums(Ok(RA + "-cf -crc -bin 0 app.bin")));
            // RL78 defaults to SUM16, and its result lines carry no address range.
            Assert.Matches(@"\(SUM16\)\n\[Code Flash\]: 0000\n\[Data Flash\]: F000\n", Ok("-d RL78 -t e2l -c"));
        }

        [Fact]
        public void VerifyFailsOnADifference()
        {
            var app = WriteApp();
            Ok(RA + "-p -bin 0 app.bin");
            Ok(RA + "-v -bin \"\" app.bin");
            // -data 10 changes byte 0x10 (16), so the first mismatch is at 00000010 and shows the
            // device's original byte app[16].
            Assert.Contains($"Verify error at 00000010: device {app[16]:X2}", Fails(RA + $"-v -bin 0 app.bin -data 10 {app[16] ^ 1:X2}"));
        }

        [Fact]
        public void BlankCheckAndItsModeStopBeforeAnyChange()
        {
            Assert.Contains("[Code Flash] 00000000 - 0000FFFF: Blank\n", Ok(RA + "-blankcheck"));
            // Mode notblank on a still-blank device must refuse before erasing.
            Assert.Contains("the device is blank", Fails(RA + "-blankcheck-mode notblank -e"));
            WriteApp();
            Ok(RA + "-blankcheck-mode blank -p -bin 0 app.bin");
            var output = Ok(RA + "-blankcheck");
            Assert.Contains("[Code Flash] 00000000 - 0000FFFF: Not Blank\n[Data Flash] 08000000 - 08000FFF: Blank\n", output);
            // The refused erase leaves the program intact, which the verify on the next line
            // proves.
            Assert.Contains("the device is not blank", Fails(RA + "-blankcheck-mode blank -e"));
            Ok(RA + "-v -bin 0 app.bin");
            Assert.Contains("[Code Flash]: Blank\n[Data Flash]: Blank\n", Ok("-d RL78 -t e2l -blankcheck"));
        }

        [Fact]
        public void EraseTakesTheRangeAndItsExclusion()
        {
            WriteApp();
            Ok(RA + "-p -bin 0 app.bin");
            // Code flash blocks are 8 KB, so 0-1FFF is exactly one block.
            Ok(RA + "-e -range 0,1FFF");
            Assert.Contains(": Blank", Ok(RA + "-blankcheck -range 0,1FFF"));
            // The excluded 2000-3FFF survives this erase, so part of it must still read Not Blank.
            Ok(RA + "-e -range 0,FFFF -range-exclude 2000,3FFF");
            Assert.Contains(": Not Blank", Ok(RA + "-blankcheck -range 2000,2FFF"));
        }

        [Fact]
        public void ProgramNeedsErasedCellsAndFillsWithFF()
        {
            WriteApp();
            Ok(RA + "-p -bin 0 app.bin");
            // The cells at 0 already hold data, and without erasing they cannot be programmed.
            Assert.Contains("Flash memory is not erased at 00000000", Fails(RA + "-p -noerase -bin 0 app.bin"));
            // Only the block holding address 0 is rewritten, so 2000 keeps its app bytes and does
            // not read FF FF.
            Ok(RA + "-p -data 0 01");
            Assert.DoesNotContain("FF FF", Ok(RA + "-rv 2000 2"));
            // With the code fill over 0-3FFF, every byte not given is written as FF, so 2000 now
            // reads FF FF.
            Ok(RA + "-p -fill code -range 0,3FFF -data 0 01");
            Assert.Contains("00002000: FF FF\n", Ok(RA + "-rv 2000 2"));
        }

        [Fact]
        public void EraseChipClearsMemoryAndFlashOptions()
        {
            WriteApp();
            Ok(RA + "-p -bin 0 app.bin -fo aw 0,1FFF");
            Ok(RA + "-erase-chip");
            Assert.DoesNotContain("Not Blank", Ok(RA + "-blankcheck"));
            // After erase-chip the flash options show only the DLM state; no access window or ID
            // remains.
            Assert.EndsWith("[Read flash options]\nDLM State: SSD\n\n\n", Ok(RA + "-rfo"));
        }

        [Fact]
        public void ReadBinaryAndView()
        {
            File.WriteAllBytes("a.bin", Enumerable.Range(0, 16).Select(s => (byte) s).ToArray());
            Ok(RA + "-p -bin 0 a.bin");
            // Start 8, length 10 bytes: bytes 8-15 from a.bin, then two FF bytes of erased flash.
            Ok(RA + "-read-bin 8 10 r.bin");
            Assert.Equal(new byte[] { 8, 9, 10, 11, 12, 13, 14, 15, 0xFF, 0xFF }, File.ReadAllBytes("r.bin"));
            // 20 bytes read as 4-byte words: four data words, then one erased word; big endian
            // keeps memory order.
            Assert.Contains("00000000: 00010203 04050607 08090A0B 0C0D0E0F\n00000010: FFFFFFFF\n", Ok(RA + "-rv 0 20 -view-size 4 -endian big"));
            // The default little endian reverses the bytes in each word: bytes 00 01 show as 0100.
            Assert.Contains("00000000: 0100 0302\n", Ok(RA + "-rv 0 4 -view-size 2"));
        }

        [Fact]
        public void FlashOptionsReadBackAsWritten()
        {
            // Programs only flash options, with no memory data.
            Ok(RA + $"-p -fo aw 0,1FFF -fo aw-flags protect,inside -fo boundary 1,2,3,4,5 -fo id {Id}");
            // Once the ID code is set, reading needs -auth id.
            var output = Ok(RA + $"-rfo -auth id {Id}");
            foreach (var line in new[] { "ID Code: " + Id, "Access Window: 00000000,00001FFF", "Access Window Flags: protect,inside", "DLM State: SSD", "Boundary: 1,2,3,4,5" })
                Assert.Contains(line + "\n", output);
            Ok("-d RL78 -t e2l -p -fo flags id,r");
            Assert.Contains("Protection Flags: id,r\n", Ok("-d RL78 -t e2l -rfo"));
            Ok("-d RE -t e2l -p -fo ex 00112233445566778899AABBCC -fo ex-flags protect");
            Assert.Contains("Extra Option: 00112233445566778899AABBCC\nExtra Option Flags: protect\n", Ok("-d RE -t e2l -rfo"));
            // RL78 has no ID code option, so setting one is refused.
            Assert.Contains("Flash option not supported: ID Code", Fails($"-d RL78 -t e2l -p -fo id {Id}"));
            Ok("-d RH850 -t e2l -p -fo lb \"\" -fo otp 0,FFF");
            Assert.Contains("Lock Bits: \nOTP: 00000000,00000FFF\n", Ok("-d RH850 -t e2l -rfo"));
            Assert.Contains("ID code must be 32 bytes", Fails($"-d RH850 -t e2l -p -fo id {Id}"));
        }

        [Fact]
        public void ReadModifyWriteChangesJustThoseWords()
        {
            File.WriteAllBytes("a.bin", Enumerable.Range(0, 16).Select(s => (byte) s).ToArray());
            Ok(RA + "-p -bin 0 a.bin");
            // Word 4 holds 0x07060504; setting bit 3 gives 0x0706050C. Word 8 is replaced whole.
            Ok(RA + "-write32 8 12345678 -writebit 4 3 1");
            Assert.Contains("00000000: 03020100 0706050C 12345678 0F0E0D0C\n", Ok(RA + "-rv 0 16 -view-size 4"));
            // Bit 32 lies outside a 32-bit word, whose bits are 0-31.
            Assert.Contains("Invalid value: 32 1", Fails(RA + "-writebit 4 32 1"));
        }

        [Fact]
        public void ListsOfTheConnectedDevice()
        {
            Assert.EndsWith("115,200 bps\n250,000 bps\n500,000 bps\n1,000,000 bps\n\n", Ok("-d RL78 -t e2l -ls"));
            var options = Ok(RA + "-lfo");
            // The RA option names in the order the device lists them.
            Assert.Contains("\naw\naw-flags\nid\nstate\nboundary\nboundary-file\nseckey\nnonseckey\nrmakey\n", options);
            Assert.DoesNotContain("opbt", options);
        }

        [Fact]
        public void IDCodeGuardsTheDevice()
        {
            Ok(RA + $"-p -fo id {Id}");
            // The ID code now blocks access; with -noquery there is no prompt, so the run fails.
            var output = Fails(RA + "-sig -noquery");
            Assert.Contains("Warning: Authentication failure", output);
            Assert.Contains("ID authentication failed", output);
            Ok(RA + $"-sig -auth id {Id}");
            // The unauthenticated first try and the wrong answer 00 each print a warning; the
            // correct ID then succeeds.
            Assert.Equal(2, Regex.Matches(Ok(RA + "-sig", $"00\n{Id}\n"), "Warning: Authentication failure").Count);
        }

        [Fact]
        public void DlmStateMovesOnlyForward()
        {
            Assert.Contains("Checking whether the state transition is possible: OK", Ok(RA + "-dlm nsecsd"));
            Assert.Contains("Current state: NSECSD", Ok(RA + "-sig"));
            // The device is already past SSD, and the state cannot move back.
            Assert.Contains("State transition not allowed: NSECSD -> SSD", Fails(RA + "-dlm ssd"));
            // The DLM state can also be moved by the state flash option.
            Ok(RA + "-p -fo state dpl");
            Assert.Contains("Current state: DPL", Ok(RA + "-sig"));
            Ok(RA + "-dlm rma_req");
            Assert.Contains("Current state: RMA_REQ", Ok(RA + "-sig"));
            // After RMA_REQ, LCK_BOOT is refused as well.
            Assert.Contains("State transition not allowed: RMA_REQ -> LCK_BOOT", Fails(RA + "-dlm lck_boot"));
        }

        [Fact]
        public void UserKeyAndKeysAreProgrammed()
        {
            // Key file format: a '#' comment line, then 16 bytes of hex split by spaces.
            File.WriteAllText("k.key", "# key\n0011223344556677 8899AABBCCDDEEFF\n");
            Ok(RA + "-a -userkey 08010000 k.key -fo seckey k.key");
            var output = Ok(RA + "-sig");
            // The seckey option sets only the SECDBG injection; NONSECDBG stays No.
            Assert.Contains("SECDBG Key Injection: Yes\nNONSECDBG Key Injection: No\n", output);
            Assert.Contains("08010000: 00 11 22 33 44 55 66 77 88 99 AA BB CC DD EE FF\n", Ok(RA + "-rv 08010000 16"));
        }

        [Fact]
        public void ImageFileProgramsTheDevice()
        {
            WriteApp();
            // Writes an image holding both the program data and the access window; the next run
            // programs from it.
            Ok(RA + "-write-rpi img.rpi -bin 0 app.bin -fo aw 0,1FFF");
            Ok(RA + "-p img.rpi");
            Ok(RA + "-v -bin 0 app.bin");
            Assert.Contains("Access Window: 00000000,00001FFF", Ok(RA + "-rfo"));
            Assert.Contains("Recovering the startup area", Ok(RA + "-swas-recover"));
        }

        [Fact]
        public void DataOutsideTheDeviceIsChecked()
        {
            // With the range check on, data outside device memory fails the run.
            Assert.Contains("Data out of the device memory: 20000000 - 20000000", Fails(RA + "-p -data 20000000 01"));
            // -nocheck-range turns the error into a warning, and -nocheck-range-force removes even
            // that.
            Assert.Contains("Warning: Data out of the device memory", Ok(RA + "-p -data 20000000 01 -nocheck-range"));
            Assert.DoesNotContain("Data out of", Ok(RA + "-p -data 20000000 01 -nocheck-range-force"));
        }

        [Fact]
        public void TraceAndLogFiles()
        {
            // A serial port instead of a tool; -s 500K sets 500,000 bps, -showtrace prints the
            // protocol, -time stamps it, and -log copies the console.
            var output = Ok("-d RL78 -port COM1 -s 500K -sig -showtrace -tracelog t.log -time -log l.txt");
            Assert.Contains("Speed: 500,000 bps", output);
            Assert.Matches(@"\] 050020A1070004000000\n", output);
            // With -time, each trace line starts with [hh:mm:ss.fff].
            Assert.Matches(@"\[\d\d:\d\d:\d\d\.\d{3}\] 050020A1", File.ReadAllText("t.log"));
            // The log file must equal the console output exactly.
            Assert.Equal(output, File.ReadAllText("l.txt"));
        }

        /// <summary>
        /// Each row gives options and the hex command fragments they should put in the trace. A '!'
        /// prefix means the fragment must be absent.
        /// </summary>
        [Theory]
        [InlineData("-d RL78 -port COM1 -s 500K -dtr -run -sig", "0103000001 050020A10700 0201")]
        [InlineData("-d RL78 -port COM1 -rts-inv -sig", "0103000008")]
        [InlineData("-d RX -t e2 -osc 12 -if uart -sig", "0102030100 08001BB700")]
        [InlineData("-d RH850 -t e2 -iomode manual -sig", "0502000000000400")]
        [InlineData("-d RH850 -t e2 -io0 low -sig", "04010000000000")]
        [InlineData("-d RL78 -t e2l -wv -sig", "050000C2010005000000")]
        [InlineData("-d RL78LPDF -t e2l -sig", "050000C2010024000000")]
        [InlineData("-d RA -t e2l -endian big -sig", "05000000000002000000")]
        [InlineData("-d RA -t e2l -svr-override -sig", "0500000000000C000000")]
        [InlineData("-d RA -t e2l -auth id 0011 -sig", "07000011")]
        [InlineData("-d RA -t e2l -key-password 000102030405060708090A0B0C0D0E0F -mac-password 101112131415161718191A1B1C1D1E1F -sig",
            "06000102030405060708090A0B0C0D0E0F101112131415161718191A1B1C1D1E1F")]
        [InlineData("-d RA -t e2l -v -bin 0 app.bin -verifybytransfer", "1200000000 !1300000000")]
        [InlineData("-d RA -t e2l -v -bin 0 app.bin", "1300000000")]
        [InlineData("-d RA -t e2l -a -fo aw 0,1FFF", "1702")]
        [InlineData("-d RA -t e2l -a -fo aw 0,1FFF -noverify-fo", "!1702")]
        [InlineData("-d RA -t e2l -a -fo id 00112233445566778899AABBCCDDEEFF -noverify-id", "!1705")]
        [InlineData("-d RA -t e2l -dlm ssd -use-uid", "19040000000101012345")]
        [InlineData("-d RA -t e2l -dlm ssd", "190400000000 !1904000000010101")]
        public void SettingsReachTheTool(string args, string commands)
        {
            // Programs app.bin first, so the verify and auto rows compare against real data.
            WriteApp();
            Ok(RA + "-p -bin 0 app.bin");
            Ok(args + " -tracelog t.log");
            // Whitespace is removed so a fragment matches even where the trace splits it over
            // spaces or lines.
            var trace = Regex.Replace(File.ReadAllText("t.log"), @"\s", "");
            foreach (var command in commands.Split(' '))
            {
                if (command.StartsWith('!'))
                    Assert.DoesNotContain(command[1..], trace);
                else
                    Assert.Contains(command, trace);
            }
        }
    }
}
