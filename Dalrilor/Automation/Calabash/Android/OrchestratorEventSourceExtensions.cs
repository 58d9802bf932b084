/*
 * Adapts richer arguments (an EndPoint, an IDevice, an Exception) to the string-based
 * OrchestratorEventSource methods by calling ToString on each.
 */
using Dalrilor.Primitives;
using Dalrilor.Runtime;
using System;
using System.Net;

namespace Dalrilor.Automation.Calabash.Android
{
    internal static class OrchestratorEventSourceExtensions
    {
        public static void EndPointRegistered(this OrchestratorEventSource eventSource, EndPointType endPointType, EndPoint endPoint)
        {
            // The null-conditional passes null onward instead of throwing when no end point is
            // given.
            eventSource.EndPointRegistered(endPointType, endPoint?.ToString());
        }

        public static void KillingSelendroid(this OrchestratorEventSource eventSource, IDevice device)
        {
            eventSource.KillingSelendroid(device?.ToString());
        }

        public static void KilledSelendroid(this OrchestratorEventSource eventSource, IDevice device)
        {
            eventSource.KilledSelendroid(device?.ToString());
        }

        public static void KillingSelendroidFailed(this OrchestratorEventSource eventSource, IDevice device, Exception exception)
        {
            // Exception.ToString includes the type, message and stack trace, so the log gets more
            // than Message.
            eventSource.KillingSelendroidFailed(device?.ToString(), exception?.ToString());
        }
    }
}
