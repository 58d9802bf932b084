/*
 * Parses netstat output from a device shell into NetstatRow records. SharpAdbClient's
 * MultiLineReceiver base class feeds it batches of lines, and rows accumulate in Rows across every
 * batch. Header and blank lines are skipped, as are lines with fewer than six columns or an
 * unlisted protocol. A line whose addresses fail to parse is reported to AndroidEventSource and
 * dropped without stopping the rest.
 */
using Dalrilor.Runtime.Android;
using SharpAdbClient;
using System;
using System.Collections.Generic;
using System.Net;

namespace Dalrilor.Devices.Android
{
    /// <summary>
    /// Parses the output of the <c>netstatus</c> command.
    /// </summary>
    internal class NetstatReceiver : MultiLineReceiver
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NetstatReceiver"/> class.
        /// </summary>
        public NetstatReceiver()
        {
            // Rows is created once, so each later batch appends to the same list.
            this.Rows = new List<NetstatRow>();
        }

        /// <summary>
        /// Gets a list of parsed <see cref="NetstatRow"/> values, which represent the output of 
        /// the <c>netstatus</c> command.
        /// </summary>
        public List<NetstatRow> Rows { get; private set; }

        /// <summary>
        /// Parses the output of the <c>netstatus</c> command.
        /// </summary>
        /// <param name="lines">The lines of output to parse.</param>
        protected override void ProcessNewLines(IEnumerable<string> lines)
        {
            foreach (string line in lines)
            {
                // Column headers beginning with "Proto" or "Active" are recognised only after
                // trimming, so leading spaces don't let them through.
                if (!line.Trim().StartsWith("Proto") && !line.Trim().StartsWith("Active") && !string.IsNullOrWhiteSpace(line))
                {
                    var tokens = line.Split(new char[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);

                    // Index 5 is read below, so at least six tokens are required.
                    if (tokens.Length > 5)
                    {
                        // Protocol names are compared case-insensitively, and only tcp, tcp6 and
                        // udp are kept.
                        if (string.Equals(tokens[0], "tcp", StringComparison.OrdinalIgnoreCase)
                            || string.Equals(tokens[0], "tcp6", StringComparison.OrdinalIgnoreCase)
                            || string.Equals(tokens[0], "udp", StringComparison.OrdinalIgnoreCase))
                        {
                            try
                            {
                                NetstatRow row = new NetstatRow();

                                // Tokens 1 and 2, the queue columns, are not stored; token 3 is
                                // the local address, token 4 the foreign address and token 5 the
                                // state.
                                row.Protocol = tokens[0];
                                row.LocalAddress = this.GetEndPoint(tokens[3]);
                                row.ForeignAddress = this.GetEndPoint(tokens[4]);
                                row.State = tokens[5];

                                this.Rows.Add(row);
                            }
                            catch (Exception ex)
                            {
                                // Only this one line is lost; the loop goes on with the next.
                                AndroidEventSource.Instance.NetstatOutputIgnored(line, ex?.Message);
                            }
                        }
                    }
                }
            }
        }

        private IPEndPoint GetEndPoint(string value)
        {
            var colonIndex = value.LastIndexOf(':');
            string ip = value.Substring(0, colonIndex);

            string port = value.Substring(colonIndex + 1);

            IPAddress address = IPAddress.Parse(ip);
            int parsedPort = 0;

            if (port != "*")
            {
                parsedPort = int.Parse(port);
            }

            return new IPEndPoint(address, parsedPort);
        }
    }
}
