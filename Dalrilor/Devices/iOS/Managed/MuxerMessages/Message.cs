namespace Dalrilor.Devices.iOS.Managed.MuxerMessages
{
    /// <summary>
    /// The base of the property list messages exchanged with usbmuxd.
    /// </summary>
    public class Message
    {
        /// <summary>
        /// Gets or sets the type of the message.
        /// </summary>
        public MuxerMessageType MessageType { get; set; }
    }
}
