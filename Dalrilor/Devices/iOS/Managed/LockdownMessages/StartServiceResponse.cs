namespace Dalrilor.Devices.iOS.Managed.LockdownMessages
{
    /// <summary>
    /// The reply to <c>StartService</c>.
    /// </summary>
    public class StartServiceResponse
    {
        /// <summary>
        /// Gets or sets the name of the request this replies to.
        /// </summary>
        public string Request { get; set; }

        /// <summary>
        /// Gets or sets the name of the service.
        /// </summary>
        public string Service { get; set; }

        /// <summary>
        /// Gets or sets the device port the service listens on.
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the service expects TLS.
        /// </summary>
        public bool EnableServiceSSL { get; set; }

        /// <summary>
        /// Gets or sets the error, if the service could not be started.
        /// </summary>
        public string Error { get; set; }
    }
}
