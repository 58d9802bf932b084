/*
 * Runs a mobile test target on a device in a fixed order. It validates the settings, resolves a
 * device provider and device, and starts the device if it is offline and the provider allows it.
 * It then requires the device to be Ready and asks the orchestrator factory for an orchestrator
 * and its settings. The rest depends on the application type: a native app is prepared, checked,
 * deployed and launched; mobile web launches a browser; device agent launches an agent endpoint.
 * If any step throws, a device that this call brought up from Offline is stopped again before the
 * exception is rethrown. ApplicationRunnerProgress turns installation percentages into string
 * progress messages and drops repeated values.
 */
using Dalrilor.Primitives;
using Dalrilor.Runtime.Properties;
using Dalrilor.Runtime.TestExecution;
using Dalrilor.Runtime.UI;
using Dalrilor.Runtime.Validation;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dalrilor.Common.AppPackages;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Runs mobile applications.
    /// </summary>
    public class ApplicationRunner : IApplicationRunner
    {
        /// <summary>
        /// Collaborators injected through the constructor, which rejects null for each, so the run
        /// method uses them without further null checks.
        /// </summary>
        private readonly IDeviceProviderFactory deviceProviderFactory;
        private readonly IAppPackageFactory appPackageFactory;

        /// <summary>
        /// Supplies the orchestrator and its orchestration settings for a given device, provider
        /// and settings combination.
        /// </summary>
        private AutomationOrchestratorFactory orchestratorFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationRunner" /> class.
        /// </summary>
        public ApplicationRunner(IDeviceProviderFactory deviceProviderFactory, AutomationOrchestratorFactory orchestratorFactory, IAppPackageFactory appPackageFactory)
        {
            // All three dependencies are checked before any field is assigned, so a failed
            // construction leaves no partly built runner.
            if (deviceProviderFactory == null)
            {
                throw new ArgumentNullException(nameof(deviceProviderFactory));
            }

            if (orchestratorFactory == null)
            {
                throw new ArgumentNullException(nameof(orchestratorFactory));
            }

            if (appPackageFactory == null)
            {
                throw new ArgumentNullException(nameof(appPackageFactory));
            }

            this.deviceProviderFactory = deviceProviderFactory;
            this.orchestratorFactory = orchestratorFactory;
            this.appPackageFactory = appPackageFactory;
        }

        /// <summary>
        /// Starts an application on a mobile device.
        /// </summary>
        /// <param name="settings">
        /// The settings which determine how the mobile application should be started.
        /// </param>
        public Task<RunApplicationDetails> RunApplication(MobileTestSettings settings)
        {
            // Forwards with no cancellation and a null progress, which the main overload only
            // passes to ReportIfNotNull and to ApplicationRunnerProgress as a nullable parent.
            return this.RunApplication(settings, CancellationToken.None, null);
        }

        /// <summary>
        /// Starts an application on a mobile device.
        /// </summary>
        /// <param name="settings">
        /// The settings which determine how the mobile application should be started.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the request.
        /// </param>
        /// <param name="progress">
        /// Provides updates on the progress of the application deployment.
        /// </param>
        public Task<RunApplicationDetails> RunApplication(MobileTestSettings settings, CancellationToken cancellationToken, IProgress<string> progress)
        {
            // Forwards with a null device override, so the main overload falls back to the first
            // device listed in the settings.
            return this.RunApplication(settings, cancellationToken, progress, null);
        }

        /// <summary>
        /// Starts an application on a mobile device.
        /// </summary>
        /// <param name="settings">
        /// The settings which determine how the mobile application should be started.
        /// </param>
        /// <param name="progress">
        /// Provides updates on the progress of the application deployment.
        /// </param>
        /// <param name="targetDeviceOverride">
        /// Override the target device to which the application will be deployed.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the request.
        /// </param>
        public async Task<RunApplicationDetails> RunApplication(MobileTestSettings settings, CancellationToken cancellationToken, IProgress<string> progress, TargetDevice targetDeviceOverride)
        {
            // Settings are checked before anything is reported or validated, because every later
            // step reads from them.
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            progress.ReportIfNotNull(Resources.ApplicationRunnerValidating);

            // With validateAllProperties set to true, TryValidateObject checks every validation
            // attribute on the settings' properties, not only Required. All failures are gathered
            // into results and thrown together in one TestSettingException.
            var results = new System.Collections.Generic.List<ValidationResult>();
            var context = new ValidationContext(settings, null, null);
            if (!Validator.TryValidateObject(settings, context, results, validateAllProperties: true))
            {
                throw new TestSettingException(results);
            }      

            // The timeouts from the settings are copied into Timeouts before any device or
            // provider call is made.
            Timeouts.CopyFrom(settings.Timeouts);
            var runnerSettings = settings.ReplaySettings;
            // An explicit override takes precedence; otherwise First() throws
            // InvalidOperationException when settings.Devices is empty.
            TargetDevice targetDevice = targetDeviceOverride ?? settings.Devices.First();

            progress.ReportIfNotNull(Resources.ApplicationRunnerConnecting);
            cancellationToken.ThrowIfCancellationRequested();
            // A provider id with no matching provider yields null here, which becomes a
            // DeviceProviderNotFoundException naming that id.
            IDeviceProvider deviceProvider = this.deviceProviderFactory.GetProvider(targetDevice.ProviderId, false);
            if (deviceProvider == null)
            {
                throw new DeviceProviderNotFoundException(string.Format(
                    Resources.DeviceProviderNotFound,
                    targetDevice.ProviderId));
            }

            // The provider's device list is refreshed before the target device is looked up in it.
            deviceProvider.RefreshDevices();
            var device = await deviceProvider.Devices.GetDeviceWithTimeout(targetDevice, cancellationToken).ConfigureAwait(false);
            cancellationToken.ThrowIfCancellationRequested();
            // The state captured here, before any start attempt, is what the catch block uses to
            // decide whether this call is responsible for stopping the device.
            DeviceState initialDeviceState = device.State;

            try
            {
                // The device is only started when the provider supports starting and stopping
                // devices and the device is currently Offline. ActionLogger.Log runs the start and
                // logs DeviceStarted on success or DeviceNotStarted on failure.
                if (deviceProvider.CanStopStartDevices)
                {
                    if (device.State.Equals(DeviceState.Offline))
                    {
                        progress.ReportIfNotNull(Resources.ApplicationRunnerStartingDevice);
                        await ActionLogger.Log(() => deviceProvider.StartDeviceAsync(device, cancellationToken), g => (x, d) => { g.DeviceStarted(x, d, device); }, g => (x, d, ex) => { g.DeviceNotStarted(x, d, device, ex); }).ConfigureAwait(false);
                    }
                }

                // Whether or not a start was attempted, anything other than Ready is fatal.
                // Example: the initial state is Offline, the start leaves the device in some
                // non-Offline state that is not Ready, this throws, and the catch block then stops
                // the device.
                if (device.State != DeviceState.Ready)
                {
                    ActionLogger.Log(g => g.DeviceNotReady(DateTime.Now, device));
                    throw new Exception(string.Format(Resources.DeviceNotStarted, targetDevice.DeviceId));
                }

                ActionLogger.Log(g => g.DeviceReady(DateTime.Now, device));

                cancellationToken.ThrowIfCancellationRequested();
                var openWindowTask = Task.CompletedTask;

                progress.ReportIfNotNull(Resources.ApplicationRunnerResigning);
                string appPackagePath;
                
                // The factory returns a pair: Item1 is the orchestrator, and Item2 holds the
                // settings passed to PrepareApp, LaunchApp and LaunchDeviceAgent.
                var orchestration = this.orchestratorFactory.GetOrchestrator(
                    device,
                    deviceProvider,
                    settings);

                IAutomationOrchestrator orchestrator = orchestration.Item1;
                IOrchestrationSettings orchestratorSettings = orchestration.Item2;

                // Only the NativeApp branch fills appId and appVersion; the result carries nulls
                // for mobile web and device agent runs.
                string appId = null;
                string appVersion = null;
                IRunningAppConnectionInfo endPoints;

                switch (settings.ApplicationType)
                {

                    case ApplicationType.NativeApp:

                        appPackagePath = settings.ApplicationFullPath;

                        cancellationToken.ThrowIfCancellationRequested();

                        // The package is checked against the device's operating system before any
                        // preparation work, so a package for the wrong platform fails early with a
                        // ValidationException.
                        if (!this.appPackageFactory.IsValid(appPackagePath, device.Configuration.OperatingSystem))
                        {
                            throw new ValidationException($"The application '{appPackagePath}' is not a valid {device.Configuration.OperatingSystem} application.");
                        }

                        progress.ReportIfNotNull(Resources.ApplicationRunnerPreparing);

                        var automatableApp = await orchestrator.PrepareApp(
                            appPackagePath,
                            orchestratorSettings,
                            cancellationToken).ConfigureAwait(false);

                        cancellationToken.ThrowIfCancellationRequested();

                        // Any returned validation result counts as a failure; all of them are
                        // merged into one CompositeValidationResult message.
                        var validationResults = orchestrator.AppCanRunOnDevice(device, automatableApp);
                        if (validationResults.Count() > 0)
                        {
                            var compositeResult = new CompositeValidationResult(validationResults);
                            throw new ValidationException(compositeResult.ErrorMessage);
                        }

                        cancellationToken.ThrowIfCancellationRequested();

                        progress.ReportIfNotNull(Resources.ApplicationRunnerInstalling);

                        // The percentage is appended after the installing text. Example: DeployApp
                        // reporting 40 sends the installing resource text followed by " 40%" to
                        // the parent progress.
                        ApplicationRunnerProgress installingProgress = new ApplicationRunnerProgress(Resources.ApplicationRunnerInstalling + " {0}%", progress);
                        // The deploy is wrapped so that ApplicationDeployed or
                        // ApplicationNotDeployed is logged; the deployed app supplies the id and
                        // version returned to the caller.
                        var deployedApp = await ActionLogger.Log(() => orchestrator.DeployApp(
                                device,
                                automatableApp,
                                runnerSettings.ReinstallApplication,
                                runnerSettings.ClearApplicationSettings,
                                installingProgress,
                                cancellationToken), g => g.ApplicationDeployed, g => g.ApplicationNotDeployed).ConfigureAwait(false);

                        appId = deployedApp.AppId;
                        appVersion = deployedApp.Version;

                        cancellationToken.ThrowIfCancellationRequested();

                        // Killing test processes happens after deployment and before launch, so a
                        // fresh launch does not run alongside leftover processes.
                        if (runnerSettings.KillAllTestProcesses)
                        {
                            await orchestrator.KillAllTestProcesses(device, cancellationToken).ConfigureAwait(false);
                        }

                        progress.ReportIfNotNull(Resources.ApplicationRunnerStartingApp);

                        endPoints = await ActionLogger.Log(
                            () => orchestrator.LaunchApp(
                                device,
                                deployedApp,
                                runnerSettings.RestartApplication,
                                orchestratorSettings,
                                cancellationToken),
                            g => g.ApplicationLaunched,
                            g => g.ApplicationNotLaunched).ConfigureAwait(false);

                        break;
                    // The mobile web path skips package validation and deployment. The reinstall,
                    // restart and clear flags go straight to LaunchBrowser together with the
                    // browser package name.
                    case ApplicationType.MobileWeb:
                        if (runnerSettings.KillAllTestProcesses)
                        {
                            await orchestrator.KillAllTestProcesses(device, cancellationToken).ConfigureAwait(false);
                        }

                        endPoints = await ActionLogger.Log(
                            () => orchestrator.LaunchBrowser(
                                device,
                                settings.BrowserPackageName,
                                runnerSettings.ReinstallApplication,
                                runnerSettings.RestartApplication,
                                runnerSettings.ClearApplicationSettings,
                                cancellationToken
                                ),
                            g => g.ApplicationLaunched,
                            g => g.ApplicationNotLaunched).ConfigureAwait(false);
                        
                        break;

                    // The single endpoint from LaunchDeviceAgent is wrapped in EndPointDetails
                    // under EndPointType.DeviceAgent, so all branches produce the same
                    // IRunningAppConnectionInfo shape.
                    case ApplicationType.DeviceAgent:
                        if (runnerSettings.KillAllTestProcesses)
                        {
                            await orchestrator.KillAllTestProcesses(device, cancellationToken).ConfigureAwait(false);
                        }

                        var endPoint = await orchestrator.LaunchDeviceAgent(device, orchestratorSettings, cancellationToken).ConfigureAwait(false);
                        var detailed = new EndPointDetails();
                        detailed.Add(EndPointType.DeviceAgent, endPoint);
                        endPoints = detailed;
                        break;
                    
                    default:
                        // An unrecognised application type throws inside the try block, so the
                        // cleanup in the catch block still applies.
                        throw new NotSupportedException();
                }

                cancellationToken.ThrowIfCancellationRequested();
                await openWindowTask.ConfigureAwait(false);

                // The device's own ProviderId and UniqueId are reported, not the values from the
                // requested target device.
                return new RunApplicationDetails 
                {
                    ApplicationType = settings.ApplicationType,
                    EndPoints = endPoints,
                    ProviderId = device.ProviderId,
                    DeviceId = device.UniqueId,
                    AppId = appId,
                    AppVersion = appVersion
                };
            }
            catch
            {
                // Cleanup only stops a device that was Offline when this call began and is no
                // longer Offline, so a device that was already running is left as it was. The stop
                // uses CancellationToken.None so it still runs when cancellation caused the
                // failure.
                if (device != null &&
                    deviceProvider != null &&
                    deviceProvider.CanStopStartDevices)
                {
                    if (!device.State.Equals(DeviceState.Offline))
                    {
                        if (initialDeviceState.Equals(DeviceState.Offline))
                        {
                            // The stop is recorded, with the device id and application path,
                            // before the stop request is made.
                            DeviceEventSource.Instance.StopAfterApplicationRunFail(device?.UniqueId, settings?.ApplicationPath);
                            await deviceProvider.StopDeviceAsync(device, CancellationToken.None).ConfigureAwait(false);
                        }
                    }
                }

                // Rethrowing with a bare throw keeps the original exception and stack trace for
                // the caller.
                throw;
            }
        }
    }

    /// <summary>
    /// Represents a combined progress indicator that combines percentage progress with
    /// a progress message.
    /// </summary>
    internal class ApplicationRunnerProgress : IProgress<int>
    {
        /// <summary>
        /// The last progress value that was reported.
        /// </summary>
        private int? current;

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationRunnerProgress" /> class.
        /// </summary>
        /// <param name="formatMessage">
        /// Formatting message in which the parameter indexed 0 is replaced by the progress value.
        /// </param>
        /// <param name="parent">
        /// Any parent progress message.
        /// </param>
        public ApplicationRunnerProgress(string formatMessage, IProgress<string> parent)
        {
            // Only the format message is required; a null parent is allowed and simply means no
            // messages are forwarded.
            if (formatMessage == null)
            {
                throw new ArgumentNullException("formatMessage");
            }

            this.FormatMessage = formatMessage;
            this.Parent = parent;
        }

        /// <summary>
        /// Gets the formatting message which combines the progress message and the (percentage) of the progress.
        /// </summary>
        public string FormatMessage { get; private set; }

        /// <summary>
        /// Gets the parent of this progress instance.
        /// </summary>
        public IProgress<string> Parent { get; private set; }

        /// <summary>
        /// Reports a progress update.
        /// </summary>
        /// <param name="value">
        /// The value of the updated progress.
        /// </param>
        public void Report(int value)
        {
            // Because current starts as null, the first value is always forwarded. Example:
            // reports of 10, 10 and then 20 send two messages to the parent. The stored value is
            // updated even when there is no parent.
            if (this.current != value)
            {
                if (this.Parent != null)
                {
                    this.Parent.Report(string.Format(this.FormatMessage, value));
                }

                this.current = value;
            }
        }
    }
}
