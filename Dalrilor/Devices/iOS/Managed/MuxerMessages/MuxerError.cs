namespace Dalrilor.Devices.iOS.Managed.MuxerMessages
{
    /// <summary>
    /// The result codes of the usbmuxd protocol.
    /// </summary>
    public enum MuxerError
    {
        /// <summary>
        /// The request succeeded.
        /// </summary>
        Success = 0,

        /// <summary>
        /// The request was not understood.
        /// </summary>
        BadCommand = 1,

        /// <summary>
        /// The device is not known.
        /// </summary>
        BadDevice = 2,

        /// <summary>
        /// The device refused the connection to the port.
        /// </summary>
        ConnectionRefused = 3,

        /// <summary>
        /// The protocol version is not supported.
        /// </summary>
        BadVersion = 6,
    }
}
