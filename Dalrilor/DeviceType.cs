namespace Dalrilor
{
    /// <summary>
    /// The kinds of device a licence covers and a device reports.
    /// </summary>
    public enum DeviceType
    {
        /// <summary>
        /// Every kind of device.
        /// </summary>
        All,

        /// <summary>
        /// A mobile device, reached through adb (Android).
        /// </summary>
        Mobile,

        /// <summary>
        /// A device reached through the device muxer (iOS).
        /// </summary>
        Device,
    }
}
