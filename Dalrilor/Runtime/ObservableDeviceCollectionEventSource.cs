/*
 * Writes device-collection add and remove events through an ILogger held on one shared instance.
 * Logger starts unset, so nothing is written until a caller assigns it; each event method checks
 * the level before building the log entry.
 */
using Microsoft.Extensions.Logging;
using System;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Event source for events from the Dalrilor Runtime
    /// </summary>
    internal class ObservableDeviceCollectionEventSource
    {
        /// <summary>
        /// Shared instance; callers assign Logger here rather than creating their own.
        /// </summary>
        public static ObservableDeviceCollectionEventSource Instance { get; private set; } = new ObservableDeviceCollectionEventSource();

        /// <summary>
        /// Gets or sets the <see cref="ILogger"/>.
        /// </summary>
        public ILogger Logger { get; set; }

        public void AddingDevice(Guid providerId, string uniqueId)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                // Event ID 1 marks additions; removals use ID 2, so log filters can tell them
                // apart.
                this.Logger.Log(
                    LogLevel.Information,
                    new EventId(1, "AddingDevice"),
                    "Adding a new device with Provider ID {0} and Unique ID {0} to the device collection.",
                    providerId,
                    uniqueId);
            }
        }

        public void RemovingDevice(Guid providerId, string uniqueId)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(
                    LogLevel.Information,
                    new EventId(2, "RemovingDevice"),
                    "Removing a device with Provider ID {0} and Unique ID {0} from the device collection.",
                    providerId,
                    uniqueId);
            }
        }

        /// <summary>
        /// False while Logger is null, which keeps both event methods from dereferencing it.
        /// </summary>
        private bool IsEnabled(LogLevel level)
        {
            return this.Logger != null && this.Logger.IsEnabled(level);
        }
    }
}
