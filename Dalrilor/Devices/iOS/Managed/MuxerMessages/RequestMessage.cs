namespace Dalrilor.Devices.iOS.Managed.MuxerMessages
{
    /// <summary>
    /// A request without arguments, such as <c>ListDevices</c> or <c>ReadBUID</c>.
    /// </summary>
    public class RequestMessage : Message
    {
        /// <summary>
        /// Gets or sets the name of the program that sends the request.
        /// </summary>
        public string ProgName { get; set; }

        /// <summary>
        /// Gets or sets the version of the client that sends the request.
        /// </summary>
        public string ClientVersionString { get; set; }
    }
}
