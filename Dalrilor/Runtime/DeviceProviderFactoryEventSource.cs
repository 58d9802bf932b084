using Microsoft.Extensions.Logging;
using System;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Provides logging facilities for the device provider factory.
    /// </summary>
    internal class DeviceProviderFactoryEventSource
    {
        /// <summary>
        /// Gets or sets the logger which is used to log the messages.
        /// </summary>
        public ILogger Logger { get; set; }

        /// <summary>
        /// Gets the singleton instance of the <see cref="DeviceProviderFactoryEventSource"/>
        /// class.
        /// </summary>
        public static DeviceProviderFactoryEventSource Instance { get; private set; } = new DeviceProviderFactoryEventSource();

        /// <summary>
        /// Logs that devices are being initialized for a device provider.
        /// </summary>
        /// <param name="deviceProviderName">
        /// The name of the device provider that is initializing the devices.
        /// </param>
        public void InitializingDevicesForDeviceProvider(string deviceProviderName)
        {
            // Checking the level first skips building the log arguments when logging is disabled,
            // and avoids a null reference when no Logger has been assigned.
            if (this.IsEnabled(LogLevel.Information))
            {
                // The event ids are numbered by event, not in the order the methods are declared;
                // ProviderSkipped uses 6 and ProviderCreationFailed uses 5. Changing an id breaks
                // log filters that match on it.
                this.Logger.Log(LogLevel.Information, new EventId(1, nameof(this.InitializingDevicesForDeviceProvider)), "Loading the devices for device provider {0}", deviceProviderName);
            }
        }

        /// <summary>
        /// Logs that devices were initialized for a device provider.
        /// </summary>
        /// <param name="deviceProviderName">
        /// The name of the device provider that is initializing the devices.
        /// </param>
        /// <param name="deviceCount">
        /// The number of devices that were found.
        /// </param>
        public void InitializeCompletedDevicesForDeviceProvider(string deviceProviderName, int deviceCount)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.LogInformation(new EventId(2, nameof(this.InitializeCompletedDevicesForDeviceProvider)), "Loaded the devices for device provider {0}. Found {1} devices", deviceProviderName, deviceCount);
            }
        }

        /// <summary>
        /// Logs that an error occurred initializing the devices for a device provider.
        /// </summary>
        /// <param name="deviceProviderName">
        /// The name of the device provider that is initializing the devices.
        /// </param>
        /// <param name="errorMessage">
        /// The error that occurred.
        /// </param>
        public void InitializeErrorDevicesForDeviceProvider(string deviceProviderName, string errorMessage)
        {
            if (this.IsEnabled(LogLevel.Error))
            {
                this.Logger.LogError(new EventId(3, nameof(this.InitializeErrorDevicesForDeviceProvider)), "Loading the devices for device provider {0} failed: {1}", deviceProviderName, errorMessage);
            }
        }

        /// <summary>
        /// Logs that a device provider was created successfully.
        /// </summary>
        /// <param name="guid">
        /// The unique identifier of the device provider.
        /// </param>
        /// <param name="name">
        /// The name of the device provider.
        /// </param>
        public void ProviderCreated(Guid guid, string name)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                // The placeholders are filled by position, not by name, so {1} takes name and {0}
                // takes guid, giving for example "device provider Android (ef64b429-...)".
                this.Logger.LogInformation(new EventId(4, nameof(this.ProviderCreated)), "Successfully created the device provider {1} ({0})", guid, name);
            }
        }

        /// <summary>
        /// Logs that a device provider was created successfully, but left disabled
        /// in the registry.
        /// </summary>
        /// <param name="guid">
        /// The unique identifier of the device provider.
        /// </param>
        /// <param name="name">
        /// The name of the device provider.
        /// </param>
        public void ProviderSkipped(Guid guid, string name)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.LogInformation(new EventId(6, nameof(this.ProviderSkipped)), "Skipped the successfully created the device provider {1} ({0}) because it was disabled in the registry.", guid, name);
            }
        }

        /// <summary>
        /// Logs that creating a device provider failed.
        /// </summary>
        /// <param name="exception">
        /// A <see cref="string"/> that describes a device provider creation failure exception.
        /// </param>
        public void ProviderCreationFailed(string exception)
        {
            if (this.IsEnabled(LogLevel.Error))
            {
                this.Logger.LogError(new EventId(5, nameof(this.ProviderCreationFailed)), "An error occurred while creating a device provider. The exception was {0}.", exception);
            }
        }

        /// <summary>
        /// A null Logger turns every logging method into a no-op instead of throwing, so the
        /// singleton can be used before a logger is configured.
        /// </summary>
        private bool IsEnabled(LogLevel level)
        {
            return this.Logger != null && this.Logger.IsEnabled(level);
        }
    }
}
