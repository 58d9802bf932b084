namespace Dalrilor.Devices.iOS
{
    /// <summary>
    /// Represents a single port forwarding.
    /// </summary>
    public class PortForward
    {
        /// <summary>
        /// Gets or sets the device that this port forwarding is for.
        /// </summary>
        public string Udid { get; set; }

        /// <summary>
        /// Gets or sets the port the port on the device being forwarded.
        /// </summary>
        public int RemotePort { get; set; }

        /// <summary>
        /// Gets or sets the port on the local machine that acts as a proxy for the device.
        /// </summary>
        public int LocalPort { get; set; }

        /// <summary>
        /// Gets or sets the process of the iproxy.exe process.
        /// </summary>
        public int ProcessId { get; set; }
    }
}
