using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dalrilor.Primitives;
using SharpAdbClient;
using SharpAdbClient.Logs;

namespace Dalrilor.Devices.Android
{
    /// <summary>
    /// An implementation of the <see cref="IDeviceLogClient"/> that retrieves
    /// a live stream of data from the device's log registration service.
    /// </summary>
    internal class LogCatClient : IDeviceLogClient
    {
        /// <summary>
        /// The <see cref="DeviceData"/> that specifies from which device
        /// to retrieve log messages.
        /// </summary>
        private readonly DeviceData device;

        /// <summary>
        /// A token that allows the live retrieval of log messages to be cancelled.
        /// </summary>
        private readonly CancellationTokenSource cts;

        /// <summary>
        /// A <see cref="AdbClient"/> which can communicate with the ADB daemon.
        /// </summary>
        private readonly IAdbClient adb;

        /// <summary>
        /// A <see cref="ManualResetEvent"/> which signals the end of the live log message reception task.
        /// </summary>
        private ManualResetEvent taskEnded; 

        /// <summary>
        /// Initializes a new instance of the <see cref="LogCatClient"/> class.
        /// </summary>
        /// <param name="adb">
        /// A <see cref="IAdbClient"/> which can communicate with the ADB daemon.
        /// </param>
        /// <param name="device">
        /// The device from which to retrieve log messages.
        /// </param>
        public LogCatClient(IAdbClient adb, DeviceData device)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            if (adb == null)
            {
                throw new ArgumentNullException(nameof(adb));
            }

            this.adb = adb;
            this.device = device;
            this.cts = new CancellationTokenSource();
            // The token and the event must exist before ProcessLogMessages starts, because it uses
            // both. The task is not awaited: the constructor returns once the first await yields,
            // and completion is signalled only through taskEnded.
            this.taskEnded = new ManualResetEvent(false);
            this.ProcessLogMessages();
        }

        /// <summary>
        /// An event that is raised when a new log message is received.
        /// </summary>
        public event EventHandler<string> MessageReceived;

        /// <inheritdoc/>
        public void Dispose()
        {
            // Cancel first so the log stream stops, then wait at most 5 seconds for taskEnded. The
            // wait result is ignored, so Dispose returns after a timeout too.
            this.cts.Cancel();
            this.taskEnded.WaitOne(TimeSpan.FromSeconds(5));
        }

        /// <summary>
        /// Raises the <see cref="MessageReceived"/> event.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="message">The log message.</param>
        protected void OnMessageReceived(object sender, string message)
        {
            // The ?. operator reads the delegate once, so a handler removed between the check and
            // the call cannot cause a null invocation.
            MessageReceived?.Invoke(sender, message);
        }

        /// <summary>
        /// Retrieves live log messages from the device.
        /// </summary>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        protected async Task ProcessLogMessages()
        {
            try
            {
                // Only the System log buffer is read. Each entry is converted with ToString and
                // raised on the thread the log service calls back on. ConfigureAwait(false) keeps
                // the continuation off the caller's context.
                await this.adb.RunLogServiceAsync(this.device, message => OnMessageReceived(this, message.ToString()), this.cts.Token, LogId.System).ConfigureAwait(false);
            }
            finally
            {
                // Set in finally, so Dispose is released whether the stream ends by cancellation,
                // completion or an exception.
                this.taskEnded.Set();
            }
        }
    }
}
