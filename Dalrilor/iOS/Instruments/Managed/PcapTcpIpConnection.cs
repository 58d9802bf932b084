namespace Dalrilor.iOS.Instruments.Managed
{
    /// <summary>
    /// Describes one TCP/IP flow written to a pcap capture. The constants give the loopback host
    /// address and the device address used in that capture.
    /// </summary>
    public class PcapTcpIpConnection
    {
        public const int Host = 0x7f000001;

        public const int Device = 0x0A000001;

        /// <summary>
        /// Gets or sets the source IP address. Within pcap files, this is represented
        /// in <b>little endian</b> notation. Use <see cref="System.Net.IPAddress.HostToNetworkOrder"/>
        /// to convert it to a native IP address.
        /// </summary>
        public int SourceIp { get; set; }

        /// <summary>
        /// Gets or sets the source port. Within pcap files, this value is represented in
        /// <b>big endian</b> notation. Use <see cref="System.Net.IPAddress.HostToNetworkOrder"/>
        /// to convert it to a native port.
        /// </summary>
        public ushort SourcePort { get; set; }

        /// <summary>
        /// Gets or sets the destination IP address. Within pcap files, this is represented
        /// in <b>little endian</b> notation. Use <see cref="System.Net.IPAddress.HostToNetworkOrder"/>
        /// to convert it to a native IP address.
        /// </summary>
        public int DestinationIp { get; set; }

        /// <summary>
        /// Gets or sets the destination port. Within pcap files, this value is represented in
        /// <b>big endian</b> notation. Use <see cref="System.Net.IPAddress.HostToNetworkOrder"/>
        /// to convert it to a native port.
        /// </summary>
        public ushort DestinationPort { get; set; }

        /// <summary>
        /// Gets or sets the sequence number of the packet.
        /// </summary>
        /// <remarks>For the first packet, this is the initial sequence number. All subsequent packets will be sent relative to the initial sequence number.</remarks>
        public int SequenceNumber { get; set; }
    }
}
