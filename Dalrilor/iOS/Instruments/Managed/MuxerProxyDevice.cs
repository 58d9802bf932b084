namespace Dalrilor.iOS.Instruments.Managed
{
    /// <summary>
    /// Represents a physical idevice.
    /// </summary>
    public struct MuxerProxyDevice
    {
        /// <summary>
        /// Gets or sets the device UDID.
        /// </summary>
        public string Udid { get; set; }

        /// <summary>
        /// Gets or sets the version of iOS that is installed on the device (8.2).
        /// </summary>
        public string ProductVersion { get; set; }

        /// <summary>
        /// Gets or sets the product name of the device.
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// Gets or sets the build version of the device.
        /// </summary>
        public string BuildVersion { get; set; }

        /// <summary>
        /// Gets or sets the device class (iPhone or iPad).
        /// </summary>
        public string DeviceClass { get; set; }

        /// <summary>
        /// Gets or sets the device ID of the device.
        /// </summary>
        public int DeviceId { get; set; }
    }
}
