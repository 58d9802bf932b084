using System;

namespace Dalrilor.Primitives
{
    /// <summary>
    /// Thrown when a device that a caller names is not (or no longer) connected.
    /// </summary>
    public class DeviceNotFoundException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceNotFoundException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public DeviceNotFoundException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceNotFoundException"/> class for a
        /// device of a platform.
        /// </summary>
        /// <param name="platform">The platform of the device, such as "iOS".</param>
        /// <param name="id">The identifier (UDID or serial number) of the device.</param>
        public DeviceNotFoundException(string platform, string id)
            : base($"The {platform} device {id} could not be found.")
        {
        }
    }
}
