using Claunia.PropertyList;
using Dalrilor.Common.IO;
using Dalrilor.Primitives;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dalrilor.iOS.Instruments.Channels.MobileNotifications;

namespace Dalrilor.Devices.iOS.Instruments
{
    /// <summary>
    /// Represents a instruments channel which sends and receives notifications.
    /// </summary>
    internal class MobileNotificationsChannel : Channel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MobileNotificationsChannel"/> class.
        /// </summary>
        /// <param name="dispatcher">
        /// The dispatcher which can be used to invoke remote methods.
        /// </param>
        /// <param name="channelIndex">
        /// The channel index on which the channel is opened.
        /// </param>
        public MobileNotificationsChannel(IDispatcher dispatcher, int channelIndex)
            : base(dispatcher, channelIndex)
        {
        }

        /// <summary>
        /// Raised when the application state of an application running on the device has changed.
        /// </summary>
        [Experimental]
        public event EventHandler<AppStateChangedEventArgs> AppStateChanged;

        /// <summary>
        /// Enables applicationStateNotifications on the device.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="System.Threading.CancellationToken"/> which can be used to cancel the asynchronous operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public Task SetApplicationStateNotificationsEnabled(System.Threading.CancellationToken cancellationToken)
        {
            // The trailing true is passed as the argument to the selector, which turns the
            // notifications on.
            return this.InvokeAction("setApplicationStateNotificationsEnabled:", cancellationToken, true);
        }

        /// <summary>
        /// Enables memoryNotifications on the device.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="System.Threading.CancellationToken"/> which can be used to cancel the asynchronous operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public Task SetMemoryNotificationsEnabled(System.Threading.CancellationToken cancellationToken)
        {
            return this.InvokeAction("setMemoryNotificationsEnabled:", cancellationToken, true);
        }

        /// <summary>
        /// Waits until an application has been launched and is in the ready state.
        /// </summary>
        /// <param name="pid">The pid of the application for which to wait.</param>
        /// <returns>A <see cref="Task"/> which represents the asynchronous operation.</returns>
        public async Task WaitForAppReady(int pid)
        {
            AsyncManualResetEvent mre = new();

            void handler(object sender, AppStateChangedEventArgs e)
            {
                // Notifications for other processes, or for this pid in any other state, are
                // ignored.
                if (e.State.Pid == pid && e.State.State == (int)AppStates.Ready)
                {
                    mre.Set();
                }
            }

            // Subscribing before awaiting means a ready notification that arrives after this point
            // is not missed; one raised before this line is never seen, so the wait can last
            // forever.
            this.AppStateChanged += handler;

            // There is no timeout or cancellation here; the task completes only when a Ready state
            // for this pid arrives.
            await mre.WaitAsync().ConfigureAwait(false);

            // Detaching keeps the handler and its captured event from being raised again after the
            // wait ends. If the wait never completes, the handler stays attached.
            this.AppStateChanged -= handler;
        }

        /// <inheritdoc/>
        public override void HandleMethodInvokeRequest(object sender, MethodInvokeRequestReceivedEventArgs e)
        {
            // Only application state notifications are handled; every other method name is
            // silently dropped.
            if (e.Name == "applicationStateNotification:")
            {
                this.HandleApplicationStateNotification(e.Arguments);
            }
        }

        /// <summary>
        /// Called when the application state of an application running on an iOS device has changed.
        /// </summary>
        /// <param name="e">
        /// A <see cref="AppStateChangedEventArgs"/> which describes the event arguments.
        /// </param>
        protected void OnAppStateChanged(AppStateChangedEventArgs e)
        {
            // With no subscribers the notification is discarded.
            this.AppStateChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Handles notifications sent by the device which indicate that the device's application state has changed.
        /// </summary>
        /// <param name="arguments">
        /// The notification contents.
        /// </param>
        protected void HandleApplicationStateNotification(IReadOnlyCollection<object> arguments)
        {
            // A notification must carry exactly one argument; a null or differently sized list
            // throws.
            if (arguments == null || arguments.Count != 1)
            {
                throw new ArgumentOutOfRangeException(nameof(arguments));
            }

            // The single argument must be a Dictionary<string, object>; any other type throws
            // InvalidCastException from the cast.
            AppState state = new((Dictionary<string, object>)arguments.Single());

            this.OnAppStateChanged(new AppStateChangedEventArgs(state));
        }
    }
}
