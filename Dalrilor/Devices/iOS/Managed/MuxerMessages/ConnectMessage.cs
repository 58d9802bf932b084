namespace Dalrilor.Devices.iOS.Managed.MuxerMessages
{
    /// <summary>
    /// Asks usbmuxd to connect to a port on a device.
    /// </summary>
    public class ConnectMessage : RequestMessage
    {
        /// <summary>
        /// Gets or sets the usbmuxd ID of the device.
        /// </summary>
        public int DeviceID { get; set; }

        /// <summary>
        /// Gets or sets the port to connect to, in network byte order.
        /// </summary>
        public ushort PortNumber { get; set; }
    }
}
