using System;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Provides network usage statistics for a single network interface.
    /// </summary>
    public class NetworkInterfaceStatistic
    {
        /// <summary>
        /// Gets or sets the date on which the statistics were recorded.
        /// </summary>
        public DateTimeOffset Date { get; set; }

        /// <summary>
        /// Gets or sets the name of the network interface. Network interface names are, for instance,
        /// <c>en0</c> (Ethernet) or <c>tun0</c> (VPN).
        /// </summary>
        public string Interface { get; set; }

        /// <summary>
        /// Gets or sets UDP usage statistics for this network interface.
        /// </summary>
        public NetworkInterfaceStatisticDetails Udp { get; set; }

        /// <summary>
        /// Gets or sets TCP usage statistics for this network interface.
        /// </summary>
        public NetworkInterfaceStatisticDetails Tcp { get; set; }

        /// <summary>
        /// Gets or sets usage statistics about other protocols for this network interface.
        /// </summary>
        public NetworkInterfaceStatisticDetails Other { get; set; }

        /// <summary>
        /// Gets or sets overall statistics about the network interface.
        /// </summary>
        public NetworkInterfaceStatisticDetails All { get; set; }

        /// <summary>
        /// Calculates the network throughput compared to a previous call.
        /// </summary>
        /// <param name="previous">
        /// An earlier instance of the <see cref="NetworkInterfaceStatistic"/> class for the same network interface,
        /// by which to compare this <see cref="NetworkInterfaceStatistic"/> network usage.
        /// </param>
        /// <remarks>
        /// In order to find out the network throughput between two points of time, you need to find out
        /// the difference in the amount of data sent and received between these two points of time and divide
        /// it by the number of seconds between these two points of time.
        /// 
        /// This method takes a previously retrieved <see cref="NetworkInterfaceStatistic"/> class at
        /// some point in time and calculates the current network throughput, which it stores in the
        /// <see cref="NetworkInterfaceStatistic.Udp"/>, <see cref="NetworkInterfaceStatistic.Tcp"/>,
        /// <see cref="NetworkInterfaceStatistic.Other"/> and <see cref="NetworkInterfaceStatistic.All"/> properties.
        /// </remarks>
        public void CalculateRate(NetworkInterfaceStatistic previous)
        {
            if (previous == null)
            {
                throw new ArgumentNullException(nameof(previous));
            }

            // The elapsed time is now minus previous, so previous must really be earlier. An equal
            // Date gives zero seconds, which makes the detail calculation throw. A later Date
            // gives negative rates.
            var elapsed = Date - previous.Date;

            // A protocol is skipped when either side is missing its details, and that protocol
            // keeps its old per-second values.
            if (this.Udp != null && previous.Udp != null)
            {
                this.Udp.CalculateRate(elapsed.TotalSeconds, previous.Udp);
            }

            if (this.Tcp != null && previous.Tcp != null)
            {
                this.Tcp.CalculateRate(elapsed.TotalSeconds, previous.Tcp);
            }

            if (this.Other != null && previous.Other != null)
            {
                this.Other.CalculateRate(elapsed.TotalSeconds, previous.Other);
            }

            if (this.All != null && previous.All != null)
            {
                this.All.CalculateRate(elapsed.TotalSeconds, previous.All);
            }
        }
    }
}
