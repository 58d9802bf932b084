/*
 * Adapts a RunningProcess and an Exception to the event source's primitive-typed KillProxyFailed.
 */
using Dalrilor.Common;
using System;

namespace Dalrilor.Devices.iOS
{
    internal static class DeviceProviderEventSourceExtensions
    {
        /// <summary>
        /// A null event source throws, but a null process or exception skips logging silently
        /// rather than writing a partial entry.
        /// </summary>
        public static void KillProxyFailed(this DeviceProviderEventSource eventSource, RunningProcess process, Exception ex)
        {
            if (eventSource == null)
            {
                throw new ArgumentNullException(nameof(eventSource));
            }

            if (process != null && ex != null)
            {
                eventSource.KillProxyFailed(process.ProcessId, ex.ToString());
            }
        }
    }
}
