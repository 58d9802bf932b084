using Dalrilor.Runtime;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Dalrilor.Devices.Android
{
    /// <summary>
    /// Reads the per-application network counters of <c>/proc/net/xt_qtaguid/stats</c>.
    /// </summary>
    internal static class XtQtaguidParser
    {
        /// <summary>
        /// Parses the contents of <c>/proc/net/xt_qtaguid/stats</c>: a header line
        /// (<c>idx iface acct_tag_hex uid_tag_int cnt_set rx_bytes ...</c>), then one line of 21
        /// columns per interface, tag, user and counter set. Lines with fewer columns and the header
        /// are skipped.
        /// </summary>
        /// <param name="stats">
        /// The file contents.
        /// </param>
        /// <returns>
        /// One entry per line.
        /// </returns>
        public static IEnumerable<XtQtaguidEntry> Parse(string stats)
        {
            if (stats == null)
            {
                throw new ArgumentNullException(nameof(stats));
            }

            foreach (var line in stats.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);

                if (parts.Length < 21 || !ulong.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out ulong index))
                {
                    continue;
                }

                string tag = parts[2].StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? parts[2].Substring(2) : parts[2];
                ulong[] counters = parts.Skip(5).Take(16).Select(p => ulong.Parse(p, CultureInfo.InvariantCulture)).ToArray();

                yield return new XtQtaguidEntry()
                {
                    EntryIndex = index,
                    Interface = parts[1],
                    ApplicationTag = ulong.Parse(tag, NumberStyles.HexNumber, CultureInfo.InvariantCulture),
                    UidTag = ulong.Parse(parts[3], CultureInfo.InvariantCulture),
                    CounterSet = ulong.Parse(parts[4], CultureInfo.InvariantCulture),
                    RxBytes = counters[0],
                    RxPackets = counters[1],
                    TxBytes = counters[2],
                    TxPackets = counters[3],
                    RxTcpBytes = counters[4],
                    RxTcpPackets = counters[5],
                    RxUdpBytes = counters[6],
                    RxUdpPackets = counters[7],
                    RxOtherBytes = counters[8],
                    RxOtherPackets = counters[9],
                    TxTcpBytes = counters[10],
                    TxTcpPackets = counters[11],
                    TxUdpBytes = counters[12],
                    TxUdpPackets = counters[13],
                    TxOtherBytes = counters[14],
                    TxOtherPackets = counters[15],
                };
            }
        }

        /// <summary>
        /// Adds up the entries of each interface, over all applications, users and counter sets.
        /// </summary>
        /// <param name="entries">
        /// The entries to add up.
        /// </param>
        /// <returns>
        /// One statistic per interface.
        /// </returns>
        public static IEnumerable<NetworkInterfaceStatistic> Summarize(this IEnumerable<XtQtaguidEntry> entries)
        {
            return entries
                .GroupBy(e => e.Interface)
                .Select(g => new NetworkInterfaceStatistic()
                {
                    Interface = g.Key,
                    All = Sum(g, e => e.TxBytes, e => e.TxPackets, e => e.RxBytes, e => e.RxPackets),
                    Tcp = Sum(g, e => e.TxTcpBytes, e => e.TxTcpPackets, e => e.RxTcpBytes, e => e.RxTcpPackets),
                    Udp = Sum(g, e => e.TxUdpBytes, e => e.TxUdpPackets, e => e.RxUdpBytes, e => e.RxUdpPackets),
                    Other = Sum(g, e => e.TxOtherBytes, e => e.TxOtherPackets, e => e.RxOtherBytes, e => e.RxOtherPackets),
                });
        }

        private static NetworkInterfaceStatisticDetails Sum(IEnumerable<XtQtaguidEntry> entries, Func<XtQtaguidEntry, ulong> txBytes, Func<XtQtaguidEntry, ulong> txPackets, Func<XtQtaguidEntry, ulong> rxBytes, Func<XtQtaguidEntry, ulong> rxPackets)
        {
            return new NetworkInterfaceStatisticDetails()
            {
                TxTotalBytes = entries.Sum(e => (long)txBytes(e)),
                TxTotalPackets = entries.Sum(e => (long)txPackets(e)),
                RxTotalBytes = entries.Sum(e => (long)rxBytes(e)),
                RxTotalPackets = entries.Sum(e => (long)rxPackets(e)),
            };
        }
    }
}
