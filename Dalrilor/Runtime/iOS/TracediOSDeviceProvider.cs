using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Dalrilor.Common;
using Dalrilor.Common.Logging;
using Dalrilor.Primitives;
using Dalrilor.Runtime.WebKit;

namespace Dalrilor.Runtime.iOS
{
    /// <summary>
    /// Provides an implementation of <see cref="IiOSDeviceProvider"/> that logs calls using the <see cref="Tracer"/> class.
    /// </summary>
    [DebuggerStepThrough]
    internal class TracediOSDeviceProvider : TracedDeviceProvider, IiOSDeviceProvider
    {
        private IiOSDeviceProvider inner;

        /// <summary>
        /// Initializes a new instance of the <see cref="TracediOSDeviceProvider"/> class.
        /// </summary>
        /// <param name="inner">The inner object to wrap.</param>
        public TracediOSDeviceProvider(IiOSDeviceProvider inner) 
            : base(inner)
        {
            if (inner == null)
            {
                throw new System.ArgumentNullException(nameof(inner));
            }

            this.inner = inner;
        }

        /// <summary>
        /// Clicks an alert button on iOS devices.
        /// </summary>
        /// <param name="device">The device on which to click an alert button.</param>
        /// <param name="button">The button to click.</param>
        /// <param name="cancellationToken">A token that can be used to cancel the operation.</param>
        public Task ClickAlertButton(IDevice device, string button, CancellationToken cancellationToken)
        {
            // The tracer covers only the synchronous call that returns the task; the task is
            // returned unawaited, so the asynchronous work finishes after the trace scope ends.
            using (new Tracer(this.inner.GetType(), nameof(ClickAlertButton)))
            {
                return this.inner.ClickAlertButton(device, button, cancellationToken);
            }
        }

        /// <summary>
        ///  Gets the alert buttons on iOS devices.
        /// </summary>
        /// <param name="device">The device on which to read the alert buttons.</param>
        /// <param name="cancellationToken">A token that can be used to cancel the operation.</param>
        public Task<IEnumerable<string>> GetAlertButtons(IDevice device, CancellationToken cancellationToken)
        {
            // As with ClickAlertButton, the returned task is not awaited, so the trace scope ends
            // before the work does.
            using (new Tracer(this.inner.GetType(), nameof(GetAlertButtons)))
            {
                return this.inner.GetAlertButtons(device, cancellationToken);
            }
        }

        /// <summary>
        /// Gets the text of alert on iOS devices.
        /// </summary>
        /// <param name="device">The device on which to read the alert text.</param>
        /// <param name="cancellationToken">A token that can be used to cancel the operation.</param>
        public Task<string> GetAlertText(IDevice device, CancellationToken cancellationToken)
        {
            // As with ClickAlertButton, the returned task is not awaited, so the trace scope ends
            // before the work does.
            using (new Tracer(this.inner.GetType(), nameof(GetAlertText)))
            {
                return this.inner.GetAlertText(device, cancellationToken);
            }
        }

        /// <summary>
        /// Gets the <see cref="IDebuggerSession"/> for the <c>index</c>-th web view in an iOS application.
        /// </summary>
        /// <param name="device">The device on which an application is running.</param>
        /// <param name="index">The index of the web view for which to get a <see cref="IDebuggerSession"/>.</param>
        /// <returns>
        /// A <see cref="IDebuggerSession"/> object that can be used to interact with an iOS web view.
        /// </returns>
        public IDebuggerSession GetBrowserDebugger(IDevice device, int index)
        {
            using (new Tracer(this.inner.GetType(), nameof(GetBrowserDebugger)))
            {
                return this.inner.GetBrowserDebugger(device, index);
            }
        }

        /// <summary>
        /// Gets the crash report of an iOS application running on a device.
        /// </summary>
        /// <param name="device">The device on which the iOS application that crashed was running.</param>
        /// <param name="app">The iOS application that crashed.</param>
        /// <param name="cancellationToken">A token that can be used to cancel the operation.</param>
        /// <returns>
        /// A <see cref="CrashReportDetails"/> object.
        /// </returns>
        public async Task<CrashReportDetails> GetCrashReport(IDevice device, IDeployedApp app, CancellationToken cancellationToken)
        {
            // Awaiting inside the using keeps the trace scope open until the crash report has been
            // fetched; ConfigureAwait(false) avoids going back to the caller's context.
            using (new Tracer(this.inner.GetType(), nameof(GetCrashReport)))
            {
                return await this.inner.GetCrashReport(device, app, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Kills the WebDriverAgent process on an iOS device.
        /// </summary>
        /// <param name="device">The device on which to kill the WebDriverAgent process.</param>
        /// <param name="cancellationToken">A token that can be used to cancel the operation.</param>
        public async Task KillWebDriverAgent(IDevice device, CancellationToken cancellationToken)
        {
            // The await keeps the trace open for the whole kill operation, unlike the alert
            // methods.
            using (new Tracer(this.inner.GetType(), nameof(KillWebDriverAgent)))
            {
                await this.inner.KillWebDriverAgent(device, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Launches the WebDriverAgent on an iOS device.
        /// </summary>
        /// <param name="device">The device on which the WebDriverAgent should be started.</param>
        /// <param name="cancellationToken">A token that can be used to cancel the operation.</param>
        public async Task<EndPoint> LaunchWebDriverAgent(IDevice device, CancellationToken cancellationToken)
        {
            using (new Tracer(this.inner.GetType(), nameof(LaunchWebDriverAgent)))
            {
                return await this.inner.LaunchWebDriverAgent(device, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Gets a list of all processes that are currently running on an iOS device.
        /// </summary>
        /// <param name="device">The device whose processes should be enumerated.</param>
        /// <param name="cancellationToken">A token that can be used to cancel the operation.</param>
        /// <returns>
        /// A list of all processes that are currently running on the <paramref name="device"/>.
        /// </returns>
        public async Task<IEnumerable<RunningProcess>> ListProcessesAsync(IDevice device, CancellationToken cancellationToken)
        {
            using (new Tracer(this.inner.GetType(), nameof(ListProcessesAsync)))
            {
                return await this.inner.ListProcessesAsync(device, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Reconnects an application to the debug proxy.
        /// </summary>
        /// <param name="device">The device on which the iOS application is running.</param>
        /// <param name="processId">The ID of the application for which to restart the debug proxy.</param>
        public void ReconnectApp(IDevice device, int processId)
        {
            using (new Tracer(this.inner.GetType(), nameof(ReconnectApp)))
            {
                this.inner.ReconnectApp(device, processId);
            }
        }

        /// <summary>
        /// Starts an iOS application on a device.
        /// </summary>
        /// <param name="device">The device on which the iOS application should be started.</param>
        /// <param name="bundleIdentifier">The bundle identifier of the application to start.</param>
        /// <param name="arguments">The arguments to pass to the application.</param>
        /// <param name="cancellationToken">A token that can be used to cancel the operation.</param>
        /// <returns>
        /// The process ID of the started application.
        /// </returns>
        public async Task<int> StartApp(IDevice device, string bundleIdentifier, IEnumerable<string> arguments, CancellationToken cancellationToken)
        {
            // The trace scope covers the whole launch, up to the moment the process id is
            // returned.
            using (new Tracer(this.inner.GetType(), nameof(StartApp)))
            {
                return await this.inner.StartApp(device, bundleIdentifier, arguments, cancellationToken).ConfigureAwait(false);
            }
        }

    }
}
