namespace Dalrilor.Devices.iOS.Managed
{
    /// <summary>
    /// How a device is connected to the host.
    /// </summary>
    public enum ConnectionType
    {
        /// <summary>
        /// Over USB.
        /// </summary>
        USB,

        /// <summary>
        /// Over the network.
        /// </summary>
        Network,
    }
}
