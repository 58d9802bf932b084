using System;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Thrown when no device provider of the requested id is registered.
    /// </summary>
    public class DeviceProviderNotFoundException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceProviderNotFoundException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public DeviceProviderNotFoundException(string message)
            : base(message)
        {
        }
    }
}
