/*
 * Writes two device lifecycle events to an optional ILogger through one shared instance: a state
 * change, and a stop after an application failed to run. Each message is formatted and written
 * only when a logger is set and enabled for that level.
 */
using Microsoft.Extensions.Logging;
using Dalrilor.Primitives;
using System;

namespace Dalrilor.Runtime
{
    internal class DeviceEventSource
    {
        public static DeviceEventSource Instance { get; private set; } = new DeviceEventSource();

        public ILogger Logger { get; set; }

        public void StateChanging(Guid deviceProvider, string uniqueId, string name, DeviceState oldState, DeviceState newState)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(1, nameof(this.StateChanging)), "Device Provider {0}, Id {1}, Name {2}: Changing state from {3} to {4}", deviceProvider, uniqueId, name, oldState, newState);
            }
        }

        public void StopAfterApplicationRunFail(string uniqueId, string applicationPath)
        {
            if (this.IsEnabled(LogLevel.Error))
            {
                this.Logger.Log(LogLevel.Error, new EventId(2, nameof(this.StopAfterApplicationRunFail)), "Device {0} will be stopped because the application {1} did not run", uniqueId, applicationPath);
            }
        }

        private bool IsEnabled(LogLevel level)
        {
            // A null Logger, the initial value, turns every event into a no-op.
            return this.Logger != null && this.Logger.IsEnabled(level);
        }
    }
}
