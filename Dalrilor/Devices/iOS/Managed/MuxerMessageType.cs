namespace Dalrilor.Devices.iOS.Managed
{
    /// <summary>
    /// The message types of the usbmuxd protocol. The numbers are those of the binary protocol; in property list messages the name is sent as the <c>MessageType</c> value.
    /// </summary>
    public enum MuxerMessageType
    {
        /// <summary>
        /// The reply to a request.
        /// </summary>
        Result = 1,

        /// <summary>
        /// Connects to a port on a device.
        /// </summary>
        Connect = 2,

        /// <summary>
        /// Subscribes to device notifications.
        /// </summary>
        Listen = 3,

        /// <summary>
        /// A device was attached.
        /// </summary>
        Attached = 4,

        /// <summary>
        /// A device was detached.
        /// </summary>
        Detached = 5,

        /// <summary>
        /// A device was paired.
        /// </summary>
        Paired = 6,

        /// <summary>
        /// A property list message; the header type of every message sent by this client.
        /// </summary>
        Plist = 8,

        /// <summary>
        /// Lists the attached devices.
        /// </summary>
        ListDevices,

        /// <summary>
        /// Reads the system BUID of the host.
        /// </summary>
        ReadBUID,

        /// <summary>
        /// Reads the pairing record of a device.
        /// </summary>
        ReadPairRecord,
    }
}
