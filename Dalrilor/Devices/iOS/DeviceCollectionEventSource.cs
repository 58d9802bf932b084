/*
 * Logs error events from the iOS device collection when adding, refreshing, removing or disposing
 * a device fails, through one shared instance. Each method writes only when a logger is set and
 * enabled for the error level. Each method uses its own fixed event id from 1 to 5 and passes the
 * device id and the error message as the two format arguments.
 */
using Microsoft.Extensions.Logging;

namespace Dalrilor.Devices.iOS
{
    internal class DeviceCollectionEventSource
    {
        /// <summary>
        /// Starts as null, and until a caller assigns it every method here logs nothing.
        /// </summary>
        public ILogger Logger { get; set; }

        /// <summary>
        /// The device collection logs through this shared instance, so setting its Logger turns on
        /// logging for every caller.
        /// </summary>
        public static DeviceCollectionEventSource Instance { get; private set; } = new DeviceCollectionEventSource();

        /// <summary>
        /// Called when a device-added notification names a device that then cannot be opened.
        /// </summary>
        public void DeviceAddedNotFound(string id, string errorMessage)
        {
            if (this.IsEnabled(LogLevel.Error))
            {
                this.Logger.Log(LogLevel.Error, new EventId(1, "DeviceAddedNotFound"), "The device collection received a notification that the device with ID {0} was added, but this device could not be found. {1}", id, errorMessage);
            }
        }

        public void DeviceAddedFailed(string id, string errorMessage)
        {
            if (this.IsEnabled(LogLevel.Error))
            {
                this.Logger.Log(LogLevel.Error, new EventId(2, "DeviceAddedFailed"), "Could not add a device with ID {0} to the device collection. {1}", id, errorMessage);
            }
        }

        public void DeviceRefreshAddFailed(string id, string errorMessage)
        {
            if (this.IsEnabled(LogLevel.Error))
            {
                this.Logger.Log(LogLevel.Error, new EventId(3, "DeviceRefreshAddFailed"), "The refresh operation failed to add device with id {0} to the device collection. {1}", id, errorMessage);
            }
        }

        public void DeviceRefreshRemoveFailed(string id, string errorMessage)
        {
            if (this.IsEnabled(LogLevel.Error))
            {
                this.Logger.Log(LogLevel.Error, new EventId(4, "DeviceRefreshRemoveFailed"), "The refresh operation failed to remove device with id {0} from the device collection. {1}", id, errorMessage);
            }
        }

        public void DeviceRefreshDisposeFailed(string id, string errorMessage)
        {
            if (this.IsEnabled(LogLevel.Error))
            {
                this.Logger.Log(LogLevel.Error, new EventId(5, "DeviceRefreshDisposeFailed"), "The refresh operation failed to dispose the device with id {0}. {1}", id, errorMessage);
            }
        }

        /// <summary>
        /// The null check comes first, so log calls are skipped instead of failing while no logger
        /// is set.
        /// </summary>
        private bool IsEnabled(LogLevel level) => this.Logger != null && this.Logger.IsEnabled(level);
    }
}
