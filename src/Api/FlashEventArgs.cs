using System;
using CaltaTor.FlashProgrammer.DataType;

namespace CaltaTor.FlashProgrammer.Api
{
    /// <summary>
    /// Represents the method that handles a flash event.
    /// </summary>
    public delegate void FlashEventHandler<TEventArgs>(Flash sender, TEventArgs e);

    /// <summary>
    /// Represents the method that handles a flash event and returns 1 to cancel the process.
    /// </summary>
    public delegate int FlashCancelEventHandler<TEventArgs>(Flash sender, TEventArgs e);

    public class FlashBeginEventArgs(EventProcessType process) : EventArgs
    {
        public EventProcessType Process { get; } = process;
    }

    public class FlashEndEventArgs : EventArgs
    {
    }

    public class FlashProgressChangedEventArgs(int progress) : EventArgs
    {
        public int Progress { get; } = progress;
    }

    /// <summary>
    /// Provides data for the area changed event: one of an area, an address range, a flash option or protect flags.
    /// </summary>
    public class FlashAreaChangedEventArgs : EventArgs
    {
        public AreaType Area { get; init; }

        public AddressRange Address { get; init; } = new(0, 0);

        public OptionDataType OptionData { get; init; }

        public ProtectFlags ProtectFlag { get; init; }

        public bool HasArea { get; init; }

        public bool HasAddress { get; init; }

        public bool HasOptionData { get; init; }

        public bool HasProtectFlag { get; init; }
    }

    public class FlashWarningEventArgs(ApiWarningCode warningCode) : EventArgs
    {
        public ApiWarningCode WarningCode { get; } = warningCode;
    }

    public class QueryIDEventArgs(SecurityType idType, int idSize) : EventArgs
    {
        public SecurityType IDType { get; } = idType;

        public int IDSize { get; } = idSize;

        public byte[] ID { get; set; } = [];
    }

    public class DriverSendRecvEventArgs(byte[] data) : EventArgs
    {
        public byte[] Data { get; } = data;
    }

    /// <summary>
    /// The exception that is thrown when a flash operation fails.
    /// </summary>
    public class RfpException(ApiErrorCode code, string message) : Exception(message)
    {
        public ApiErrorCode Code { get; } = code;
    }
}
