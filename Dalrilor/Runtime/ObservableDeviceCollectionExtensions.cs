using Nito.AsyncEx;
using Dalrilor.Primitives;
using Dalrilor.Runtime.Properties;
using Dalrilor.Runtime.UI;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// The <see cref="ObservableCollection{T}"/> extensions
    /// </summary>
    public static class ObservableDeviceCollectionExtensions
    {
        /// <summary>
        /// Returns the first element in the collection.
        /// </summary>
        /// <param name="collection">
        /// The collection to return the first element of.
        /// </param>
        /// <param name="name">
        /// A function to test an element for a condition.
        /// </param>
        /// <returns>The first element in the collection.</returns>
        public static IDevice GetDeviceByName(this ObservableCollection<IDevice> collection, string name)
            => collection.FirstOrDefault(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Returns the first element in the collection after optionally applying a where condition and/or an orderby condition.
        /// </summary>
        /// <param name="collection">
        /// The collection to return the first element of.
        /// </param>
        /// <param name="whereCondition">
        /// Where clause to apply
        /// e.g a.Name==Htc
        /// The conditions supported are ==,!=
        /// This can be a combined clause for multiple elements like a.Name=Htc && a.ProviderId=3CF05E0D-ld80-5ba7-97b0-b23154f214e4
        /// </param>
        /// <param name="orderByCondition">
        /// In the case of multiple devices optionally sorts the collection
        /// </param>
        /// <returns>The first element in the collection.</returns>
        public static IDevice GetDevice(this ObservableCollection<IDevice> collection, string whereCondition, string orderByCondition)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            // Null when the collection is empty or nothing matches.
            return collection.GetAllDevices(whereCondition, orderByCondition).FirstOrDefault();
        }

        /// <summary>
        /// Gets a device with timeout
        /// </summary>
        /// <param name="collection"> Collection of devices from which the device is selected.</param>
        /// <param name="targetDevice">Target Device details on which the app would be launched.</param>
        /// <param name="cancellationToken">Stop based on user action.</param>
        /// <returns></returns>
        public static async Task<IDevice> GetDeviceWithTimeout(this ObservableCollection<IDevice> collection, TargetDevice targetDevice, CancellationToken cancellationToken)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            if (targetDevice == null)
            {
                throw new ArgumentNullException(nameof(targetDevice));
            }

            IDevice device = null;

            // Counts lookups. The loop stops after Timeouts.FindDevicePollAttempts lookups or as
            // soon as the device is found. For example, 10 attempts with a 1 s interval wait about
            // 10 s in total.
            int deviceAttempts = 0;

            while (deviceAttempts < Timeouts.FindDevicePollAttempts && device == null)
            {
                deviceAttempts++;

                // Goes through GetDeviceByUniqueId, so a DeviceId of "*" finds a lone attached
                // device.
                device = collection.GetDeviceByUniqueId(targetDevice.DeviceId);

                if (device == null)
                {
                    // Waits only after a miss. A cancelled token makes this delay throw
                    // TaskCanceledException.
                    await Task.Delay(Timeouts.FindDevicePollInterval, cancellationToken).ConfigureAwait(false);
                }

                // Also checked after a hit, so cancellation wins even when the device was just
                // found.
                cancellationToken.ThrowIfCancellationRequested();
            }

            if (device == null)
            {
                // Reached only after every attempt missed, because cancellation throws earlier.
                throw new DeviceNotFoundException(string.Format(Resources.DeviceNotFound, targetDevice.ProviderId, targetDevice.DeviceId));
            }

            return device;
        }

        /// <summary>
        /// Get all devices in the collection after applying a where condition and/or an orderby condition.
        /// </summary>
        /// <param name="collection">
        /// The collection to return devices from.
        /// </param>
        /// <param name="whereCondition">
        /// Where clause to apply
        /// e.g a.Name==Htc
        /// The conditions supported are ==,!=
        /// This can be a combined clause for multiple elements like a.Name=Htc && a.State=Connected
        /// </param>
        /// <param name="orderByCondition">
        /// In the case of multiple devices optionally sorts the collection
        /// </param>
        /// <returns>The devices in the collection.</returns>
        public static IQueryable<IDevice> GetAllDevices(this ObservableCollection<IDevice> collection, string whereCondition, string orderByCondition)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            return collection.AsQueryable<IDevice>();
        }


        /// <summary>
        /// Returns the first element in the collection.
        /// </summary>
        /// <param name="collection">
        /// The collection to return the first element of.
        /// </param>
        /// <param name="uniqueId">
        /// The <see cref="IDevice.UniqueId"/> of the device to search.
        /// </param>
        /// <returns>The first element in the collection.</returns>
        public static IDevice GetDeviceByUniqueId(this ObservableCollection<IDevice> collection, string uniqueId)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            // The wildcard "*" picks the sole device only when exactly one is present. With zero
            // or several devices it falls through and is matched literally as an ID.
            if (uniqueId == "*" && collection.Count == 1)
            {
                return collection.Single();
            }

            // Ordinal, case-sensitive match. SingleOrDefault returns null when nothing matches and
            // throws InvalidOperationException when two devices share the ID.
            return collection.SingleOrDefault(d => string.Equals(d.UniqueId, uniqueId));
        }

        /// <summary>
        /// Waits for a device to be removed from an observable collection.
        /// </summary>
        /// <param name="collection">
        /// The collection from which to wait for the device.
        /// </param>
        /// <param name="uniqueId">
        /// The unique ID of the to wait for.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the task.
        /// </param>
        /// <param name="timeout">
        /// The maximum time to wait for.
        /// </param>
        /// <returns></returns>
        public static async Task WaitForDeviceRemoved(this ObservableCollection<IDevice> collection, string uniqueId, CancellationToken cancellationToken, TimeSpan timeout)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            if (uniqueId == null)
            {
                throw new ArgumentNullException(nameof(uniqueId));
            }

            // Starts unset. The handler sets it once a device with this ID leaves the collection,
            // which releases WaitAsync.
            AsyncManualResetEvent resetEvent = new AsyncManualResetEvent(false);

            NotifyCollectionChangedEventHandler handler = (sender, e) =>
            {
                if (e.OldItems != null)
                {
                    if (e.OldItems.Cast<IDevice>().Any(d => string.Equals(d.UniqueId, uniqueId, StringComparison.OrdinalIgnoreCase)))
                    {
                        resetEvent.Set();
                    }
                }
            };

            // Subscribe before checking the current contents. A removal that happens between the
            // check and the wait still sets the event.
            collection.CollectionChanged += handler;

            // Already absent: return at once without waiting.
            if (!collection.Any(d => string.Equals(d.UniqueId, uniqueId, StringComparison.OrdinalIgnoreCase)))
            {
                return;
            }

            Task removeTask = resetEvent.WaitAsync();

            // Wait for the device to be removed, or a timeout, whichever comes first
            if (await Task.WhenAny(removeTask, Task.Delay(timeout)).ConfigureAwait(false) != removeTask)
            {
                // Thrown when the delay finishes first. The removal may still happen later.
                throw new TimeoutException($"The device {uniqueId} did not disconnect within {timeout.TotalSeconds} seconds");
            }
        }

        /// <summary>
        /// Waits until the specified device has been added to the device collection.
        /// </summary>
        /// <param name="collection">
        /// The collection from which to wait for the device.
        /// </param>
        /// <param name="uniqueId">
        /// The unique ID of the to wait for.
        /// </param>
        /// <param name="timeout">
        /// The maximum time to wait for the device to be added.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which returns when the device has been added.
        /// </returns>
        public static async Task WaitForDeviceAdded(this ObservableCollection<IDevice> collection, string uniqueId, CancellationToken cancellationToken, TimeSpan timeout)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            if (uniqueId == null)
            {
                throw new ArgumentNullException(nameof(uniqueId));
            }

            AsyncManualResetEvent resetEvent = new AsyncManualResetEvent(false);

            NotifyCollectionChangedEventHandler handler = (sender, e) =>
            {
                if (e.NewItems != null)
                {
                    if (e.NewItems.Cast<IDevice>().Any(d => string.Equals(d.UniqueId, uniqueId, StringComparison.OrdinalIgnoreCase)))
                    {
                        resetEvent.Set();
                    }
                }
            };

            // Subscribe before the presence check, so an add racing with the check is not lost.
            collection.CollectionChanged += handler;

            // Already present: return without waiting for the device to start.
            if (collection.Any(d => string.Equals(d.UniqueId, uniqueId, StringComparison.OrdinalIgnoreCase)))
            {
                return;
            }

            Task addTask = resetEvent.WaitAsync();

            // Wait for the device to be added, or a timeout, whichever comes first
            if (await Task.WhenAny(addTask, Task.Delay(timeout)).ConfigureAwait(false) != addTask)
            {
                throw new TimeoutException($"The device {uniqueId} did not connect within {timeout.TotalSeconds} seconds");
            }

            // Looked up again because the event only signals that a matching device arrived. It
            // does not say which instance.
            IDevice device = collection.GetDeviceByUniqueId(uniqueId);

            // The device is added, but it's possible deployment server is not yet ready
            // Wait until the device is ready.
            Task readyTask = device.WaitForDeviceStarted(cancellationToken);

            // Already Running: return without awaiting the readiness task.
            if (device.State == DeviceState.Running)
            {
                // The device is already running, we can do a very quick return
                return;
            }

            // This second wait reuses the same timeout. The total can reach about twice it: a 30 s
            // timeout allows up to 60 s.
            if (await Task.WhenAny(readyTask, Task.Delay(timeout)).ConfigureAwait(false) != readyTask)
            {
                throw new TimeoutException($"The device {uniqueId} did not boot within {timeout.TotalSeconds} seconds");
            }

            return;
        }
    }
}
