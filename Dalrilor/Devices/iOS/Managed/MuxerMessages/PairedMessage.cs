namespace Dalrilor.Devices.iOS.Managed.MuxerMessages
{
    /// <summary>
    /// Tells that a device was paired.
    /// </summary>
    public class PairedMessage : Message
    {
        /// <summary>
        /// Gets or sets the usbmuxd ID of the device.
        /// </summary>
        public int DeviceID { get; set; }
    }
}
