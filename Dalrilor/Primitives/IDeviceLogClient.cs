using System;

namespace Dalrilor.Primitives
{
    /// <summary>
    /// Reads the system log of a device (logcat, syslog). Disposing the client stops reading.
    /// </summary>
    public interface IDeviceLogClient : IDisposable
    {
        /// <summary>
        /// Raised for every log line read from the device.
        /// </summary>
        event EventHandler<string> MessageReceived;
    }
}
