/*
 * Adapts SharpAdbClient device objects, exceptions and hash algorithm values to the string
 * overloads on LocalDeviceProviderEventSource, so callers can pass those objects directly. The
 * null-conditional operators turn a null device or exception into a null string, which the string
 * overload then logs.
 */
using SharpAdbClient;
using System;
using System.Collections.Concurrent;
using System.Data.Common;
using System.Timers;
using Dalrilor.Primitives;
using SharpAdbClient.Exceptions;

#nullable disable annotations

namespace Dalrilor.Devices.Android
{
    internal static class LocalDeviceProviderEventSourceExtensions
    {
        /// <summary>
        /// Both values go through ToString. For an exception this gives its type, message and stack
        /// trace, so the full trace reaches the log.
        /// </summary>
        public static void AddDeviceFailed(this LocalDeviceProviderEventSource eventSource, DeviceData device, Exception exception)
        {
            eventSource.AddDeviceFailed(device?.ToString(), exception?.ToString());
        }

        public static void StartingPortForwarding(this LocalDeviceProviderEventSource eventSource, IDevice device, string port)
        {
            // Only the device's serial number is recorded; no other device detail reaches the log.
            eventSource.StartingPortForwarding(device?.SerialNumber, port);
        }

        public static void StartedPortForwarding(this LocalDeviceProviderEventSource eventSource, IDevice device, string devicePort, int localPort)
        {
            eventSource.StartedPortForwarding(device?.SerialNumber, devicePort, localPort);
        }

        public static void RecycledPortForwarding(this LocalDeviceProviderEventSource eventSource, IDevice device, string devicePort, int localPort)
        {
            eventSource.RecycledPortForwarding(device?.SerialNumber, devicePort, localPort);
        }

        public static void MultipleExistingPortForwards(this LocalDeviceProviderEventSource eventSource, IDevice device, string devicePort)
        {
            eventSource.MultipleExistingPortForwards(device?.SerialNumber, devicePort);
        }
        public static void MultipleExistingReversePortForwards(this LocalDeviceProviderEventSource eventSource, IDevice device, string devicePort)
        {
            eventSource.MultipleExistingReversePortForwards(device?.SerialNumber, devicePort);
        }

        public static void HashUtilNotFound(this LocalDeviceProviderEventSource eventSource, IDevice device, Runtime.HashAlgorithm algorithm)
        {
            // The algorithm is logged by its ToString text.
            eventSource.HashUtilNotFound(device?.SerialNumber, algorithm.ToString());
        }
    }
}
