using System;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Thrown when a device (an emulator or simulator) does not start.
    /// </summary>
    public class DeviceStartException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceStartException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public DeviceStartException(string message)
            : base(message)
        {
        }
    }
}
