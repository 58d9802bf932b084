using System;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Provides network usage statistics for a single network interface and protocol.
    /// </summary>
    public class NetworkInterfaceStatisticDetails
    {
        /// <summary>
        /// Gets or sets the number of bytes sent since the device was started.
        /// </summary>
        public long TxTotalBytes { get; set; }

        /// <summary>
        /// Gets or sets the number of packets sent since the device was started.
        /// </summary>
        public long TxTotalPackets { get; set; }

        /// <summary>
        /// Gets or sets the number of bytes received since the device was started.
        /// </summary>
        public long RxTotalBytes { get; set; }

        /// <summary>
        /// Gets or sets the number of packets received since the device was started.
        /// </summary>
        public long RxTotalPackets { get; set; }

        /// <summary>
        /// Gets or sets the number of bytes sent each second.
        /// </summary>
        public long TxBytesPerSecond { get; set; }

        /// <summary>
        /// Gets or sets the number of packets sent each second.
        /// </summary>
        public long TxPacketsPerSecond { get; set; }

        /// <summary>
        /// Gets or sets the number of bytes received each second.
        /// </summary>
        public long RxBytesPerSecond { get; set; }

        /// <summary>
        /// Gets or sets the number of packets received each second.
        /// </summary>
        public long RxPacketsPerSecond { get; set; }

        /// <summary>
        /// Calculates the network throughput compared to a previous call.
        /// </summary>
        /// <param name="seconds">
        /// The number of seconds between the previous <see cref="NetworkInterfaceStatisticDetails" />
        /// call and the current one.
        /// </param>
        /// <param name="previous">
        /// An earlier instance of the <see cref="NetworkInterfaceStatisticDetails"/> class for the same network interface,
        /// by which to compare this <see cref="NetworkInterfaceStatisticDetails"/> network usage.
        /// </param>
        /// <remarks>
        /// In order to find out the network throughput between two points of time, you need to find out
        /// the difference in the amount of data sent and received between these two points of time and divide
        /// it by the number of seconds between these two points of time.
        /// 
        /// This method takes a previously retrieved <see cref="NetworkInterfaceStatisticDetails"/> class at
        /// some point in time and calculates the current network throughput, which it stores in the
        /// <see cref="TxBytesPerSecond"/>, <see cref="TxPacketsPerSecond"/>, <see cref="RxBytesPerSecond"/>
        /// and <see cref="RxPacketsPerSecond"/> properties.
        /// </remarks>
        public void CalculateRate(double seconds, NetworkInterfaceStatisticDetails previous)
        {
            // Only an exact zero is rejected. A negative interval passes and gives negative rates.
            // For example, 5000 bytes more over 2 s gives 2500 B/s.
            if (seconds == 0)
            {
                throw new ArgumentOutOfRangeException(nameof(seconds));
            }

            if (previous == null)
            {
                throw new ArgumentNullException(nameof(previous));
            }

            // The difference is taken in long arithmetic and then divided as a double, and the
            // result is truncated toward zero: 1000 bytes over 3 s gives 333. If a counter was
            // reset since the previous sample, the difference is negative and so is the rate.
            this.RxBytesPerSecond = (long)((this.RxTotalBytes - previous.RxTotalBytes) / seconds);
            this.TxBytesPerSecond = (long)((this.TxTotalBytes - previous.TxTotalBytes) / seconds);
            this.RxPacketsPerSecond = (long)((this.RxTotalPackets - previous.RxTotalPackets) / seconds);
            this.TxPacketsPerSecond = (long)((this.TxTotalPackets - previous.TxTotalPackets) / seconds);
        }
    }
}
