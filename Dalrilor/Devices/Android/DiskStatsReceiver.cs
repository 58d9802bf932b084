/*
 * Parses disk usage lines such as 'Data-Free: 123K / 456K total = 27% free' and stores the free
 * and total kilobytes for the Data, Cache and System partitions. Lines that don't match the whole
 * pattern, or that name another partition, are ignored.
 */
using SharpAdbClient;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Dalrilor.Devices.Android
{
    public class DiskStatsReceiver : MultiLineReceiver
    {
        /// <summary>
        /// The pattern is anchored at both ends, so any extra text on a line prevents a match;
        /// values are kept in K, as reported.
        /// </summary>
        private const string RegexString = @"^(?<name>\w+)-Free: (?<free>\d+)K / (?<total>\d+)K total = (?<percentage>\d+)% free$";
        private static readonly Regex Regex = new Regex(RegexString, RegexOptions.Compiled);

        public long DataFree { get; private set; }

        public long DataTotal { get; private set; }

        public long SystemFree { get; private set; }

        public long SystemTotal { get; private set; }

        public long CacheFree { get; private set; }

        public long CacheTotal { get; private set; }
        
        protected override void ProcessNewLines(IEnumerable<string> lines)
        {
            if (lines == null)
            {
                throw new ArgumentNullException(nameof(lines));
            }

            foreach (string line in lines)
            {
                Match match = Regex.Match(line);
                
                if (match.Success)
                {
                    // The groups contain only digits, so long.Parse fails only when a value is too
                    // large for long.
                    long free = long.Parse(match.Groups["free"].Value);
                    long total = long.Parse(match.Groups["total"].Value);

                    switch (match.Groups["name"].Value)
                    {
                        // Names are compared case-sensitively, so 'data-Free' would be ignored.
                        case "Data":
                            this.DataFree = free;
                            this.DataTotal = total;
                            continue;
                        case "Cache":
                            this.CacheFree = free;
                            this.CacheTotal = total;
                            continue;
                        case "System":
                            this.SystemFree = free;
                            this.SystemTotal = total;
                            continue;
                        default:
                            continue;
                    }
                }
            }
        }
    }
}
