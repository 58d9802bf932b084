namespace Dalrilor.Devices.iOS.Managed.MuxerMessages
{
    /// <summary>
    /// Asks usbmuxd for the pairing record of a device.
    /// </summary>
    public class ReadPairRecordMessage : RequestMessage
    {
        /// <summary>
        /// Gets or sets the UDID of the device whose pairing record to read.
        /// </summary>
        public string PairRecordID { get; set; }
    }
}
