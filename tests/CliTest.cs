/*
 * Gives each test a fresh temporary working folder and runs the command-line program in-process
 * with its console captured. The constructor moves the process into the folder, Run swaps the
 * console streams around Program.Main, Ok and Fails check the exit code, and Dispose moves back
 * and deletes the folder. Parallel runs are off because the current directory, environment and
 * console belong to the whole process.
 */
using System;
using System.IO;
using System.Linq;
using CaltaTor.FlashProgrammer.RFP.CLI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RfpCli.Tests
{
    /// <summary>
    /// Runs rfp-cli through Program.Main in a new folder, with simulated devices of its own.
    /// </summary>
    public abstract class CliTest : IDisposable
    {
        /// <summary>
        /// Captured at construction, before the constructor moves into the temporary folder, so
        /// Dispose can return to it.
        /// </summary>
        private readonly string _previous = Environment.CurrentDirectory;

        protected CliTest()
        {
            Environment.CurrentDirectory = Directory.CreateTempSubdirectory("rfp-cli-").FullName;
            // Path.GetFullPath resolves against the new current directory, so this must follow the
            // line above for the simulator folder to land inside the temporary folder.
            Environment.SetEnvironmentVariable("ELMEREX_SIM_DIR", Path.GetFullPath("sim"));
        }

        /// <summary>
        /// 0x3000 bytes of program data, in app.bin.
        /// </summary>
        protected static byte[] WriteApp()
        {
            var data = new byte[0x3000];
            // The fixed seed gives the same bytes on every run.
            new Random(1).NextBytes(data);
            File.WriteAllBytes("app.bin", data);
            return data;
        }

        /// <summary>
        /// Runs with the words of args; a word "" is passed as an empty argument.
        /// </summary>
        protected static (int Code, string Output) Run(string args, string input = "")
        {
            var (stdout, stderr, stdin) = (Console.Out, Console.Error, Console.In);
            var output = new StringWriter();
            Console.SetOut(output);
            Console.SetError(output);
            Console.SetIn(new StringReader(input));
            try
            {
                // Splitting drops empty entries, so repeated spaces are harmless, and a literal ""
                // token is the only way to pass an empty argument.
                return (Program.Main(args.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(s => s == "\"\"" ? "" : s).ToArray()), output.ToString());
            }
            finally
            {
                Console.SetOut(stdout);
                Console.SetError(stderr);
                Console.SetIn(stdin);
            }
        }

        protected static string Ok(string args, string input = "")
        {
            var (code, output) = Run("-nologo " + args, input);
            Assert.True(code == 0, output);
            return output;
        }

        protected static string Fails(string args)
        {
            var (code, output) = Run("-nologo " + args);
            Assert.True(code == 1, output);
            Assert.Contains("Error: ", output);
            return output;
        }

        public void Dispose()
        {
            var folder = Environment.CurrentDirectory;
            Environment.CurrentDirectory = _previous;
            Directory.Delete(folder, true);
            GC.SuppressFinalize(this);
        }
    }
}
