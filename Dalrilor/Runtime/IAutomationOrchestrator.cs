using Dalrilor.Primitives;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Deploys and runs an application.
    /// </summary>
    public interface IAutomationOrchestrator
    {
        /// <summary>
        /// The identifier of this automation orchestrator.
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// The operating system for which this automation orchestrator orchestrates apps.
        /// </summary>
        MobileOperatingSystem TargetOperatingSystem { get; }

        /// <summary>
        /// Compare with IDeployedApp.TestServerVersion to decide whether a deployed test server is
        /// outdated.
        /// </summary>
        string CurrentTestServerVersionNumber { get; }

        /// <summary>
        /// Prepares an application for device automation.
        /// </summary>
        /// <param name="path">
        /// The path of the file which contains the application.
        /// </param>
        /// <param name="settings">
        /// Setting for application orchestration.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token which can be used to monitor for cancellation requests.
        /// </param>
        /// <returns>
        /// An <see cref="IAutomatableApp"/> which represents the prepared application.
        /// </returns>
        Task<IAutomatableApp> PrepareApp(string path, IOrchestrationSettings settings, CancellationToken cancellationToken);

        /// <summary>
        /// Deploys an automatable application to a device.
        /// </summary>
        /// <param name="device">
        /// The device to which to install the app.
        /// </param>
        /// <param name="app">
        /// The app to install.
        /// </param>
        Task<IDeployedApp> DeployApp(IDevice device, IAutomatableApp app);

        /// <summary>
        /// Deploys an automatable application to a mobile device.
        /// </summary>
        /// <param name="device">
        /// The device on which to install the application.
        /// </param>
        /// <param name="app">
        /// The application to install on the device.
        /// </param>
        /// <param name="reinstallApp">
        /// A value indicating whether or not to reinstall the application. For iOS,
        /// setting this property to <see langword="false"/> is currently not supported.
        /// </param>
        /// <param name="clearAppSettings">
        ///  A value indicating whether or not to clear the application settings. For iOS,
        ///  setting this property to <see langword="true"/> is currently not supported.
        /// </param>
        /// <param name="progress">
        /// A value which is used to monitor the progress of the intallation.
        /// </param>
        /// <param name="cancellationToken">
        /// A value which is used to monitor for cancellation requests.
        /// </param>
        Task<IDeployedApp> DeployApp(IDevice device, IAutomatableApp app, bool reinstallApp, bool clearAppSettings, IProgress<int> progress, CancellationToken cancellationToken);

        /// <summary>
        /// Launches and connects to a mobile application.
        /// </summary>
        /// <param name="device">
        /// The device on which to start the application.
        /// </param>
        /// <param name="app">
        /// The application to run.
        /// </param>
        /// <param name="settings">
        /// Setting for app orchestration.
        /// </param>
        /// <returns>
        /// An <see cref="IAutomationDriver"/> which is connected to the application.
        /// </returns>
        Task<IAutomationDriver> LaunchAndConnectApp(IDevice device, IDeployedApp app, IOrchestrationSettings settings);

        /// <summary>
        /// restartApp decides whether a running instance is restarted or reused; only this overload
        /// takes a cancellation token.
        /// </summary>
        Task<IAutomationDriver> LaunchAndConnectApp
        (
            IDevice device,
            IDeployedApp app,
            bool restartApp,
            IOrchestrationSettings settings,
            CancellationToken cancellationToken);

        /// <summary>
        /// Unlike LaunchAndConnectApp, this only starts the app and returns connection details
        /// without creating a driver.
        /// </summary>
        Task<IRunningAppConnectionInfo> LaunchApp(IDevice device, IDeployedApp app, IOrchestrationSettings settings);

        Task<IRunningAppConnectionInfo> LaunchApp
        (
            IDevice device,
            IDeployedApp app,
            bool restartApp,
            IOrchestrationSettings settings,
            CancellationToken cancellationToken);

        /// <summary>
        /// browser names the browser to start; reinstall, restart and settings clearing follow the
        /// meaning of the DeployApp flags.
        /// </summary>
        Task<IRunningAppConnectionInfo> LaunchBrowser
        (
            IDevice device,
            string browser,
            bool reinstallApp,
            bool restartApp,
            bool clearAppSettings,
            CancellationToken cancellationToken);

        /// <summary>
        /// Must complete before LaunchDeviceAgent, which returns the endpoint of the running agent.
        /// </summary>
        Task InstallDeviceAgent(IDevice device, IOrchestrationSettings settings, CancellationToken cancellationToken);

        Task<EndPoint> LaunchDeviceAgent(IDevice device, IOrchestrationSettings settings, CancellationToken cancellationToken);

        /// <summary>
        /// Synchronous; it builds a driver from details already obtained through RunApplication or
        /// LaunchApp.
        /// </summary>
        IAutomationDriver CreateAutomationDriver(
            RunApplicationDetails applicationDetails,
            CancellationToken cancellationToken);

        /// <summary>
        /// Returns a mutable List, unlike the read-only collection from
        /// IAutomationDriver.GetWindowHandles.
        /// </summary>
        Task<List<string>> GetWindowHandles(RunApplicationDetails connectionInfo, IAutomationDriver driver, CancellationToken cancellationToken);

        /// <summary>
        /// Returns a driver bound to the chosen window; the driver that was passed in should not be
        /// assumed to switch.
        /// </summary>
        Task<IAutomationDriver> SwitchWindow(RunApplicationDetails runApplicationDetails, IAutomationDriver driver, string windowHandle, CancellationToken cancellationToken);

        Task<IAutomationDriver> CreateWebAutomationDriver(RunApplicationDetails connectionInfo, IAutomationDriver parent, WidgetDefinition webViewDefinition, CancellationToken cancellationToken);

        /// <summary>
        /// Checks whether a <see cref="IAutomatableApp"/> can run on a given <see cref="IDevice"/>.
        /// </summary>
        /// <param name="device">
        /// The device on which to run the test.
        /// </param>
        /// <param name="application">
        /// The application to run.
        /// </param>
        /// <returns>
        /// An empty collection if the test can run on the device, or a collection which
        /// describes the reasons why the test is not compatible with the device.
        /// </returns>
        IEnumerable<ValidationResult> AppCanRunOnDevice(IDevice device, IAutomatableApp application);

        /// <summary>
        /// The returned client is expected to be disposed by the caller when recording ends.
        /// </summary>
        Task<IRecorderSocketClient> StartRecording(IDevice device, IRunningAppConnectionInfo endPoints, CancellationToken cancellationToken);

        /// <summary>
        /// Stops all test-related processes on the device, not only those of one app; use StopApp
        /// to end a single app.
        /// </summary>
        Task KillAllTestProcesses(IDevice device, CancellationToken cancellationToken);

        Task StopApp(IDevice device, IRunningAppConnectionInfo connectionInfo, CancellationToken cancellationToken);
    }
}
