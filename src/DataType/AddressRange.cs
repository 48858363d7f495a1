using System;
using System.Collections.Generic;
using System.Linq;
using CaltaTor.FlashProgrammer.Api;

namespace CaltaTor.FlashProgrammer.DataType
{
    /// <summary>
    /// Represents an address range; the end address is included.
    /// </summary>
    public record AddressRange(uint Start, uint End)
    {
        public long Size => (long) End - Start + 1;

        public uint[] ToUIntList() => [Start, End];
    }

    /// <summary>
    /// Provides operations on sets of address ranges.
    /// </summary>
    public static class AddressRangeExtensions
    {
        public static IEnumerable<AddressRange> ToAddressRange(this IEnumerable<MemoryAreaInfo> areas)
        {
            return areas.Select(s => new AddressRange(s.StartAddress, s.EndAddress));
        }

        /// <summary>
        /// Keeps the parts of the ranges that lie in the included ranges; an empty include keeps all.
        /// </summary>
        public static IEnumerable<AddressRange> FilterAddress(this IEnumerable<AddressRange> ranges, IEnumerable<AddressRange> include)
        {
            var list = include.ToList();
            if (list.Count == 0)
                return ranges;

            return ranges.SelectMany(r => list.Where(i => i.Start <= r.End && r.Start <= i.End)
                                              .Select(i => new AddressRange(Math.Max(r.Start, i.Start), Math.Min(r.End, i.End))));
        }

        /// <summary>
        /// Removes the excluded ranges from the ranges.
        /// </summary>
        public static IEnumerable<AddressRange> RemoveAddress(this IEnumerable<AddressRange> ranges, IEnumerable<AddressRange> exclude)
        {
            var result = ranges.ToList();
            foreach (var e in exclude)
            {
                var next = new List<AddressRange>();
                foreach (var r in result)
                {
                    if (e.End < r.Start || r.End < e.Start)
                    {
                        next.Add(r);
                        continue;
                    }

                    if (r.Start < e.Start)
                        next.Add(new AddressRange(r.Start, e.Start - 1));
                    if (e.End < r.End)
                        next.Add(new AddressRange(e.End + 1, r.End));
                }

                result = next;
            }

            return result;
        }

        /// <summary>
        /// Splits the ranges at the bounds of the memory areas; parts outside every area are dropped.
        /// </summary>
        public static IEnumerable<AddressRange> SplitByArea(this IEnumerable<AddressRange> ranges, MemoryInfo memory)
        {
            return ranges.FilterAddress(memory.Areas.ToAddressRange());
        }

        /// <summary>
        /// Sorts the ranges and merges those that overlap or touch.
        /// </summary>
        public static IEnumerable<AddressRange> SortAndMerge(this IEnumerable<AddressRange> ranges)
        {
            var result = new List<AddressRange>();
            foreach (var r in ranges.OrderBy(s => s.Start))
            {
                var last = result.LastOrDefault();
                if (last != null && r.Start <= (long) last.End + 1)
                    result[^1] = last with { End = Math.Max(last.End, r.End) };
                else
                    result.Add(r);
            }

            return result;
        }

        public static IEnumerable<AddressRange> AlignWriteUnit(this IEnumerable<AddressRange> ranges, DeviceInfo device)
        {
            return Align(ranges, device, s => s.WriteUnit);
        }

        public static IEnumerable<AddressRange> AlignEraseUnit(this IEnumerable<AddressRange> ranges, DeviceInfo device)
        {
            return Align(ranges, device, s => s.BlockSize);
        }

        public static IEnumerable<AddressRange> AlignCheckSumUnit(this IEnumerable<AddressRange> ranges, DeviceInfo device)
        {
            return Align(ranges, device, s => s.WriteUnit);
        }

        public static IEnumerable<uint> ToUIntList(this IEnumerable<AddressRange> ranges)
        {
            return ranges.SelectMany(s => s.ToUIntList());
        }

        /// <summary>
        /// Widens each range to the unit of the area that holds its start.
        /// </summary>
        private static IEnumerable<AddressRange> Align(IEnumerable<AddressRange> ranges, DeviceInfo device, Func<MemoryAreaInfo, uint> unitOf)
        {
            return ranges.Select(r =>
            {
                var area = device.Memory.FindArea(r.Start);
                if (area == null || unitOf(area) <= 1)
                    return r;

                var unit = unitOf(area);
                var end = Math.Min(r.End, area.EndAddress);
                return new AddressRange(r.Start - (r.Start - area.StartAddress) % unit, end + (unit - 1 - (end - area.StartAddress) % unit));
            }).SortAndMerge();
        }
    }
}
