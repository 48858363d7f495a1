using System.Collections.Generic;
using System.Linq;
using CaltaTor.FlashProgrammer.DataType;

namespace CaltaTor.FlashProgrammer.Api
{
    /// <summary>
    /// Provides information about the connected tool.
    /// </summary>
    public class ToolInfo
    {
        public CommType Type { get; init; }

        public string Name { get; init; } = "";

        public string SerialName { get; init; } = "";

        public string InterfaceName { get; init; } = "";

        public bool IsUpdated { get; init; }

        public string OldVersion { get; init; } = "";

        public string Version { get; init; } = "";

        public bool HasVersion { get; init; }

        public bool HasPowerSupply { get; init; }

        public bool HasUserIO { get; init; }

        public bool HasSpeed { get; init; }
    }

    /// <summary>
    /// Provides information about the connected device.
    /// </summary>
    public class DeviceInfo
    {
        public string DeviceName { get; init; } = "";

        public string DeviceVersion { get; init; } = "";

        public string DeviceID { get; init; } = "";

        public string DeviceCode { get; init; } = "";

        public bool HasTrustZone { get; init; }

        public MemoryInfo Memory { get; init; } = new();

        public bool SupportsRangeBlankCheck { get; init; }

        public SumTypes DefaultChecksumType { get; init; }

        public SumTypes[] SupportsChecksumTypes { get; init; } = [];

        public OptionDataType[] SupportedFlashOptions { get; init; } = [];
    }

    /// <summary>
    /// Provides the memory areas of a device.
    /// </summary>
    public class MemoryInfo
    {
        public MemoryAreaInfo[] Areas { get; init; } = [];

        /// <summary>
        /// Gets the types of the areas that hold any of the ranges.
        /// </summary>
        public IEnumerable<AreaType> GetAreaTypes(IEnumerable<AddressRange> ranges)
        {
            return Areas.Where(a => ranges.Any(r => r.Start <= a.EndAddress && a.StartAddress <= r.End)).Select(a => a.Type).Distinct();
        }

        /// <summary>
        /// Gets the area that holds an address, or null.
        /// </summary>
        public MemoryAreaInfo? FindArea(uint address) => Areas.FirstOrDefault(s => s.StartAddress <= address && address <= s.EndAddress);
    }

    public class MemoryAreaInfo
    {
        public string Name { get; init; } = "";

        public AreaType Type { get; init; }

        public uint StartAddress { get; init; }

        public uint EndAddress { get; init; }

        public uint BlockSize { get; init; }

        public uint WriteUnit { get; init; }

        public bool SupportsErase { get; init; }

        public bool SupportsWrite { get; init; }

        public bool SupportsBlankCheck { get; init; }

        public bool SupportsCheckSum { get; init; }
    }

    /// <summary>
    /// Provides the main clock that a device needs.
    /// </summary>
    public class ClockInfo
    {
        public bool IsSetupRequired { get; init; }

        public bool HasRangeInputClock { get; init; }

        public ClockRange InputClock { get; init; } = new(0, 0);
    }

    public record ClockRange(int Min, int Max)
    {
        public bool InRange(int value) => Min <= value && value <= Max;
    }

    public class BaudrateInfo
    {
        public int DefaultBaudrate { get; init; }

        public bool IsSetupRequired { get; init; }

        public int[] Baudrates { get; init; } = [];
    }

    /// <summary>
    /// Provides the level of a mode entry pin.
    /// </summary>
    public record Port(PortLevel Level);

    /// <summary>
    /// Provides the levels of the tool's mode entry pins IO0 to IO5.
    /// </summary>
    public class ModeEntryPort
    {
        public Port IO0 { get; set; } = new(PortLevel.Hiz);

        public Port IO1 { get; set; } = new(PortLevel.Hiz);

        public Port IO2 { get; set; } = new(PortLevel.Hiz);

        public Port IO3 { get; set; } = new(PortLevel.Hiz);

        public Port IO4 { get; set; } = new(PortLevel.Hiz);

        public Port IO5 { get; set; } = new(PortLevel.Hiz);
    }
}
