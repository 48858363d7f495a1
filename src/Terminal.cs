using System;
using System.IO;
using System.Linq;
using System.Text;

namespace CaltaTor.FlashProgrammer.RFP.CLI
{
    /// <summary>
    /// Writes to the console and the log file, asks questions and shows progress.
    /// </summary>
    internal static class Terminal
    {
        // Field
        // =====

        #region Private fields

        private static StreamWriter? _log;

        private static bool _noColor;

        private static bool _noQuery;

        #endregion

        // Property
        // ========

        #region Public properties

        public static TraceLogFile TraceLog { get; private set; } = new(null);

        public static bool ShowTraceLog { get; private set; }

        public static bool ShowTraceTime { get; private set; }

        public static ProgressBarView ProgressBar { get; private set; } = new(false);

        #endregion

        // Method
        // ======

        #region Public methods

        /// <summary>
        /// Sets the terminal up from the options of the command line.
        /// </summary>
        public static void Setup(ProjectData project)
        {
            Close();
            _noColor = project.NoColor;
            _noQuery = project.NoQuery;
            ShowTraceLog = project.ShowTrace;
            ShowTraceTime = project.ShowTime;
            ProgressBar = new ProgressBarView(!project.NoProgress && !Console.IsOutputRedirected);
            _log = OpenFile(project.Log);
            TraceLog = new TraceLogFile(OpenFile(project.TraceLog));
        }

        /// <summary>
        /// Closes the log files and returns to the defaults.
        /// </summary>
        public static void Close()
        {
            _log?.Dispose();
            _log = null;
            TraceLog.Writer?.Dispose();
            TraceLog = new TraceLogFile(null);
            _noColor = _noQuery = ShowTraceLog = ShowTraceTime = false;
        }

        public static void Write(string text)
        {
            ProgressBar.Clear();
            Console.Write(text);
            _log?.Write(text);
        }

        public static void WriteLine() => Write(Environment.NewLine);

        public static void WriteLine(string text) => Write(text + Environment.NewLine);

        public static void WriteWarningMessage(string text) => WriteColored(Console.Out, "Warning: " + text, ConsoleColor.Yellow);

        public static void WriteErrorMessage(string text) => WriteColored(Console.Error, "Error: " + text, ConsoleColor.Red);

        /// <summary>
        /// Asks for a line; "" at once under -noquery or at the end of the input.
        /// </summary>
        public static string Query(string prompt)
        {
            if (_noQuery)
                return "";

            Write(prompt + ": ");
            var answer = Console.In.ReadLine() ?? "";
            _log?.WriteLine(answer);
            return answer;
        }

        /// <summary>
        /// Writes communication data to the trace log and, with -showtrace, to the console.
        /// </summary>
        public static void CommunicationLogWrite(string text)
        {
            TraceLog.Writer?.Write(text);
            if (ShowTraceLog)
                Write(text);
        }

        /// <summary>
        /// Shows memory 16 bytes a line, in units of viewSize bytes in the given byte order.
        /// </summary>
        public static void ViewMemory(uint address, byte[] data, uint viewSize, bool bigEndian)
        {
            for (var offset = 0; offset < data.Length; offset += 16)
            {
                var sb = new StringBuilder($"{address + offset:X8}:");
                foreach (var unit in data.Skip(offset).Take(16).Chunk((int) viewSize))
                {
                    sb.Append(' ').Append(Convert.ToHexString(bigEndian ? unit : unit.Reverse().ToArray()));
                }

                WriteLine(sb.ToString());
            }
        }

        #endregion

        #region Private methods

        private static StreamWriter? OpenFile(string path)
        {
            if (path.IsNullOrWhiteSpace())
                return null;

            DataType.FilePath.CreateFileDirectory(path);
            return new StreamWriter(path) { AutoFlush = true };
        }

        private static void WriteColored(TextWriter writer, string text, ConsoleColor color)
        {
            if (!_noColor)
                Console.ForegroundColor = color;
            writer.WriteLine(text);
            if (!_noColor)
                Console.ResetColor();
            _log?.WriteLine(text);
        }

        #endregion

        /// <summary>
        /// The trace log file of -tracelog.
        /// </summary>
        internal class TraceLogFile(StreamWriter? writer)
        {
            public StreamWriter? Writer { get; } = writer;

            public bool IsActive => Writer != null;
        }

        /// <summary>
        /// A progress bar on the console; silent when disabled.
        /// </summary>
        internal class ProgressBarView
        {
            private readonly bool _enabled;

            private int _max = 100;

            private int _progress;

            private bool _running;

            private bool _drawn;

            public ProgressBarView(bool enabled)
            {
                _enabled = enabled;
                if (enabled)
                    Console.CancelKeyPress += (_, e) => e.Cancel = IsCanceled = _running;
            }

            public bool IsCanceled { get; private set; }

            public void Start(int max)
            {
                _max = Math.Max(max, 1);
                _progress = 0;
                _running = _enabled;
            }

            public void SetProgress(int progress) => _progress = Math.Clamp(progress, 0, _max);

            public void UpdateProgressBar()
            {
                if (!_running)
                    return;

                Console.Write($"\r[{new string('#', _progress * 40 / _max),-40}] {_progress * 100 / _max,3}%");
                _drawn = true;
            }

            public void Stop()
            {
                Clear();
                _running = false;
            }

            /// <summary>
            /// Removes the bar from the console line, so that text can be written there.
            /// </summary>
            public void Clear()
            {
                if (_drawn)
                    Console.Write("\r" + new string(' ', 48) + "\r");
                _drawn = false;
            }
        }
    }
}
