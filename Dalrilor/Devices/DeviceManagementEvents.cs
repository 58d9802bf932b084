namespace Dalrilor.Devices
{
    /// <summary>
    /// A list of the possible device management events.
    /// </summary>
    /// <remarks>
    /// For a full list, see  https://msdn.microsoft.com/en-us/library/aa363480(v=vs.85).aspx.
    /// </remarks>
    internal enum DeviceManagementEvents
    {
        /// <summary>
        /// A new device has been connected.
        /// </summary>
        DBT_DEVICEARRIVAL = 0x8000,

        /// <summary>
        /// A device or piece of media has been physically removed.
        /// </summary>
        DBT_DEVICEREMOVECOMPLETE = 0x8004,

        /// <summary>
        /// A device has been added to or removed from the system.
        /// </summary>
        DBT_DEVNODES_CHANGED = 0x0007
    }
}
