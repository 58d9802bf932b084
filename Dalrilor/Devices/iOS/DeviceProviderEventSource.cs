/*
 * Turns device-provider events into structured log entries. Each public method checks its level,
 * then writes one fixed message template with its own EventId (1 to 11) to the shared Logger.
 * Callers reach it through the static Instance. Nothing is logged until a host assigns Logger,
 * because IsEnabled returns false while it is null. The extension class in this namespace adapts
 * richer arguments to KillProxyFailed.
 */
using Microsoft.Extensions.Logging;

namespace Dalrilor.Devices.iOS
{
    internal class DeviceProviderEventSource
    {
        /// <summary>
        /// A single process-wide instance created at type initialization; the private setter means
        /// callers can only configure it through Logger, not replace it.
        /// </summary>
        public static DeviceProviderEventSource Instance { get; private set; } = new DeviceProviderEventSource();

        /// <summary>
        /// Null by default, which silences every method below; reads and writes of this property
        /// have no locking around them.
        /// </summary>
        public ILogger Logger { get; set; }

        /// <summary>
        /// Receives the exception already turned into text; the extension overload passes
        /// ex.ToString(), so the entry carries the exception type, message and stack trace.
        /// </summary>
        public void KillProxyFailed(int processId, string exception)
        {
            if (this.IsEnabled(LogLevel.Error))
            {
                this.Logger.Log(LogLevel.Error, new EventId(1, nameof(KillProxyFailed)), "Failed to kill the iproxy process with ID {0}: {1}", processId, exception);
            }
        }

        public void LibraryLoadFailed(string path, string message)
        {
            if (this.IsEnabled(LogLevel.Error))
            {
                this.Logger.Log(LogLevel.Error, new EventId(2, nameof(LibraryLoadFailed)), "Failed to load the required library {0}: {1}", path, message);
            }
        }

        /// <summary>
        /// The only Debug-level event in this class, so libimobiledevice messages stay hidden
        /// unless the logger is enabled for Debug or lower.
        /// </summary>
        public void DebugMessage(string message)
        {
            if (this.IsEnabled(LogLevel.Debug))
            {
                this.Logger.Log(LogLevel.Debug, new EventId(3, nameof(DebugMessage)), "A libimobiledevice log message was received: {0}", message);
            }
        }

        public void KillingProcess(string deviceId, int processId)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                // Placeholders bind by order of appearance, not by number. The arguments must stay
                // in the order processId, deviceId because the text names the PID
                // first.
                this.Logger.Log(LogLevel.Information, new EventId(4, nameof(KillingProcess)), "Killing process with PID {1} on device {0}", processId, deviceId);
            }
        }

        public void KilledProcess(string deviceId, int processId)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                // Uses the same argument order as KillingProcess: the first placeholder in the
                // text, {1}, takes processId.
                this.Logger.Log(LogLevel.Information, new EventId(5, nameof(KilledProcess)), "Killed process with PID {1} on device {0}", processId, deviceId);
            }
        }

        public void KillProcessFailed(string deviceId, int processId, string message)
        {
            if (this.IsEnabled(LogLevel.Error))
            {
                // With deviceId "A", processId 42 and message "denied", filling placeholders in
                // order of appearance gives "Failed to kill process with PID 42 on device A:
                // denied".
                this.Logger.Log(LogLevel.Error, new EventId(6, nameof(KillProcessFailed)), "Failed to kill process with PID {1} on device {0}: {2}", processId, deviceId, message);
            }
        }

        public void RefreshingDeviceList()
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(7, nameof(RefreshingDeviceList)), "Refreshing the iOS device list.");
            }
        }

        public void FoundDevices(int count)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                // The count is written as given; zero still produces "Found 0 iOS devices."
                this.Logger.Log(LogLevel.Information, new EventId(8, nameof(FoundDevices)), "Found {0} iOS devices.", count);
            }
        }

        public void AddingDevice(string serial)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(9, nameof(AddingDevice)), "Adding the iOS device {0}", serial);
            }
        }

        public void FoundNewAndOldDevices(int newDevices, int oldDevices)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                // Here the placeholders appear in numeric order, so newDevices fills {0} and
                // oldDevices fills {1}.
                this.Logger.Log(LogLevel.Information, new EventId(10, nameof(FoundNewAndOldDevices)), "Found {0} new and {1} old iOS devices", newDevices, oldDevices);
            }
        }

        public void RemovingDevice(string serial)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(11, nameof(RemovingDevice)), "Removing the iOS device {0}", serial);
            }
        }

        private bool IsEnabled(LogLevel level)
        {
            // Testing Logger for null first short-circuits the call, so no NullReferenceException
            // occurs; every public method relies on this guard before touching Logger.
            return this.Logger != null && this.Logger.IsEnabled(level);
        }
    }
}
