using SharpAdbClient;
using System;

namespace Dalrilor.Devices.Android
{
    /// <summary>
    /// Provides information about a device that has changed.
    /// </summary>
    internal class DeviceEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceEventArgs"/> class.
        /// </summary>
        /// <param name="device">The device on which the event has occurred.</param>
        public DeviceEventArgs(DeviceData device)
        {
            // The device data may be null; nothing checks it.
            this.Device = device;
        }

        /// <summary>
        /// Gets the device on which the event has occurred.
        /// </summary>
        public DeviceData Device { get; private set; }
    }
}
