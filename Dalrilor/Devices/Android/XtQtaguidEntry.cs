namespace Dalrilor.Devices.Android
{
    /// <summary>
    /// A plain data holder with no validation, so counters hold whatever the parser stored. All
    /// counters are unsigned 64-bit. When comparing two samples, subtract the smaller from the
    /// larger: in an unchecked context 100 − 150 wraps to 18446744073709551566 instead of going
    /// negative. The per-protocol TCP, UDP and other counts are separate properties from the
    /// all-protocol totals, and nothing here enforces that the parts add up to the totals.
    /// </summary>
    internal class XtQtaguidEntry
    {
        /// <summary>
        /// Gets or sets the index of the entry of which this <see cref="XtQtaguidEntry"/> is a part.
        /// </summary>
        public ulong EntryIndex { get; set; }

        /// <summary>
        /// Gets or set the interface name.
        /// </summary>
        public string Interface { get; set; }

        /// <summary>
        /// Gets or sets the value that identifies the application to which network usage applies.
        /// </summary>
        public ulong ApplicationTag { get; set; }

        /// <summary>
        /// Gets or sets the value that identifies the user ID of the owner of the process to
        /// which network usage applies.
        /// </summary>
        public ulong UidTag { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether network usage is counted against the foreground or
        /// background budget of applications.
        /// </summary>
        /// <remarks>
        /// A value indicating whether network usage is counted against the foreground or
        /// background budget of an application. If <c>0</c>, network usage is counted
        /// against an application's background budget. If <c>1</c>, network
        /// usage is counted against the foreground budget of the application.
        /// </remarks>
        public ulong CounterSet { get; set; }

        /// <summary>
        /// Gets or sets the number of bytes received over all protocols.
        /// </summary>
        public ulong RxBytes { get; set; }

        /// <summary>
        /// Gets or sets the number of packets received over all protocols.
        /// </summary>
        public ulong RxPackets { get; set; }

        /// <summary>
        /// Gets or sets the number of bytes transmitted over all protocols.
        /// </summary>
        public ulong TxBytes { get; set; }

        /// <summary>
        /// Gets or sets the number of packets transmitted over all protocols.
        /// </summary>
        public ulong TxPackets { get; set; }

        /// <summary>
        /// Gets or sets the number of TCP bytes received.
        /// </summary>
        public ulong RxTcpBytes { get; set; }

        /// <summary>
        /// Gets or sets the number of TCP packets received.
        /// </summary>
        public ulong RxTcpPackets { get; set; }

        /// <summary>
        /// Gets or sets the number of UDP bytes received.
        /// </summary>
        public ulong RxUdpBytes { get; set; }

        /// <summary>
        /// Gets or sets the number of UDP packets received.
        /// </summary>
        public ulong RxUdpPackets { get; set; }

        /// <summary>
        /// Gets or sets the number of bytes received for protocols other than
        /// TCP, UDP, and ICMP.
        /// </summary>
        public ulong RxOtherBytes { get; set; }

        /// <summary>
        /// Gets or set the number of packets received for protocols other than
        /// TCP, UDP, and ICMP.
        /// </summary>
        public ulong RxOtherPackets { get; set; }

        /// <summary>
        /// Gets or sets the number of TCP bytes transmitted.
        /// </summary>
        public ulong TxTcpBytes { get; set; }

        /// <summary>
        /// Gets or sets the number of TCP packets transmitted.
        /// </summary>
        public ulong TxTcpPackets { get; set; }

        /// <summary>
        /// Gets or sets the number of UDP bytes transmitted.
        /// </summary>
        public ulong TxUdpBytes { get; set; }

        /// <summary>
        /// Gets or sets the number of UDP packets transmitted.
        /// </summary>
        public ulong TxUdpPackets { get; set; }

        /// <summary>
        /// Gets or sets the number of bytes transmitted for protocols other
        /// than TCP, UDP, and ICMP.
        /// </summary>
        public ulong TxOtherBytes { get; set; }

        /// <summary>
        /// Gets or sets the number of packets transmitted for all
        /// protocols other than TCP, UDP, and ICMP.
        /// </summary>
        public ulong TxOtherPackets { get; set; }

    }
}
