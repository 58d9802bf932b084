using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Dalrilor.Common.Licensing;
using Dalrilor.iOS.Apps;
using Dalrilor.iOS.CodeSigning;
using Dalrilor.Primitives;
using Dalrilor.Runtime;
using Dalrilor.Runtime.iOS;
using Dalrilor.Widgets;

namespace Dalrilor.Automation.Calabash.iOS
{
    /// <summary>
    /// Orchestrates tests on iOS devices: signs apps for the device, installs and starts them,
    /// and launches the device agent for full device automation.
    /// </summary>
    public class Orchestrator : IAutomationOrchestrator
    {
        /// <summary>
        /// The window that shows the whole device, through the device agent.
        /// </summary>
        private const string DeviceWindowName = "device";

        /// <summary>
        /// The window of the app under test.
        /// </summary>
        private const string NativeWindowName = "native";

        private readonly LicenseInformation license;
        private readonly ITestServerStore testServerStore;
        private readonly IDeviceProviderFactory deviceProviderFactory;
        private readonly IDeviceAgentInstaller deviceAgentInstaller;
        private readonly WidgetClassFactory widgetClassFactory;
        private readonly IpaSignerFactory ipaSignerFactory;

        /// <summary>
        /// The app LaunchApp started last on each device, by the device's unique id; nothing the
        /// provider reaches tells the app in the foreground.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> launchedApps = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="Orchestrator"/> class.
        /// </summary>
        /// <param name="license">The license information.</param>
        /// <param name="testServerStore">The store which holds the test servers.</param>
        /// <param name="deviceProviderFactory">The factory which provides access to the devices.</param>
        /// <param name="deviceAgentInstaller">The installer of the device agent, or <c>null</c> when device automation is not available.</param>
        /// <param name="widgetClassFactory">The widget class factory.</param>
        /// <param name="ipaSignerFactory">The factory of the app signers; <c>null</c> for the default one.</param>
        public Orchestrator(LicenseInformation license, ITestServerStore testServerStore, IDeviceProviderFactory deviceProviderFactory, IDeviceAgentInstaller deviceAgentInstaller, WidgetClassFactory widgetClassFactory, IpaSignerFactory ipaSignerFactory)
        {
            this.license = license ?? throw new ArgumentNullException(nameof(license));
            this.testServerStore = testServerStore;
            this.deviceProviderFactory = deviceProviderFactory;
            this.deviceAgentInstaller = deviceAgentInstaller;
            this.widgetClassFactory = widgetClassFactory;
            this.ipaSignerFactory = ipaSignerFactory ?? new IpaSignerFactory();
        }

        /// <inheritdoc/>
        public Guid Id { get; } = new Guid("5b0f7d0e-2f4a-4c8e-9a51-3d6c1e7f2a90");

        /// <inheritdoc/>
        public MobileOperatingSystem TargetOperatingSystem => MobileOperatingSystem.iOS;

        /// <inheritdoc/>
        public string CurrentTestServerVersionNumber
        {
            get
            {
                this.license.EnsureLicensed(ApplicationType.Native, DeviceType.Mobile);
                return typeof(Orchestrator).Assembly.GetName().Version.ToString();
            }
        }

        /// <summary>
        /// Signs the app for the identity and the provisioning profile of the settings, in place.
        /// </summary>
        /// <param name="path">The path to the IPA file.</param>
        /// <param name="settings">The <see cref="OrchestrationSettings"/> to sign with.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> which allows the operation to be cancelled.</param>
        /// <returns>The signed app, an <see cref="AutomatableApp"/>.</returns>
        public async Task<IAutomatableApp> PrepareApp(string path, IOrchestrationSettings settings, CancellationToken cancellationToken)
        {
            this.license.EnsureLicensed(ApplicationType.Native, DeviceType.Mobile);

            if (!(settings is OrchestrationSettings iosSettings))
            {
                throw new ArgumentOutOfRangeException(nameof(settings));
            }

            using (var stream = File.Open(path, FileMode.Open, FileAccess.ReadWrite))
            using (var package = (IIpaPackage)new IpaPackageFactory().Open(stream, false))
            {
                if (iosSettings.ProvisioningProfile != null)
                {
                    package.SetProvisioningProfileId(iosSettings.ProvisioningProfile.Uuid);
                }

                await this.ipaSignerFactory.Create(iosSettings, this.license).SignAsync(package, cancellationToken).ConfigureAwait(false);

                return new AutomatableApp()
                {
                    FileName = path,
                    AppId = package.AppId,
                    Version = package.Version,
                    VersionDisplayName = package.VersionDisplayName,
                    SupportedConfigurations = package.SupportedConfigurations,
                    ProvisioningProfileId = iosSettings.ProvisioningProfile?.Uuid ?? Guid.Empty,
                };
            }
        }

        /// <inheritdoc/>
        public Task<IDeployedApp> DeployApp(IDevice device, IAutomatableApp app)
        {
            return this.DeployApp(device, app, false, false, null, CancellationToken.None);
        }

        /// <inheritdoc/>
        public async Task<IDeployedApp> DeployApp(IDevice device, IAutomatableApp app, bool reinstallApp, bool clearAppSettings, IProgress<int> progress, CancellationToken cancellationToken)
        {
            var provider = this.GetProvider(device);
            var deployedApp = (AutomatableApp)app;

            await provider.InstallApp(device, deployedApp, reinstallApp, progress, cancellationToken).ConfigureAwait(false);
            return deployedApp;
        }

        /// <inheritdoc/>
        public IEnumerable<ValidationResult> AppCanRunOnDevice(IDevice device, IAutomatableApp application)
        {
            var required = application?.SupportedConfigurations;

            if (device.Configuration.OperatingSystem != MobileOperatingSystem.iOS)
            {
                yield return new ValidationResult($"The device '{device.Name}' does not run iOS.");
            }
            else if (required?.OperatingSystemVersion != null && device.Configuration.OperatingSystemVersion != null && device.Configuration.OperatingSystemVersion < required.OperatingSystemVersion)
            {
                yield return new ValidationResult($"The application requires iOS {required.OperatingSystemVersion} or later, but the device '{device.Name}' runs iOS {device.Configuration.OperatingSystemVersion}.");
            }
        }

        /// <inheritdoc/>
        public Task<IAutomationDriver> LaunchAndConnectApp(IDevice device, IDeployedApp app, IOrchestrationSettings settings)
        {
            return this.LaunchAndConnectApp(device, app, false, settings, CancellationToken.None);
        }

        /// <inheritdoc/>
        public async Task<IAutomationDriver> LaunchAndConnectApp(IDevice device, IDeployedApp app, bool restartApp, IOrchestrationSettings settings, CancellationToken cancellationToken)
        {
            var endPoints = await this.LaunchApp(device, app, restartApp, settings, cancellationToken).ConfigureAwait(false);
            return this.CreateAutomationDriver(new RunApplicationDetails() { ApplicationType = ApplicationType.NativeApp, EndPoints = endPoints, DeviceId = device.UniqueId, ProviderId = device.ProviderId, AppId = app.AppId }, cancellationToken);
        }

        /// <inheritdoc/>
        public Task<IRunningAppConnectionInfo> LaunchApp(IDevice device, IDeployedApp app, IOrchestrationSettings settings)
        {
            return this.LaunchApp(device, app, false, settings, CancellationToken.None);
        }

        /// <summary>
        /// Starts the app, whose injected test server is reached through a forwarded port.
        /// </summary>
        /// <param name="device">The device on which to start the app.</param>
        /// <param name="app">The app to start.</param>
        /// <param name="restartApp">Whether to stop the app first when it runs already.</param>
        /// <param name="settings">The orchestration settings.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> which allows the operation to be cancelled.</param>
        /// <returns>The end point of the in-app test server, as <see cref="EndPointType.Native"/>.</returns>
        public async Task<IRunningAppConnectionInfo> LaunchApp(IDevice device, IDeployedApp app, bool restartApp, IOrchestrationSettings settings, CancellationToken cancellationToken)
        {
            var provider = this.GetProvider(device);

            if (restartApp)
            {
                await this.StopApp(device, null, cancellationToken).ConfigureAwait(false);
            }

            await provider.StartApp(device, app, null, cancellationToken).ConfigureAwait(false);
            this.launchedApps[device.UniqueId] = app.AppId;
            var endPoint = await provider.StartPortForwarding(device, TestServerPort).ConfigureAwait(false);
            return new EndPointDetails() { { EndPointType.Native, endPoint } };
        }

        /// <summary>
        /// Gets the port on which the in-app test server listens on the device.
        /// </summary>
        public static int TestServerPort { get; } = 37265;

        /// <inheritdoc/>
        public Task<IRunningAppConnectionInfo> LaunchBrowser(IDevice device, string browser, bool reinstallApp, bool restartApp, bool clearAppSettings, CancellationToken cancellationToken)
        {
            // There is no client for the web inspector of iOS devices.
            throw new NotSupportedException("Web sessions are not supported on iOS devices.");
        }

        /// <inheritdoc/>
        public Task InstallDeviceAgent(IDevice device, IOrchestrationSettings settings, CancellationToken cancellationToken)
        {
            return this.EnsureDeviceAgentInstaller().InstallDeviceAgent(device, this.GetProvider(device), settings, null, cancellationToken);
        }

        /// <inheritdoc/>
        public Task<EndPoint> LaunchDeviceAgent(IDevice device, IOrchestrationSettings settings, CancellationToken cancellationToken)
        {
            this.license.EnsureLicensed(ApplicationType.Device, DeviceType.Mobile);
            return this.EnsureDeviceAgentInstaller().LaunchWebDriverAgent(device, this.GetProvider(device), null, cancellationToken);
        }

        /// <inheritdoc/>
        public IAutomationDriver CreateAutomationDriver(RunApplicationDetails applicationDetails, CancellationToken cancellationToken)
        {
            if (applicationDetails == null)
            {
                throw new ArgumentNullException(nameof(applicationDetails));
            }

            // The in-app test server answers on the end point LaunchApp forwarded.
            var endPoint = ((EndPointDetails)applicationDetails.EndPoints)[EndPointType.Native];
            return new FrankAutomationDriver(new FranklyHttpDriver(endPoint), this.widgetClassFactory);
        }

        /// <inheritdoc/>
        public Task<List<string>> GetWindowHandles(RunApplicationDetails connectionInfo, IAutomationDriver driver, CancellationToken cancellationToken)
        {
            var handles = new List<string>();

            if (driver != null)
            {
                handles.Add(NativeWindowName);
            }

            handles.Add(DeviceWindowName);
            return Task.FromResult(handles);
        }

        /// <inheritdoc/>
        public Task<IAutomationDriver> SwitchWindow(RunApplicationDetails runApplicationDetails, IAutomationDriver driver, string windowHandle, CancellationToken cancellationToken)
        {
            // Only the native and the device window exist; the controller switches to those itself.
            throw new ArgumentOutOfRangeException(nameof(windowHandle), $"The window '{windowHandle}' does not exist.");
        }

        /// <inheritdoc/>
        public Task<IAutomationDriver> CreateWebAutomationDriver(RunApplicationDetails connectionInfo, IAutomationDriver parent, WidgetDefinition webViewDefinition, CancellationToken cancellationToken)
        {
            throw new NotSupportedException("Web views are not supported on iOS devices.");
        }

        /// <inheritdoc/>
        public Task<IRecorderSocketClient> StartRecording(IDevice device, IRunningAppConnectionInfo endPoints, CancellationToken cancellationToken)
        {
            throw new NotSupportedException("Recording is not supported on iOS devices.");
        }

        /// <summary>
        /// Stops the device agent, if it runs.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> which allows the operation to be cancelled.</param>
        /// <returns>A <see cref="Task"/> which represents the asynchronous operation.</returns>
        public Task KillAllTestProcesses(IDevice device, CancellationToken cancellationToken)
        {
            return this.deviceAgentInstaller == null
                ? Task.CompletedTask
                : this.deviceAgentInstaller.KillWebDriverAgent(device, this.GetProvider(device), null, cancellationToken);
        }

        /// <summary>
        /// Stops the app under test.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="connectionInfo">The end points of the app.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> which allows the operation to be cancelled.</param>
        /// <returns>A <see cref="Task"/> which represents the asynchronous operation.</returns>
        public async Task StopApp(IDevice device, IRunningAppConnectionInfo connectionInfo, CancellationToken cancellationToken)
        {
            var provider = this.GetProvider(device);
            this.launchedApps.TryGetValue(device.UniqueId, out string appId);
            var process = appId == null ? null : (await provider.ListProcessesAsync(device, cancellationToken).ConfigureAwait(false)).FirstOrDefault(p => p.Name == appId);

            if (process != null)
            {
                await provider.KillProcess(device, process.ProcessId, cancellationToken).ConfigureAwait(false);
            }
        }

        private IDeviceAgentInstaller EnsureDeviceAgentInstaller()
        {
            if (this.deviceAgentInstaller == null)
            {
                throw new InvalidOperationException("This orchestrator has no device agent installer, so it cannot automate the device.");
            }

            return this.deviceAgentInstaller;
        }

        private IiOSDeviceProvider GetProvider(IDevice device)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            if (!(this.deviceProviderFactory.GetProvider(device, true) is IiOSDeviceProvider provider))
            {
                throw new InvalidOperationException($"The device '{device.UniqueId}' is not an iOS device.");
            }

            return provider;
        }
    }
}
