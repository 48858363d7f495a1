using System;
using System.Linq;
using System.Text;

using CaltaTor.FlashProgrammer.Api;
using CaltaTor.FlashProgrammer.CommandLine;
using CaltaTor.FlashProgrammer.ComponentModel;

namespace CaltaTor.FlashProgrammer.RFP.CLI
{
    /// <summary>
    /// This class is a flash event.
    /// </summary>
    internal static class FlashEvent
    {
        // Field
        // =====
        #region Private fields

        private static EventProcessType _lastEventProcessType;

        #endregion

        // Method
        // ======

        #region Public methods

        /// <summary>
        /// This method resets the saved data.
        /// </summary>  
        public static void Reset()
        {
            // Unknown makes the next begin event differ from the saved type, unless that event's
            // own type is Unknown.
            _lastEventProcessType = EventProcessType.Unknown;
        }

        /// <summary>
        /// This method setups the flash event.
        /// </summary>  
        /// <param name="flash">an instance of flash.</param>
        public static void Setup(Flash flash)
        {
            flash.OnFlashProgressChanged += Flash_OnFlashProgressChanged;
            flash.OnFlashAreaChanged += Flash_OnFlashAreaChanged;
            flash.OnFlashBegin += Flash_OnFlashBegin;
            flash.OnFlashEnd += Flash_OnFlashEnd;
            flash.OnFlashWarning += Flash_OnFlashWarning;
            flash.OnQueryID += Flash_OnQueryID;
            flash.OnDriverSendToDevice += Flash_OnDriverSendToDevice;
            flash.OnDriverRecvFromDevice += Flash_OnDriverRecvFromDevice;
            // Reset runs after subscribing, so the first begin event always prints its heading.
            Reset();
        }

        #endregion

        #region Private metods

        /// <summary>
        /// This method is an event of receive data from device.
        /// </summary>
        /// <param name="sender">an instance of flash.</param>
        /// <param name="e">the data for the <see cref="Flash.OnDriverRecvFromDevice"/> event.</param>
        public static void Flash_OnDriverRecvFromDevice(Flash sender, DriverSendRecvEventArgs e)
        {
            // Returns before any formatting when neither the trace log nor screen tracing is on,
            // so no string is built for each packet.
            if (!Terminal.TraceLog.IsActive && !Terminal.ShowTraceLog)
                return;

            // Received data is indented 32 columns so it stands apart from sent data, which uses
            // no indent.
            Terminal.CommunicationLogWrite(LoggerByteToString(e.Data, 32));
        }

        /// <summary>
        /// This method is an event of send data to device.
        /// </summary>
        /// <param name="sender">an instance of flash.</param>
        /// <param name="e">the data for the <see cref="Flash.OnDriverSendToDevice"/> event.</param>
        public static void Flash_OnDriverSendToDevice(Flash sender, DriverSendRecvEventArgs e)
        {
            if (!Terminal.TraceLog.IsActive && !Terminal.ShowTraceLog)
                return;

            Terminal.CommunicationLogWrite(LoggerByteToString(e.Data, 0));
        }

        /// <summary>
        /// This method converts a byte array to string for Logger.
        /// </summary>
        /// <param name="data">the input data.</param>
        /// <param name="leftSpace">the left space of lines (excluding the first).</param>
        /// <returns>the formatted string of the input data.</returns>
        private static string LoggerByteToString(byte[] data, int leftSpace)
        {
            // The line count rounds up at 16 bytes per line, so 33 bytes give (33 + 15) / 16 = 3
            // lines. Empty data gives 0 lines and an empty string, with no timestamp.
            var lineCount = (data.Length + 16 - 1) / 16;
            var sb = new StringBuilder(8096);

            for (var i = 0; i < lineCount; i++)
            {
                // Output time, if available
                if (i == 0 && Terminal.ShowTraceTime)
                {
                    sb.AppendFormat("[{0:HH:mm:ss.fff}] ", DateTime.Now);
                }
                else
                {
                    // The 15 spaces match the width of "[HH:mm:ss.fff] ", so continuation lines
                    // line up with the first line's bytes. The first line also gets this padding
                    // when trace time is off.
                    sb.Append(' ', 15);
                }

                // Add left space if available
                sb.Append(' ', leftSpace);

                // Output bytes
                foreach (var item in data.Select(s => s.ToString("X2"))
                                         .Skip(i * 16)
                                         .Take(16)
                )
                {
                    sb.Append(item);
                }

                // Break line
                sb.AppendLine();
            }

            return sb.ToString();
        }

        /// <summary>
        /// This method performs an event QueryID.
        /// </summary>
        /// <param name="sender">an instance of flash.</param>
        /// <param name="e">the data for the <see cref="Flash.OnQueryID"/> event.</param>
        /// <returns>an error code.</returns>
        public static int Flash_OnQueryID(Flash sender, QueryIDEventArgs e)
        {
            string? id = string.Empty;
            byte[] idBytes;
            while (true)
            {
                id = Terminal.Query(string.Format("{0} ({1} Bytes)", e.IDType.DisplayName(), e.IDSize));

                // if Enter, then cancel
                if (id.IsNullOrWhiteSpace())
                    return 1;
                try
                {
                    // A value that cannot be converted re-prompts instead of aborting the query.
                    idBytes = ParameterConverter.ToBytes(id).PadLeft(e.IDSize, 0xFF);
                }
                catch (Exception)
                {
                    continue;
                }
                // The length is checked again after padding, so a value that still does not have
                // exactly IDSize bytes asks again.
                if (idBytes.Length == e.IDSize)
                    break;
            }
            // e.ID is assigned only after the input has the exact size, and 0 reports success.
            e.ID = idBytes;
            return 0;
        }

        /// <summary>
        /// This method is an event of warning.
        /// </summary>
        /// <param name="sender">an instance of flash.</param>
        /// <param name="e">the data for the <see cref="Flash.OnFlashWarning"/> event.</param>
        public static void Flash_OnFlashWarning(Flash sender, FlashWarningEventArgs e)
        {
            switch (e.WarningCode)
            {
                case ApiWarningCode.IDAuthentication:
                    Terminal.WriteWarningMessage("Authentication failure");
                    break;

                case ApiWarningCode.IDAuthenticationCode:
                    Terminal.WriteWarningMessage("Authentication failure (Code Flash Password)");
                    break;

                case ApiWarningCode.IDAuthenticationData:
                    Terminal.WriteWarningMessage("Authentication failure (Data Flash Password)");
                    break;

                case ApiWarningCode.IDAuthenticationDisabled:
                    Terminal.WriteWarningMessage("ID Authentication is disabled");
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// This method is an event of flash begin.
        /// </summary>
        /// <param name="sender">an instance of flash.</param>
        /// <param name="e">the data for the <see cref="Flash.OnFlashBegin"/> event.</param>
        public static void Flash_OnFlashBegin(Flash sender, FlashBeginEventArgs e)
        {
            // The heading is printed only when the process type changes, so repeated begins of the
            // same process print it once. DisconnectDevice is recorded here but never printed.
            if (_lastEventProcessType != e.Process)
            {
                _lastEventProcessType = e.Process;

                if (e.Process == EventProcessType.ConnectDevice)
                {
                    Terminal.WriteLine(e.Process.DisplayName() + " (" + sender.Tool.Type.DisplayName() + ")" );
                }
                else if(e.Process != EventProcessType.DisconnectDevice)
                {
                    Terminal.WriteLine(e.Process.DisplayName());
                }
            }
            // The progress bar restarts on every begin, even when the heading is not printed.
            Terminal.ProgressBar.Start(100);
        }

        /// <summary>
        /// This method is an event of flash end.
        /// </summary>
        /// <param name="sender">an instance of flash.</param>
        /// <param name="e">the data for the <see cref="Flash.OnFlashEnd"/> event.</param>
        private static void Flash_OnFlashEnd(Flash sender, FlashEndEventArgs e)
        {
            Terminal.ProgressBar.Stop();
        }

        /// <summary>
        /// This method is an event of changed flash area.
        /// </summary>
        /// <param name="sender">an instance of flash.</param>
        /// <param name="e">the data for the <see cref="Flash.OnFlashAreaChanged"/> event.</param>
        public static void Flash_OnFlashAreaChanged(Flash sender, FlashAreaChangedEventArgs e)
        {
            // Only the first matching kind is logged, in the order address, area, option data,
            // then protect flag.
            if (e.HasAddress)
            {
                Terminal.WriteLine(Messages.RangeLogMessage(sender, e.Area, e.Address));
            }
            else if (e.HasArea)
            {
                Terminal.WriteLine(Messages.RangeLogMessage(sender, e.Area));
            }
            else if (e.HasOptionData)
            {
                Terminal.WriteLine(Messages.RangeLogMessage(sender, e.OptionData));
            }
            else if (e.HasProtectFlag)
            {
                Terminal.WriteLine(Messages.RangeLogMessage(sender, e.ProtectFlag));
            }
        }

        /// <summary>
        /// This method is an event of changed progress.
        /// </summary>
        /// <param name="sender">an instance of flash.</param>
        /// <param name="e">the data for the <see cref="Flash.OnFlashProgressChanged"/> event.</param>
        /// <returns>an error code.</returns>
        public static int Flash_OnFlashProgressChanged(Flash sender, FlashProgressChangedEventArgs e)
        {
            Terminal.ProgressBar.SetProgress(e.Progress);
            Terminal.ProgressBar.UpdateProgressBar();
            
            // Returning 1 tells the flash that the user cancelled. 0 lets the operation continue.
            if (Terminal.ProgressBar.IsCanceled)
                return 1;
            return 0;
        }

        #endregion
    }
}
