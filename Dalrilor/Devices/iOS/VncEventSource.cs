/*
 * Logs failed remote input events at Error level through an optional ILogger held on a shared
 * static instance; nothing is written while Logger is null or Error is disabled.
 */
using Microsoft.Extensions.Logging;

namespace Dalrilor.Devices.iOS
{
    internal class VncEventSource
    {
        public static VncEventSource Instance { get; private set; } = new VncEventSource();

        public ILogger Logger
        {
            get;
            set;
        }

        public void KeyEventFailed(string serialNumber, string message)
        {
            if (this.IsEnabled(LogLevel.Error))
            {
                // Each entry records the device serial number and the failure message, with event
                // id 1 here and 2 in TouchEventFailed.
                this.Logger.Log(LogLevel.Error, new EventId(1, nameof(KeyEventFailed)), "The RemoteController failed to process a touch event on device '{0}': {1}", serialNumber, message);
            }
        }

        public void TouchEventFailed(string serialNumber, string message)
        {
            if (this.IsEnabled(LogLevel.Error))
            {
                this.Logger.Log(LogLevel.Error, new EventId(2, nameof(TouchEventFailed)), "The RemoteKeyboard failed to process a key event on device '{0}': {1}", serialNumber, message);
            }
        }

        private bool IsEnabled(LogLevel level)
        {
            return this.Logger != null && this.Logger.IsEnabled(level);
        }
    }
}
