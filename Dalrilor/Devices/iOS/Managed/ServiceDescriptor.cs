namespace Dalrilor.Devices.iOS.Managed
{
    /// <summary>
    /// A service started through lockdown: the port it listens on and whether it uses TLS.
    /// </summary>
    public class ServiceDescriptor
    {
        /// <summary>
        /// Gets or sets the port of the service. Lockdown reports it in host byte order; the muxer
        /// expects it in network byte order.
        /// </summary>
        public ushort Port { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the service expects TLS.
        /// </summary>
        public bool EnableServiceSSL { get; set; }

        /// <summary>
        /// Gets or sets the name of the service.
        /// </summary>
        public string ServiceName { get; set; }
    }
}
