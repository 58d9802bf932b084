using System;

namespace Dalrilor.Devices.iOS
{
    /// <summary>
    /// Lists the iOS devices attached to the host and reports devices which come and go. Use the
    /// <see cref="MobileDeviceManager"/> class.
    /// </summary>
    public interface IMobileDeviceManager
    {
        /// <summary>
        /// Raised when a device is attached or paired.
        /// </summary>
        event EventHandler<DeviceEventArgs> DeviceAdded;

        /// <summary>
        /// Raised when a device is removed.
        /// </summary>
        event EventHandler<DeviceEventArgs> DeviceRemoved;

        /// <summary>
        /// Opens a device.
        /// </summary>
        /// <param name="id">The UDID of the device.</param>
        /// <returns>The device; the caller disposes it.</returns>
        IMobileDevice Get(string id);

        /// <summary>
        /// Opens all attached devices.
        /// </summary>
        /// <returns>The devices; the caller disposes them.</returns>
        DisposableReadOnlyCollection<IMobileDevice> List();
    }
}
