using System;

namespace Dalrilor.Devices.iOS
{
    /// <summary>
    /// Provides data for device events.
    /// </summary>
    public class DeviceEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceEventArgs"/> class.
        /// </summary>
        /// <param name="udid">
        /// The UDID of the device.
        /// </param>
        public DeviceEventArgs(string udid)
        {
            // The value is stored as given, including null or an empty string.
            this.Udid = udid;
        }

        /// <summary>
        /// Gets the UDID of the source device
        /// </summary>
        public string Udid { get; private set; }
    }
}
