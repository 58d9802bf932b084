using System;
using Dalrilor.Primitives;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Provides a number of extension methods for <see cref="AutomationOrchestratorEventSource"/>
    /// </summary>
    public static class AutomationOrchestratorEventSourceExtensions
    {
        /// <summary>
        /// Logs a <see cref="AutomationOrchestratorEventSource"/> event which indicates
        /// that the Dalrilor Runtime is ready to communicate with a device.
        /// </summary>
        /// <param name="eventSource">
        /// The <see cref="AutomationOrchestratorEventSource"/> to log the event into.
        /// </param>
        /// <param name="device">
        /// The device which should be automated
        /// </param>
        public static void NativeTestServerReady(this AutomationOrchestratorEventSource eventSource, IDevice device)
        {
            if (eventSource == null)
            {
                throw new ArgumentNullException(nameof(eventSource));
            }

            // A null device is logged with a null serial number rather than throwing an exception.
            eventSource.NativeTestServerReady(device?.SerialNumber);
        }
    }
}
