/*
 * Loads the device list XML and answers queries about its Device elements by name. LoadFile must
 * succeed before any query. Each query reads the Name, Type, ModeEntry and Tool attributes and
 * parses them into enums.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using CaltaTor.FlashProgrammer.Api;

namespace CaltaTor.FlashProgrammer.Device
{
    /// <summary>
    /// Reads the device list: each device with its type, mode entry and tools with their interfaces.
    /// </summary>
    public class DeviceListFile
    {
        private XElement[] _devices = [];

        /// <summary>
        /// Loads the file; false when it is missing or not valid.
        /// </summary>
        public bool LoadFile(string path)
        {
            try
            {
                // If loading throws, the devices of an earlier load stay in place; a file with no
                // Device elements empties the list and returns false.
                _devices = XDocument.Load(path).Root!.Elements("Device").ToArray();
                return _devices.Any();
            }
            catch (Exception e) when (e is System.IO.IOException or System.Xml.XmlException or NullReferenceException)
            {
                return false;
            }
        }

        public IEnumerable<(DeviceType, string)> GetDeviceList(bool sort)
        {
            var list = _devices.Select(s => (GetDeviceType(Name(s)), Name(s)));
            return sort ? list.OrderBy(s => s.Item2, StringComparer.Ordinal) : list;
        }

        /// <summary>
        /// Finds a device by name, ignoring case; "" when there is none.
        /// </summary>
        public string FindDevice(string text)
        {
            return _devices.Select(Name).FirstOrDefault(s => s.Equals(text, StringComparison.OrdinalIgnoreCase)) ?? "";
        }

        /// <summary>
        /// Enum.Parse throws when the attribute text is not a member name.
        /// </summary>
        public DeviceType GetDeviceType(string name) => Enum.Parse<DeviceType>(Find(name).Attribute("Type")!.Value);

        public ModeEntryType GetEntryType(string name) => Enum.Parse<ModeEntryType>(Find(name).Attribute("ModeEntry")!.Value);

        public IEnumerable<KeyValuePair<CommType, InterfaceType[]>> GetToolList(string name)
        {
            // Each Tool element yields one pair; its Interfaces text is split at commas, and each
            // part is parsed.
            return Find(name).Elements("Tool").Select(s => KeyValuePair.Create(
                Enum.Parse<CommType>(s.Attribute("Type")!.Value),
                s.Attribute("Interfaces")!.Value.Split(',').Select(Enum.Parse<InterfaceType>).ToArray()));
        }

        public IEnumerable<InterfaceType> GetInterfaceList(string name, CommType tool)
        {
            // For a tool the device lacks, the default pair has a null Value, which becomes an
            // empty sequence.
            return GetToolList(name).FirstOrDefault(s => s.Key == tool).Value ?? [];
        }

        /// <summary>
        /// The match is exact and case-sensitive, and First throws InvalidOperationException for an
        /// unknown name, so pass names from FindDevice or GetDeviceList.
        /// </summary>
        private XElement Find(string name) => _devices.First(s => Name(s) == name);

        private static string Name(XElement device) => device.Attribute("Name")!.Value;
    }
}
