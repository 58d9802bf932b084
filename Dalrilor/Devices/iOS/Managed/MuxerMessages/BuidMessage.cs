namespace Dalrilor.Devices.iOS.Managed.MuxerMessages
{
    /// <summary>
    /// The reply to a <c>ReadBUID</c> request.
    /// </summary>
    public class BuidMessage : Message
    {
        /// <summary>
        /// Gets or sets the system BUID of the host.
        /// </summary>
        public string BUID { get; set; }
    }
}
