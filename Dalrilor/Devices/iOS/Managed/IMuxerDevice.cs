namespace Dalrilor.Devices.iOS.Managed
{
    /// <summary>
    /// A device as reported by the iOS muxer daemon (<c>usbmuxd</c>).
    /// </summary>
    public interface IMuxerDevice
    {
        /// <summary>
        /// Gets the usbmuxd ID of the device, used to connect to it.
        /// </summary>
        int DeviceID { get; }

        /// <summary>
        /// Gets the UDID of the device.
        /// </summary>
        string Udid { get; }
    }
}
