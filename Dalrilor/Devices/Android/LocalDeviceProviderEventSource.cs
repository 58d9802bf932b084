/*
 * Routes the local Android device provider's diagnostic events to an optional
 * Microsoft.Extensions.Logging logger, with one method per event. Callers share the single
 * Instance and must set Logger before anything is written; until then each method does nothing.
 * Each method first asks IsEnabled whether its level is on. Only then does it build an EventId,
 * which pairs a fixed number with the method's own name, and pass a message template plus
 * arguments to Logger.Log. The companion extension class turns device, exception and algorithm
 * objects into the strings these methods take.
 */
using SharpAdbClient;
using System.Collections.Concurrent;
using System.Data.Common;
using System.Timers;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Dalrilor.Primitives;
using SharpAdbClient.Exceptions;

#nullable disable annotations

namespace Dalrilor.Devices.Android
{
    /// <summary>
    /// Logs the events of the provider which enumerates locally attached Android devices.
    /// </summary>
    internal class LocalDeviceProviderEventSource
    {
        /// <summary>
        /// Gets the singleton <see cref="LocalDeviceProviderEventSource"/>.
        /// </summary>
        public static LocalDeviceProviderEventSource Instance { get; private set; } = new LocalDeviceProviderEventSource();

        /// <summary>
        /// Gets or sets the logger used in this event source.
        /// </summary>
        public Microsoft.Extensions.Logging.ILogger Logger { get; set; }

        /// <summary>
        /// Error-level event 1, logged when fetching a provider's device list fails; both values
        /// arrive as plain strings.
        /// </summary>
        public void PrimaryAndSecondaryDevicesError(string deviceProvider, string errorMessage)
        {
            // Checking the level first means no EventId or argument array is built when errors are
            // filtered out or no logger is set.
            if (this.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Error))
            {
                // Placeholders are filled in argument order, so deviceProvider fills {0} and
                // errorMessage fills {1}.
                this.Logger.Log(Microsoft.Extensions.Logging.LogLevel.Error, new Microsoft.Extensions.Logging.EventId(1, nameof(PrimaryAndSecondaryDevicesError)), "An error occurred fetching the devices of the {0} device provider: {1}", deviceProvider, errorMessage);
            }
        }

        /// <summary>
        /// Error-level event 2, which carries only the failure text from a device state refresh.
        /// </summary>
        public void RefreshDeviceStateError(string errorMessage)
        {
            if (this.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Error))
            {
                this.Logger.Log(Microsoft.Extensions.Logging.LogLevel.Error, new Microsoft.Extensions.Logging.EventId(2, nameof(RefreshDeviceStateError)), "An error occurred while executing the RefreshDeviceState method: {0}", errorMessage);
            }
        }

        /// <summary>
        /// Debug-level event 3, which records a shell command together with the text the device
        /// returned for it.
        /// </summary>
        public void ShellOperation(string device, string command, string outcome)
        {
            if (this.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Debug))
            {
                // Named placeholders take their values by position, so command, device and outcome
                // must stay in the order the template names them.
                this.Logger.Log(Microsoft.Extensions.Logging.LogLevel.Debug, new Microsoft.Extensions.Logging.EventId(3, nameof(ShellOperation)), "Executed the shell operation {command} on Android device {device}. The device responded {outcome}.", command, device, outcome);
            }
        }

        /// <summary>
        /// Information-level event 4. Its message reads as work in progress, while ShellOperation
        /// reports the outcome at Debug level.
        /// </summary>
        public void ShellOperationStarting(string device, string command)
        {
            if (this.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Information))
            {
                this.Logger.Log(Microsoft.Extensions.Logging.LogLevel.Information, new Microsoft.Extensions.Logging.EventId(4, nameof(ShellOperationStarting)), "Executing the shell operation {command} on Android device {device}.", command, device);
            }
        }

        /// <summary>
        /// Error-level event 5. The exception arrives already turned into a string, so the log
        /// shows whatever text the caller produced from it.
        /// </summary>
        public void AddDeviceFailed(string device, string exception)
        {
            if (this.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Error))
            {
                this.Logger.Log(Microsoft.Extensions.Logging.LogLevel.Error, new Microsoft.Extensions.Logging.EventId(5, nameof(AddDeviceFailed)), "Adding the device {0} to the device collection failed: {1}.", device, exception);
            }
        }

        /// <summary>
        /// Information-level event 6, which takes the device and the remote port as strings.
        /// </summary>
        public void StartingPortForwarding(string device, string port)
        {
            if (this.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Information))
            {
                this.Logger.Log(Microsoft.Extensions.Logging.LogLevel.Information, new Microsoft.Extensions.Logging.EventId(6, nameof(StartingPortForwarding)), "Starting port forwarding for port {0} on device {1}.", device, port);
            }
        }

        /// <summary>
        /// Information-level event 7, logged when the device lacks the hash tool for an algorithm;
        /// the algorithm is passed in as text.
        /// </summary>
        public void HashUtilNotFound(string device, string algorithm)
        {
            if (this.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Information))
            {
                this.Logger.Log(Microsoft.Extensions.Logging.LogLevel.Information, new Microsoft.Extensions.Logging.EventId(7, nameof(HashUtilNotFound)), "The hash utils for the {1} algorithm could not be found on device {0}.", device, algorithm);
            }
        }

        /// <summary>
        /// Information-level event 8. The int localPort is boxed into the argument array only after
        /// the level check passes.
        /// </summary>
        public void StartedPortForwarding(string device, string devicePort, int localPort)
        {
            if (this.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Information))
            {
                this.Logger.Log(Microsoft.Extensions.Logging.LogLevel.Information, new Microsoft.Extensions.Logging.EventId(8, nameof(StartedPortForwarding)), "Started port forwarding for port {0} on device {1}; the local endpoint is {2}.", device, devicePort, localPort);
            }
        }

        /// <summary>
        /// Information-level event 9. It takes the same arguments as event 8, but its message
        /// reports a recycled forward.
        /// </summary>
        public void RecycledPortForwarding(string device, string devicePort, int localPort)
        {
            if (this.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Information))
            {
                this.Logger.Log(Microsoft.Extensions.Logging.LogLevel.Information, new Microsoft.Extensions.Logging.EventId(9, nameof(RecycledPortForwarding)), "Recycled port forwarding for port {0} on device {1}; the local endpoint is {2}.", device, devicePort, localPort);
            }
        }

        /// <summary>
        /// Warning-level event, logged when more than one forward matches a device port; it takes
        /// the device identifier and the port.
        /// </summary>
        public void MultipleExistingPortForwards(string device, string devicePort)
        {
            if (this.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Warning))
            {
                this.Logger.Log(Microsoft.Extensions.Logging.LogLevel.Warning, new Microsoft.Extensions.Logging.EventId(10, nameof(MultipleExistingPortForwards)), "Multiple port forwards exists for port {1} on device {0}.", device, devicePort);
            }
        }

        /// <summary>
        /// Warning-level event for reverse forwards; its EventId carries this method's own name via
        /// nameof.
        /// </summary>
        public void MultipleExistingReversePortForwards(string device, string devicePort)
        {
            if (this.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Warning))
            {
                this.Logger.Log(Microsoft.Extensions.Logging.LogLevel.Warning, new Microsoft.Extensions.Logging.EventId(10, nameof(MultipleExistingReversePortForwards)), "Multiple reverse port forwards exists for port {1} on device {0}.", device, devicePort);
            }
        }

        /// <summary>
        /// Information-level event 11, with the adb endpoint passed as text.
        /// </summary>
        public void ConnectingToDeviceMonitor(string endPoint)
        {
            if (this.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Information))
            {
                this.Logger.Log(Microsoft.Extensions.Logging.LogLevel.Information, new Microsoft.Extensions.Logging.EventId(11, nameof(ConnectingToDeviceMonitor)), "Connecting to the device monitor for adb at {0}", endPoint);
            }
        }

        /// <summary>
        /// Error-level event 12, logged when the connection to the device monitor fails.
        /// </summary>
        public void ConnectingToDeviceMonitorFailed(string message)
        {
            if (this.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Error))
            {
                this.Logger.Log(Microsoft.Extensions.Logging.LogLevel.Error, new Microsoft.Extensions.Logging.EventId(12, nameof(ConnectingToDeviceMonitorFailed)), "Failed to connect to the device monitor.", message);
            }
        }

        /// <summary>
        /// Information-level event 13. It takes no arguments, so the template is logged as written.
        /// </summary>
        public void ConnectedToDeviceMonitor()
        {
            if (this.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Information))
            {
                this.Logger.Log(Microsoft.Extensions.Logging.LogLevel.Information, new Microsoft.Extensions.Logging.EventId(13, nameof(ConnectedToDeviceMonitor)), "Conneced to the device monitor.");
            }
        }

        /// <summary>
        /// Information-level event 14, which also takes no arguments.
        /// </summary>
        public void RegisteredAndroidDebugBridgeClient()
        {
            if (this.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Information))
            {
                this.Logger.Log(Microsoft.Extensions.Logging.LogLevel.Information, new Microsoft.Extensions.Logging.EventId(14, nameof(RegisteredAndroidDebugBridgeClient)), "Registered the Android Debug Bridge Client.");
            }
        }

        /// <summary>
        /// Debug-level event 15; it appears only when the logger lets Debug messages through.
        /// </summary>
        public void RefreshingDeviceState()
        {
            if (this.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Debug))
            {
                this.Logger.Log(Microsoft.Extensions.Logging.LogLevel.Debug, new Microsoft.Extensions.Logging.EventId(15, nameof(RefreshingDeviceState)), "Refreshing the device state.");
            }
        }

        /// <summary>
        /// Debug-level event 16, carrying the number of booting devices; a count of zero is logged
        /// like any other.
        /// </summary>
        public void ProcessingBootingDevices(int count)
        {
            if (this.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Debug))
            {
                this.Logger.Log(Microsoft.Extensions.Logging.LogLevel.Debug, new Microsoft.Extensions.Logging.EventId(16, nameof(ProcessingBootingDevices)), "Processing {0} booting devices.", count);
            }
        }

        /// <summary>
        /// Information-level event 17, marking the start of a device list refresh.
        /// </summary>
        public void RefreshingDeviceList()
        {
            if (this.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Information))
            {
                this.Logger.Log(Microsoft.Extensions.Logging.LogLevel.Information, new Microsoft.Extensions.Logging.EventId(17, nameof(RefreshingDeviceList)), "Refreshing the device list.");
            }
        }

        /// <summary>
        /// Information-level event 18, giving how many adb devices were found.
        /// </summary>
        public void FoundDevices(int count)
        {
            if (this.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Information))
            {
                this.Logger.Log(Microsoft.Extensions.Logging.LogLevel.Information, new Microsoft.Extensions.Logging.EventId(18, nameof(FoundDevices)), "Found {0} adb devices.", count);
            }
        }

        /// <summary>
        /// Event 19 is logged at Information level rather than Error, so it appears wherever
        /// Information messages do.
        /// </summary>
        public void RefreshDeviceFailed(string message)
        {
            if (this.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Information))
            {
                this.Logger.Log(Microsoft.Extensions.Logging.LogLevel.Information, new Microsoft.Extensions.Logging.EventId(19, nameof(RefreshDeviceFailed)), "Failed to refresh the Android device list. {0}.", message);
            }
        }

        /// <summary>
        /// Event 20. The new and old device counts fill {0} and {1} in that order.
        /// </summary>
        public void FoundNewAndOldDevices(int newDevices, int oldDevices)
        {
            if (this.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Information))
            {
                this.Logger.Log(Microsoft.Extensions.Logging.LogLevel.Information, new Microsoft.Extensions.Logging.EventId(20, nameof(FoundNewAndOldDevices)), "Found {0} new and {1} old devices", newDevices, oldDevices);
            }
        }

        /// <summary>
        /// Events 21 to 24 each take a device serial and log it at Information level with a fixed
        /// message.
        /// </summary>
        public void GettingDeviceProperties(string serial)
        {
            if (this.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Information))
            {
                this.Logger.Log(Microsoft.Extensions.Logging.LogLevel.Information, new Microsoft.Extensions.Logging.EventId(21, nameof(GettingDeviceProperties)), "Getting the properties for device {0}", serial);
            }
        }

        /// <summary>
        /// Event 22, logged per serial when its state is queried.
        /// </summary>
        public void GettingDeviceState(string serial)
        {
            if (this.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Information))
            {
                this.Logger.Log(Microsoft.Extensions.Logging.LogLevel.Information, new Microsoft.Extensions.Logging.EventId(22, nameof(GettingDeviceState)), "Getting the device state for device {0}", serial);
            }
        }

        /// <summary>
        /// Event 23, logged per serial when its online properties are fetched.
        /// </summary>
        public void GettingOnlineProperties(string serial)
        {
            if (this.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Information))
            {
                this.Logger.Log(Microsoft.Extensions.Logging.LogLevel.Information, new Microsoft.Extensions.Logging.EventId(23, nameof(GettingOnlineProperties)), "Getting the online properties for device {0}", serial);
            }
        }

        /// <summary>
        /// Event 24, logged per serial as it is added.
        /// </summary>
        public void AddingDevice(string serial)
        {
            if (this.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Information))
            {
                this.Logger.Log(Microsoft.Extensions.Logging.LogLevel.Information, new Microsoft.Extensions.Logging.EventId(24, nameof(AddingDevice)), "Adding the device {0}", serial);
            }
        }

        /// <summary>
        /// Returns false when no logger is set. The &amp;&amp; short-circuit keeps Logger.IsEnabled
        /// from running on a null Logger, so every event method can be called before Logger is
        /// assigned without throwing.
        /// </summary>
        private bool IsEnabled(Microsoft.Extensions.Logging.LogLevel level) =>
            Logger != null && Logger.IsEnabled(level);
    }
}
