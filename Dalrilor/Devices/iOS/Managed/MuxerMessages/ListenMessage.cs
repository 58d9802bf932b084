namespace Dalrilor.Devices.iOS.Managed.MuxerMessages
{
    /// <summary>
    /// Subscribes to device notifications.
    /// </summary>
    public class ListenMessage : RequestMessage
    {
        /// <summary>
        /// Gets or sets the connection type to listen for.
        /// </summary>
        public int ConnType { get; set; }

        /// <summary>
        /// Gets or sets the protocol version of the client.
        /// </summary>
        public int kLibUSBMuxVersion { get; set; }
    }
}
