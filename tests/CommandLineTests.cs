/*
 * Checks the program's informational options and its rejection of bad command lines, each run in
 * its own folder through the shared base class. Help, version and list outputs are compared as
 * exact text. Error cases only require the expected message somewhere in the output of a failed
 * run.
 */
using System.IO.Ports;
using Xunit;

namespace RfpCli.Tests
{
    public class CommandLineTests : CliTest
    {
        [Fact]
        public void HelpShowsTitleVersionAndDescribedOptions()
        {
            var (code, output) = Run("-h");
            Assert.Equal(0, code);
            Assert.StartsWith("Elmerex Flash Programmer CLI V1.03", output);
            // The pattern requires a two-space indent and at least one space before the
            // description, so option rows must stay in a column.
            Assert.Matches(@"\n  -device, -d <type> +Select device type\n", output);
            Assert.Matches(@"\n  -io<n> <signal> +Set io mode pin", output);
            // Numbered pin options appear once, in the generic -io<n> form, and -tracelog is kept
            // out of help.
            Assert.DoesNotContain("-io1", output);
            Assert.DoesNotContain("-tracelog", output);
            Assert.Equal("V1.03\n", Ok("-ver"));
        }

        [Fact]
        public void ListDevicesShowsEveryDevice()
        {
            Assert.Equal("RA\nRE\nRH850\nRL78\nRL78LPDF\nRX\n", Ok("-ld"));
        }

        [Fact]
        public void ListInterfacesNeedsATool()
        {
            // Interface listing needs a tool. Each line gives the short name, two spaces and a
            // description.
            Assert.Equal("fine  FINE\nuart  2 wire UART\n", Ok("-d RX -t e2 -li"));
            Assert.Contains("Option required: -tool", Fails("-d RX -li"));
        }

        [Fact]
        public void ListPortsShowsTheSerialPorts()
        {
            var ports = SerialPort.GetPortNames();
            // The expected text is built from the machine's own ports, so the test holds whether
            // or not any exist.
            Assert.Equal(ports.Length > 0 ? string.Join("\n", ports) + "\n" : "No serial ports found\n", Ok("-d RL78 -lp"));
        }

        [Fact]
        public void DebugAddsTheStack()
        {
            // With -debug-enable, the error output carries stack frame lines from the program's
            // own namespace. Without it, no frame lines appear.
            Assert.Contains("   at CaltaTor.FlashProgrammer", Fails("-d NOSUCH -lt -debug-enable"));
            Assert.DoesNotContain("   at ", Fails("-d NOSUCH -lt"));
        }

        [Theory]
        [InlineData("-bogus", "Unknown option: -bogus")]
        [InlineData("-tool", "Missing value of option: -tool")]
        [InlineData("-d RA -t -sig", "Missing value of option: -tool")]
        [InlineData("-d RA -t e2 -t e2l", "more than once: -tool")]
        [InlineData("-run -reset", "cannot be combined: -run, -reset")]
        [InlineData("-d NOSUCH -lt", "Invalid value: NOSUCH")]
        [InlineData("-d RA -t e20", "Not supported: E20 emulator")]
        [InlineData("-d RA -t jlink -if csi", "Not supported: CSI")]
        [InlineData("-d RA -if uart", "Option required: -tool")]
        [InlineData("-d RA -p", "Option required: -tool or -port")]
        [InlineData("-d RA -s 1.5X", "Invalid value: 1.5X")]
        [InlineData("-d RA -data 0 123", "Invalid value: 123")]
        [InlineData("-d RA -range 2000,1000", "Invalid value: 2000,1000")]
        [InlineData("-d RA -t e2l -erase-chip -p", "-erase-chip cannot be combined")]
        [InlineData("-d RA -t e2l -dlm ssd -c", "-dlm cannot be combined")]
        [InlineData("-d RA -t e2l -swas-recover -v", "-swas-recover cannot be combined")]
        [InlineData("-d RA -t e2l -r a.mot -p", "Read cannot be combined")]
        [InlineData("-d RA -t e2l -write32 0 1 -rfo", "Read cannot be combined")]
        [InlineData("-d RA -t e2l -write32 0 1 -cf", "Read modify write cannot be combined")]
        [InlineData("-d RA -read-view 0 3 -view-size 2", "Invalid size: 3")]
        [InlineData("-d RA -read-view 0 4100", "Invalid size: 4100")]
        [InlineData("-d RA -read-bin 0 0 a.bin", "Invalid size: 0")]
        [InlineData("-d RA -write32 FFFFFFFC 1,2", "Invalid data size: 1,2")]
        [InlineData("-d RA -writebit FFFFFFFE 0 1", "Invalid data size: 1")]
        [InlineData("-d RA -fo opbt 1,2", "Invalid data size: 1,2")]
        [InlineData("-d RA -fo ex 00", "Invalid data size: 00")]
        [InlineData("-d RA -fo boundary 1,2", "Invalid data size: 1,2")]
        [InlineData("-d RA -fo aw-flags protect", "Option required: -flashoption aw")]
        [InlineData("-d RH850 -fo rp-flags protect", "Option required: -flashoption rp")]
        [InlineData("-d RE -fo ex-flags protect", "Option required: -flashoption ex")]
        [InlineData("-d RA -key-password 0011", "Invalid data size: key-password")]
        [InlineData("-d RA -key-password 00112233445566778899AABBCCDDEEFF", "Option required: -mac-password")]
        [InlineData("-d RA -mac-password 00112233445566778899AABBCCDDEEFF", "Option required: -key-password")]
        public void MistakesAreErrors(string args, string message)
        {
            // Each row pairs a command line with text its error must contain. For example, -t
            // followed by -sig reports the tool value as missing, the -run and -reset conflict is
            // reported even with no -d, and the key and MAC passwords each require the other.
            Assert.Contains(message, Fails(args));
        }
    }
}
