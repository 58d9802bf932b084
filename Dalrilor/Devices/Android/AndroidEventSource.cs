/*
 * Writes Android device diagnostics through an optional ILogger held by one shared instance. Each
 * method checks the level first, so nothing is written until Logger is assigned and enabled for
 * that level.
 */
using Dalrilor.Common.Android;
using Microsoft.Extensions.Logging;

namespace Dalrilor.Devices.Android
{
    internal class AndroidEventSource
    {
        public static AndroidEventSource Instance { get; private set; } = new AndroidEventSource();

        public ILogger Logger { get; set; }

        public void NetstatOutputIgnored(string line, string error)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                // Each method uses its own fixed event id and name, so log filters can pick out a
                // single kind of event.
                this.Logger.Log(LogLevel.Information, new EventId(1, nameof(NetstatOutputIgnored)), "The text '{0}' was not recognized as valid netstat output. {1}", line, error);
            }
        }

        public void KeyEventFailed(string deviceId, string message)
        {
            if (this.IsEnabled(LogLevel.Error))
            {
                this.Logger.Log(LogLevel.Error, new EventId(5, nameof(KeyEventFailed)), "Failed to process a key event on device {0}: '{0}'", deviceId, message);
            }
        }

        public void AndroidRemoteControllerFailed(string serialNumber, string message)
        {
            if (this.IsEnabled(LogLevel.Error))
            {
                this.Logger.Log(LogLevel.Error, new EventId(16, nameof(AndroidRemoteControllerFailed)), "The AndroidRemoteController failed to process a touch event on device '{0}': {1}", serialNumber, message);
            }
        }

        private bool IsEnabled(LogLevel level)
        {
            // A null Logger counts as disabled, so calls made before a logger is configured are
            // silently dropped.
            return this.Logger != null && this.Logger.IsEnabled(level);
        }
    }
}
