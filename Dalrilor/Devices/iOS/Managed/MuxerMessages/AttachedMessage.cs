namespace Dalrilor.Devices.iOS.Managed.MuxerMessages
{
    /// <summary>
    /// Tells that a device was attached; also an entry of the device list.
    /// </summary>
    public class AttachedMessage : Message
    {
        /// <summary>
        /// Gets or sets the usbmuxd ID of the device.
        /// </summary>
        public int DeviceID { get; set; }

        /// <summary>
        /// Gets or sets the properties of the device.
        /// </summary>
        public DeviceProperties Properties { get; set; }
    }
}
