namespace Dalrilor.Devices.iOS.Managed.LockdownMessages
{
    /// <summary>
    /// The reply to <c>StartSession</c>.
    /// </summary>
    public class StartSessionResponse
    {
        /// <summary>
        /// Gets or sets the name of the request this replies to.
        /// </summary>
        public string Request { get; set; }

        /// <summary>
        /// Gets or sets the ID of the new session.
        /// </summary>
        public string SessionID { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the session continues over TLS.
        /// </summary>
        public bool EnableSessionSSL { get; set; }

        /// <summary>
        /// Gets or sets the error, if the session could not be started.
        /// </summary>
        public string Error { get; set; }
    }
}
