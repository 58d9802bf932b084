namespace Dalrilor.Devices
{
    /// <summary>
    /// A list of the possible device management messages.
    /// </summary>
    /// <remarks>
    /// For a full list, see  https://msdn.microsoft.com/en-us/library/aa363480(v=vs.85).aspx.
    /// </remarks>
    internal enum DeviceManagementMessages
    {
        /// <summary>
        /// Notifies a window that a device has been inserted or removed.
        /// </summary>
        WM_DEVICECHANGE = 0x0219
    }
}
