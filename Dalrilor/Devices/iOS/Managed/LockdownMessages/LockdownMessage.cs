namespace Dalrilor.Devices.iOS.Managed.LockdownMessages
{
    /// <summary>
    /// The base of the requests sent to lockdownd.
    /// </summary>
    public class LockdownMessage
    {
        /// <summary>
        /// Gets or sets the label which identifies the client.
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// Gets or sets the name of the request.
        /// </summary>
        public string Request { get; set; }
    }
}
