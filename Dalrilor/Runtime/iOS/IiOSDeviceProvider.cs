using Newtonsoft.Json;

using Dalrilor.Common;
using Dalrilor.Primitives;
using Dalrilor.Runtime.WebKit;

using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Dalrilor.iOS;

namespace Dalrilor.Runtime.iOS
{
    /// <summary>
    /// Provides the Dalrilor implementation for interacting with iOS devices.
    /// </summary>
    public interface IiOSDeviceProvider : IDeviceProvider
    {
        /// <summary>
        /// Get the crash file from the device for the given application.
        /// </summary>
        /// <param name="device">
        /// The <see cref="IDevice"/> to read are crash report from.
        /// </param>
        /// <param name="app">
        /// The <see cref="IDeployedApp"/> whose crash files should be returned.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that allows the user to cancel the operation.
        /// </param>
        /// <returns>
        /// The crash details associated with the device and the application.
        /// </returns>
        Task<CrashReportDetails> GetCrashReport(IDevice device, IDeployedApp app, CancellationToken cancellationToken);

        /// <summary>
        /// Clicks the alert button with the specified button identifier.
        /// </summary>
        /// <param name="device">The device that contains the alert.</param>
        /// <param name="button">The unique identifier of the button.</param>
        Task ClickAlertButton(IDevice device, string button, CancellationToken cancellationToken);

        /// <summary>
        /// Gets the text of the alert.
        /// </summary>
        /// <param name="device">The device that contains the alert.</param>
        /// <returns>Returns a string containing the text of the alert. Returns null if there is no alert.</returns>
        Task<string> GetAlertText(IDevice device, CancellationToken cancellationToken);

        /// <summary>
        /// Gets an active alert's buttons
        /// </summary>
        Task<IEnumerable<string>> GetAlertButtons(IDevice device, CancellationToken cancellationToken);

        /// <summary>
        /// Reconnects to the app running as processId.
        /// </summary>
        void ReconnectApp(IDevice device, int processId);

        /// <summary>
        /// index selects which browser debugging target to open.
        /// </summary>
        IDebuggerSession GetBrowserDebugger(IDevice device, int index);

        /// <summary>
        /// Starts an application.
        /// </summary>
        /// <param name="bundleIdentifier">
        /// The bundle identifier of the application that should be started.
        /// For example <c>com.dalrilor.playground</c> or <c>com.mycompany.myapp</c>.
        /// </param>
        /// <param name="arguments">
        /// An array of string arguments that are passed to the app as launch parameters.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that allows the user to cancel the task.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which returns the process ID of the launched application.
        /// </returns>
        Task<int> StartApp(IDevice device, string bundleIdentifier, IEnumerable<string> arguments, CancellationToken cancellationToken);

        /// <summary>
        /// Launches the WebDriverAgent application on the device, and ensure it's ready to accept connections.
        /// </summary>
        /// <param name="device">The device on which to launch the WebDriverAgent application.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> that allows the user to cancel the operation.</param>
        /// <returns>If successful, a <see cref="Task"/> which returns the URI for the launched WebDriverAgent application.</returns>
        Task<EndPoint> LaunchWebDriverAgent(IDevice device, CancellationToken cancellationToken);

        /// <summary>
        /// Kills a running WebDriverAgent process on the device
        /// </summary>
        /// <param name="device">The device on which the WebDriverAgent application is running.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> that allows the user to cancel the operation.</param>
        /// <returns>A <see cref="Task"/>that returns when the process has been killed.</returns>
        Task KillWebDriverAgent(IDevice device, CancellationToken cancellationToken);

        /// <summary>
        /// Lists the processes that are running on a device.
        /// </summary>
        /// <param name="cancellationToken">
        /// An object that allows the asynchronous task to be cancelled.
        /// </param>
        /// <returns>
        /// A collection of running processes.
        /// </returns>
        Task<IEnumerable<RunningProcess>> ListProcessesAsync(IDevice device, CancellationToken cancellationToken);
    }
}
