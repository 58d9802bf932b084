using System.Net;

namespace Dalrilor.Devices.iOS.Managed.MuxerMessages
{
    /// <summary>
    /// The properties usbmuxd reports for a device.
    /// </summary>
    public class DeviceProperties
    {
        /// <summary>
        /// Gets or sets the USB connection speed.
        /// </summary>
        public int ConnectionSpeed { get; set; }

        /// <summary>
        /// Gets or sets how the device is connected: <c>USB</c> or <c>Network</c>.
        /// </summary>
        public string ConnectionType { get; set; }

        /// <summary>
        /// Gets or sets the usbmuxd ID of the device.
        /// </summary>
        public int DeviceID { get; set; }

        /// <summary>
        /// Gets or sets the USB location of the device.
        /// </summary>
        public int LocationID { get; set; }

        /// <summary>
        /// Gets or sets the USB product ID.
        /// </summary>
        public int ProductID { get; set; }

        /// <summary>
        /// Gets or sets the serial number (the UDID without dash).
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Gets or sets the UDID.
        /// </summary>
        public string UDID { get; set; }

        /// <summary>
        /// Gets or sets the USB serial number.
        /// </summary>
        public string USBSerialNumber { get; set; }

        /// <summary>
        /// Gets or sets the network service name of a network device.
        /// </summary>
        public string EscapedFullServiceName { get; set; }

        /// <summary>
        /// Gets or sets the network interface of a network device.
        /// </summary>
        public int InterfaceIndex { get; set; }

        /// <summary>
        /// Gets or sets the socket address of a network device.
        /// </summary>
        public byte[] NetworkAddress { get; set; }

        /// <summary>
        /// Gets or sets the IP address of a network device.
        /// </summary>
        public IPAddress IPAddress { get; set; }
    }
}
