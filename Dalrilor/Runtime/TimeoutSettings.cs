using System;
using Dalrilor.Common;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Defines some timeout settings for a device. For an explanation on the
    /// behavior of theses timers, take a look at <see cref="Timeouts"/>.
    /// </summary>
    public class TimeoutSettings : ActiveDataObject
    {
        /// <summary>
        /// Gets or sets the request timeout.
        /// </summary>
        public TimeSpan? TestServerRequestTimeout { get; set; }

        /// <summary>
        /// Gets or sets the timeout for communicating with the test server after this client has sent a kill test server request.
        /// If noting is received from the test server on this interval, it is assumed that the test server process has ended.
        /// </summary>
        public TimeSpan? TestServerKillTimeout { get; set; }

        /// <summary>
        /// Gets or sets the length of time to wait between sending a ping request after this client has sent a kill test server request.
        /// </summary>
        public TimeSpan? TestServerKillPingInterval { get; set; }

        /// <summary>
        /// Gets or sets the time to wait for the test server to start.
        /// </summary>
        public TimeSpan? TestServerStartTimeout { get; set; }

        /// <summary>
        /// Gets or sets the amount of time to wait between pings to the test server when waiting for it to start.
        /// </summary>
        public TimeSpan? TestServerStartPingInterval { get; set; }

        /// <summary>
        /// Gets or sets the length of time to wait after a device is not found before trying to find it again.
        /// </summary>
        public TimeSpan? FindDevicePollInterval { get; set; }

        /// <summary>
        /// Gets or sets the number of times to try to find a device before marking it as unavailable.
        /// </summary>
        public int? FindDevicePollAttempts { get; set; }

        /// <summary>
        /// Gets or sets the default timeout value for searching widgets.
        /// </summary>
        public TimeSpan? SearchTimeout { get; set; }

        /// <summary>
        /// Gets or sets the default number of times to retry the operation if the remote device
        /// indicated that it is locked.
        /// </summary>
        public int? DeviceLockedRetryCount { get; set; }

        /// <summary>
        /// Gets or sets the duration to wait between tries if the operation is delayed because the remote device is locked.
        /// </summary>
        public TimeSpan? DeviceLockedRetryInterval { get; set; }

        /// <summary>
        /// Gets or sets the timeout for a debug server.
        /// </summary>
        public TimeSpan? DebugServerTimeout { get; set; }
    }
}
