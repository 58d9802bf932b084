/*
 * Turns a device's PropertyChanged notifications into a Task that completes when the device
 * reaches a target state. The start and stop helpers supply the expected transitional and final
 * states and the exception to raise, then share one waiting routine.
 */
using Dalrilor.Primitives;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Runtime
{
    public static class DeviceExtensions
    {
        public static Task WaitForDeviceStarted(this IDevice device, CancellationToken token)
        {
            return device.WaitForDeviceState(
                DeviceState.Starting,
                DeviceState.Running,
                () => new DeviceStartException("The device could not be started."),
                token);
        }

        public static Task WaitForDeviceStopped(this IDevice device, CancellationToken token)
        {
            return device.WaitForDeviceState(
                DeviceState.Stopping,
                DeviceState.Stopped,
                () => new Exception("The device could not be stopped."),
                token);
        }

        /// <summary>
        /// Completes only from a PropertyChanged event; the state at call time is not read. Any
        /// property change triggers the check: reaching finalState succeeds, intermediateState
        /// keeps waiting, and any other state faults the task. For example, Starting then Stopped
        /// fails a start wait.
        /// </summary>
        private static Task WaitForDeviceState(this IDevice device, DeviceState intermediateState, DeviceState finalState, Func<Exception> error, CancellationToken token)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            var tcs = new TaskCompletionSource<bool>();
            PropertyChangedEventHandler handler = null;

            handler = (sender, args) =>
            {
                if (device.State == finalState)
                {
                    device.PropertyChanged -= handler;
                    tcs.TrySetResult(true);
                    return;
                }

                if (device.State != intermediateState)
                {
                    device.PropertyChanged -= handler;
                    tcs.TrySetException(error());
                }
            };

            device.PropertyChanged += handler;
            // Cancellation marks the task cancelled; the Try calls in the handler then have no
            // effect if a state event arrives afterwards.
            token.Register(() => tcs.TrySetCanceled());

            return tcs.Task;
        }
    }
}
