/*
 * Lets callers log device additions and removals from an IDevice, unpacking its provider ID and
 * unique ID into the event source's calls.
 */
using Dalrilor.Primitives;

namespace Dalrilor.Runtime
{
    internal static class ObservableDeviceCollectionEventSourceExtensions
    {
        internal static void AddingDevice(this ObservableDeviceCollectionEventSource eventSource, IDevice device)
        {
            // A null device is ignored and nothing is logged.
            if (device != null)
            {
                eventSource.AddingDevice(device.ProviderId, device.UniqueId);
            }
        }

        internal static void RemovingDevice(this ObservableDeviceCollectionEventSource eventSource, IDevice device)
        {
            if (device != null)
            {
                eventSource.RemovingDevice(device.ProviderId, device.UniqueId);
            }
        }
    }
}
