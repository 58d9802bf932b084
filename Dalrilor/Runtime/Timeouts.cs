using System;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// The default timeouts used by Dalrilor.
    /// </summary>
    public static class Timeouts
    {
        /// <summary>
        /// Gets or sets the timeout for communicating with the test server after this client has sent a kill test server request.
        /// If noting is received from the test server on this interval, it is assumed that the test server process has ended.
        /// </summary>
        public static TimeSpan TestServerKillTimeout { get; set; } = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Gets or sets the length of time to wait between sending a ping request after this client has sent a kill test server request.
        /// </summary>
        public static TimeSpan TestServerKillPingInterval { get; set; } = TimeSpan.FromMilliseconds(100);

        /// <summary>
        /// Gets or sets the request timeout.
        /// </summary>
        public static TimeSpan TestServerRequestTimeout { get; set; } = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Gets or sets the time to wait for the test server to start.
        /// </summary>
        public static TimeSpan TestServerStartTimeout { get; set; } = TimeSpan.FromSeconds(45);

        /// <summary>
        /// Gets or sets the length of time to wait between pings to the test server when waiting for it to start.
        /// </summary>
        public static TimeSpan TestServerStartPingInterval { get; set; } = TimeSpan.FromMilliseconds(100);

        /// <summary>
        /// Gets or sets the length of time to wait after a device is not found before trying to find it again.
        /// </summary>
        public static TimeSpan FindDevicePollInterval { get; set; } = TimeSpan.FromMilliseconds(500);

        /// <summary>
        /// Gets or sets the number of times to try to find a device before marking it as unavailable.
        /// </summary>
        public static int FindDevicePollAttempts { get; set; } = 120;

        /// <summary>
        /// Gets or sets the default timeout value for searching widgets.
        /// </summary>
        public static TimeSpan SearchTimeout { get; set; } = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Gets or sets the default number of times to retry the operation if the remote device
        /// indicated that it is locked.
        /// </summary>
        public static int DeviceLockedRetryCount { get; set; } = 6;

        /// <summary>
        /// Gets or sets the duration to wait between tries if the operation is delayed because the remote device is locked.
        /// </summary>
        public static TimeSpan DeviceLockedRetryInterval { get; set; } = TimeSpan.FromMilliseconds(100);

        /// <summary>
        /// Gets or sets the timeout for a debug server.
        /// </summary>
        public static TimeSpan DebugServerTimeout { get; set; } = TimeSpan.FromMilliseconds(10000);

        /// <summary>
        /// Gets or sets the timeout for starting a remote test kit device.
        /// </summary>
        public static TimeSpan RemoteTestKitDeviceStartTimeout { get; set; } = TimeSpan.FromMinutes(2);

        /// <summary>
        /// Copies the timeout values which are set in the settings.
        /// </summary>
        /// <param name="settings">
        /// The settings.
        /// </param>
        public static void CopyFrom(TimeoutSettings settings)
        {
            // A null settings object leaves every timeout unchanged.
            if (settings == null)
            {
                return;
            }

            // Each setting is copied only when it has a value, so unset settings keep the current
            // values, whether defaults or earlier assignments. Nothing is range-checked, so zero
            // or negative values are stored as given.
            if (settings.TestServerRequestTimeout != null)
            {
                Timeouts.TestServerRequestTimeout = settings.TestServerRequestTimeout.Value;
            }

            if (settings.TestServerKillTimeout != null)
            {
                Timeouts.TestServerKillTimeout = settings.TestServerKillTimeout.Value;
            }

            if (settings.TestServerKillPingInterval != null)
            {
                Timeouts.TestServerKillPingInterval = settings.TestServerKillPingInterval.Value;
            }

            if (settings.TestServerStartTimeout != null)
            {
                Timeouts.TestServerStartTimeout = settings.TestServerStartTimeout.Value;
            }

            if (settings.TestServerStartPingInterval != null)
            {
                Timeouts.TestServerStartPingInterval = settings.TestServerStartPingInterval.Value;
            }

            if (settings.FindDevicePollInterval != null)
            {
                Timeouts.FindDevicePollInterval = settings.FindDevicePollInterval.Value;
            }

            if (settings.FindDevicePollAttempts != null)
            {
                // Together with FindDevicePollInterval the defaults give about 120 x 500 ms = 60
                // seconds of polling before a device counts as unavailable.
                Timeouts.FindDevicePollAttempts = settings.FindDevicePollAttempts.Value;
            }

            if (settings.SearchTimeout != null)
            {
                Timeouts.SearchTimeout = settings.SearchTimeout.Value;
            }

            if (settings.DeviceLockedRetryCount != null)
            {
                // With the defaults, 6 retries x 100 ms adds about 600 ms of waiting on a locked
                // device.
                Timeouts.DeviceLockedRetryCount = settings.DeviceLockedRetryCount.Value;
            }

            if (settings.DeviceLockedRetryInterval != null)
            {
                Timeouts.DeviceLockedRetryInterval = settings.DeviceLockedRetryInterval.Value;
            }

            if (settings.DebugServerTimeout != null)
            {
                // RemoteTestKitDeviceStartTimeout, WaitForPortClosedTimeout and
                // WaitForPortClosedInterval have no matching setting and are never copied here;
                // they can only be set directly.
                Timeouts.DebugServerTimeout = settings.DebugServerTimeout.Value;
            }
        }

        /// <summary>
        /// Gets or sets the timeout for waiting for a port to close.
        /// </summary>
        public static TimeSpan WaitForPortClosedTimeout { get; set; } = TimeSpan.FromMinutes(1);

        /// <summary>
        /// Gets or sets the interval for checking whether a port is closed.
        /// </summary>
        public static TimeSpan WaitForPortClosedInterval { get; set; } = TimeSpan.FromMilliseconds(100);
    }
}
