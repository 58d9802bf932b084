using Dalrilor.Primitives;
using System;
using System.Threading;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Provides extension methods for the <see cref="IDevice"/> class.
    /// </summary>
    public static class IDeviceExtensions
    {
        /// <summary>
        /// Waits for the <see cref="IDevice"/> to be in the <see cref="DeviceState"/> for a maximum specified <paramref name="timeOut"/> time.
        /// </summary>
        /// <param name="device">The <see cref="IDevice"/> to wait for.</param>
        /// <param name="state">The <see cref="DeviceState"/> to wait for the <paramref name="device"/> to be in.</param>
        /// <param name="timeOut">The maximum period of time to wait for the <paramref name="device"/> to be in the specified <paramref name="state"/>.</param>
        public static void WaitForState(this IDevice device, DeviceState state, TimeSpan timeOut)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            // The handler is subscribed before the current state is read, so a change that happens
            // between the check and the wait still signals the event instead of being missed.
            AutoResetEvent stateReached = new AutoResetEvent(false);
            EventHandler handler = (object sender, EventArgs e) =>
            {
                var d = sender as IDevice;
                if (d == null)
                {
                    return;
                }

                if (d.State == state)
                {
                    stateReached.Set();
                }
            };

            device.StateChanged += handler;

            if (device.State == state)
            {
                device.StateChanged -= handler;
                return;
            }

            // The result of the wait is ignored, so the method returns the same way whether the
            // state was reached or the timeout ran out; callers must check device.State
            // themselves.
            stateReached.WaitOne(timeOut);

            device.StateChanged -= handler;
        }
    }
}
