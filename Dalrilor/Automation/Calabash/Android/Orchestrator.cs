using Dalrilor.Automation.Recorder;
using Dalrilor.Automation.WebKit;
using Dalrilor.Common;
using Dalrilor.Common.Android;
using Dalrilor.Primitives;
using Dalrilor.Runtime;
using Dalrilor.Runtime.Android;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Automation.Calabash.Android
{
    /// <summary>
    /// Deploys Android apps, starts the instrumentation test server inside them and connects the
    /// <see cref="CalabashAutomationDriver"/> to it.
    /// </summary>
    public class Orchestrator : IAutomationOrchestrator
    {
        /// <summary>
        /// The port on the device the test server listens on.
        /// </summary>
        public const int TestServerPort = 7120;

        /// <summary>
        /// The port on the device the test server writes recorded actions to.
        /// </summary>
        public const int RecorderPort = 7121;

        /// <summary>
        /// The instrumentation class of the test server package.
        /// </summary>
        public const string InstrumentationRunner = "mobi.dalrilor.android.TestServerInstrumentation";

        /// <summary>
        /// The package of the on-device agent of Device sessions; its instrumentation package adds <c>.test</c>.
        /// </summary>
        public const string DeviceAgentPackage = "io.appium.uiautomator2.server";

        /// <summary>
        /// The instrumentation class that runs the on-device agent.
        /// </summary>
        public const string DeviceAgentRunner = "androidx.test.runner.AndroidJUnitRunner";

        /// <summary>
        /// The alias of the key in the default keystore that signs the test servers.
        /// </summary>
        public const string SigningKeyAlias = "androiddebugkey";

        private readonly ITestServerStore testServerStore;

        /// <summary>
        /// The browser of web sessions when the settings name none.
        /// </summary>
        public const string DefaultBrowserPackage = "com.android.chrome";

        /// <summary>
        /// The activity that starts the browser.
        /// </summary>
        public const string BrowserActivity = "com.google.android.apps.chrome.Main";

        /// <summary>
        /// The abstract socket on which the browser serves its debugger.
        /// </summary>
        public const string BrowserDebuggerSocket = "chrome_devtools_remote";

        /// <summary>
        /// The abstract socket on which a web view serves its debugger, followed by the process ID.
        /// </summary>
        public const string WebViewDebuggerSocket = "webview_devtools_remote_";

        private const string NativeWindowName = "native";

        private const string DeviceWindowName = "device";

        private const string WebViewWindowPrefix = "WEBVIEW_";

        private readonly IDeviceProviderFactory deviceProviderFactory;
        private readonly WidgetClassFactory widgetClassFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="Orchestrator"/> class.
        /// </summary>
        /// <param name="testServerStore">
        /// The store in which the test servers built for the apps are kept.
        /// </param>
        /// <param name="deviceProviderFactory">
        /// Finds the provider of the devices apps are deployed to.
        /// </param>
        /// <param name="widgetClassFactory">
        /// The widget classes the automation drivers query with.
        /// </param>
        public Orchestrator(ITestServerStore testServerStore, IDeviceProviderFactory deviceProviderFactory, WidgetClassFactory widgetClassFactory)
        {
            this.testServerStore = testServerStore ?? throw new ArgumentNullException(nameof(testServerStore));
            this.deviceProviderFactory = deviceProviderFactory ?? throw new ArgumentNullException(nameof(deviceProviderFactory));
            this.widgetClassFactory = widgetClassFactory ?? throw new ArgumentNullException(nameof(widgetClassFactory));
        }

        /// <inheritdoc/>
        public Guid Id => new Guid("6b0d5c1e-2f4a-4c5e-9a57-4f3f0d7a1a21");

        /// <inheritdoc/>
        public MobileOperatingSystem TargetOperatingSystem => MobileOperatingSystem.Android;

        /// <inheritdoc/>
        public string CurrentTestServerVersionNumber => "1.0";

        /// <inheritdoc/>
        public async Task<IAutomatableApp> PrepareApp(string path, IOrchestrationSettings settings, CancellationToken cancellationToken)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException($"The application '{path}' does not exist.", path);
            }

            AutomatableApp app;

            using (Stream stream = File.OpenRead(path))
            using (ApkPackage package = new ApkPackage(stream))
            {
                app = new AutomatableApp()
                {
                    FileName = path,
                    AppId = package.Manifest.Package,
                    Version = package.Version,
                    VersionDisplayName = package.VersionDisplayName,
                    TestServerPackageName = package.Manifest.Package + ".test",
                    TestServerVersion = this.CurrentTestServerVersionNumber,
                    ActivityNames = package.Manifest.MainActivities,
                    SupportedConfigurations = package.SupportedConfigurations,
                };
            }

            // The test server for the app is built from the embedded template and signed with the
            // debug key, unless the store holds one that is still up to date.
            Keystore keystore = DefaultKeystore.Open();
            string testServerFileName = app.TestServerPackageName + ".apk";

            await this.testServerStore.UpdateWithExclusiveAccess(
                testServerFileName,
                async testServer =>
                {
                    if (testServer.Length > 0)
                    {
                        using (ApkPackage existing = new ApkPackage(testServer, readOnly: true))
                        using (Stream templateStream = EmbeddedResources.TestServerApk)
                        using (ApkPackage template = new ApkPackage(templateStream, readOnly: true))
                        {
                            if (TestServerBuilder.IsTestServerUpToDate(keystore, SigningKeyAlias, app.AppId, existing, template))
                            {
                                return;
                            }
                        }
                    }

                    await TestServerBuilder.Build(keystore, SigningKeyAlias, app.AppId, testServer, this.CurrentTestServerVersionNumber).ConfigureAwait(false);
                },
                cancellationToken).ConfigureAwait(false);

            app.TestServerPath = Path.Combine(this.testServerStore.Path, testServerFileName);
            return app;
        }

        /// <inheritdoc/>
        public Task<IDeployedApp> DeployApp(IDevice device, IAutomatableApp app)
        {
            return this.DeployApp(device, app, false, false, null, CancellationToken.None);
        }

        /// <inheritdoc/>
        public async Task<IDeployedApp> DeployApp(IDevice device, IAutomatableApp app, bool reinstallApp, bool clearAppSettings, IProgress<int> progress, CancellationToken cancellationToken)
        {
            AutomatableApp androidApp = app as AutomatableApp ?? throw new ArgumentOutOfRangeException(nameof(app));
            IAndroidDeviceProvider provider = this.GetProvider(device);

            // The app is installed when it is missing, when a reinstall is asked for, or when the
            // installed package differs from the one in the store.
            IDeployedApp installed = await provider.GetInstalledApplication(device, androidApp.AppId, cancellationToken).ConfigureAwait(false);
            string installedHash = installed == null ? null : provider.GetHash(device, HashAlgorithm.MD5, provider.GetPackagePath(device, androidApp.AppId));

            if (reinstallApp || installed == null || !string.Equals(installedHash, androidApp.ApplicationMD5Hash, StringComparison.OrdinalIgnoreCase))
            {
                await provider.InstallApp(device, androidApp, reinstallApp, progress, cancellationToken).ConfigureAwait(false);
            }
            else if (clearAppSettings)
            {
                await provider.ClearAppSettings(device, androidApp, cancellationToken).ConfigureAwait(false);
            }

            // The test server is installed the same way, by its own package name and hash.
            string testServerPath = provider.GetPackagePath(device, androidApp.TestServerPackageName);
            string testServerHash = testServerPath == null ? null : provider.GetHash(device, HashAlgorithm.MD5, testServerPath);

            if (reinstallApp || !string.Equals(testServerHash, androidApp.TestServerMD5Hash, StringComparison.OrdinalIgnoreCase))
            {
                await provider.InstallApp(device, new Application(androidApp.TestServerPath), reinstallApp, progress, cancellationToken).ConfigureAwait(false);
            }

            return androidApp;
        }

        /// <inheritdoc/>
        public async Task<IAutomationDriver> LaunchAndConnectApp(IDevice device, IDeployedApp app, IOrchestrationSettings settings)
        {
            return await this.LaunchAndConnectApp(device, app, false, settings, CancellationToken.None).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public async Task<IAutomationDriver> LaunchAndConnectApp(IDevice device, IDeployedApp app, bool restartApp, IOrchestrationSettings settings, CancellationToken cancellationToken)
        {
            EndPointDetails endPoints = (EndPointDetails)await this.LaunchApp(device, app, restartApp, settings, cancellationToken).ConfigureAwait(false);
            return new CalabashAutomationDriver(endPoints, this.widgetClassFactory);
        }

        /// <inheritdoc/>
        public Task<IRunningAppConnectionInfo> LaunchApp(IDevice device, IDeployedApp app, IOrchestrationSettings settings)
        {
            return this.LaunchApp(device, app, false, settings, CancellationToken.None);
        }

        /// <inheritdoc/>
        public async Task<IRunningAppConnectionInfo> LaunchApp(IDevice device, IDeployedApp app, bool restartApp, IOrchestrationSettings settings, CancellationToken cancellationToken)
        {
            if (app == null)
            {
                throw new ArgumentNullException(nameof(app));
            }

            IAndroidDeviceProvider provider = this.GetProvider(device);
            EndPoint endPoint = await provider.StartPortForwarding(device, TestServerPort).ConfigureAwait(false);
            OrchestratorEventSource.Instance.EndPointRegistered(EndPointType.DeviceConnect, endPoint.ToString());

            TestServerClient client = new TestServerClient(endPoint);
            ProcessInformation running = await client.GetProcessInfo<ProcessInformation>(cancellationToken).ConfigureAwait(false);
            bool ours = running != null && string.Equals(running.ProcessName, app.AppId, StringComparison.Ordinal);
            OrchestratorEventSource.Instance.AnyTestServerRunning(running != null);
            OrchestratorEventSource.Instance.OurTestServerRunning(ours);

            // A test server of another app, or of this app when a restart is asked for, is
            // stopped first; the one of this app is reused otherwise.
            if (running != null && (!ours || restartApp))
            {
                OrchestratorEventSource.Instance.KillingTestServer();
                await client.Kill(cancellationToken).ConfigureAwait(false);
                OrchestratorEventSource.Instance.KilledTestServer();
                ours = false;
            }

            if (!ours)
            {
                OrchestratorEventSource.Instance.LaunchingApplication();

                // am instrument -w only returns when the instrumentation ends, so it is left running.
                string command = $"am instrument -w -e target_package {app.AppId} -e test_server_port {TestServerPort} -e recorder_port {RecorderPort} {app.AppId}.test/{InstrumentationRunner}";
                _ = provider.ExecuteShellCommand(device, command, line => OrchestratorEventSource.Instance.ProcessInfoResult(line), CancellationToken.None);

                await client.WaitForReady(cancellationToken).ConfigureAwait(false);
                await client.StartApplication(cancellationToken).ConfigureAwait(false);
            }
            else
            {
                OrchestratorEventSource.Instance.SkippedLaunchingApplication();
            }

            EndPointDetails endPoints = new EndPointDetails();
            endPoints.Add(EndPointType.DeviceConnect, endPoint);
            return endPoints;
        }

        /// <inheritdoc/>
        public async Task<IRunningAppConnectionInfo> LaunchBrowser(IDevice device, string browser, bool reinstallApp, bool restartApp, bool clearAppSettings, CancellationToken cancellationToken)
        {
            IAndroidDeviceProvider provider = this.GetProvider(device);

            // The session settings name no browser package, so the device's browser is used. The
            // browser comes with the device: it is never installed here, so reinstallApp has no effect.
            string package = browser ?? DefaultBrowserPackage;

            if (restartApp)
            {
                await provider.ExecuteShellCommand(device, $"am force-stop {package}", cancellationToken).ConfigureAwait(false);
            }

            if (clearAppSettings)
            {
                await provider.ExecuteShellCommand(device, $"pm clear {package}", cancellationToken).ConfigureAwait(false);
            }

            OrchestratorEventSource.Instance.LaunchingApplication();
            await provider.ExecuteShellCommand(device, $"am start -n {package}/{BrowserActivity} -a android.intent.action.VIEW -d about:blank", cancellationToken).ConfigureAwait(false);
            await provider.WaitForSocketExists(device, "@" + BrowserDebuggerSocket, cancellationToken, 10000).ConfigureAwait(false);

            EndPoint endPoint = await provider.StartPortForwarding(device, "localabstract:" + BrowserDebuggerSocket).ConfigureAwait(false);
            OrchestratorEventSource.Instance.EndPointRegistered(EndPointType.ChromiumDebugger, endPoint.ToString());

            EndPointDetails endPoints = new EndPointDetails();
            endPoints.Add(EndPointType.ChromiumDebugger, endPoint);
            return endPoints;
        }

        /// <inheritdoc/>
        public async Task InstallDeviceAgent(IDevice device, IOrchestrationSettings settings, CancellationToken cancellationToken)
        {
            IAndroidDeviceProvider provider = this.GetProvider(device);

            // The agent and its instrumentation package are installed when missing or of another version.
            using (Stream agent = EmbeddedResources.UIAutomationServer)
            using (Stream instrumentation = EmbeddedResources.UIAutomationTestServer)
            {
                await provider.InstallIfNewer(device, agent, cancellationToken).ConfigureAwait(false);
                await provider.InstallIfNewer(device, instrumentation, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <inheritdoc/>
        public async Task<EndPoint> LaunchDeviceAgent(IDevice device, IOrchestrationSettings settings, CancellationToken cancellationToken)
        {
            await this.InstallDeviceAgent(device, settings, cancellationToken).ConfigureAwait(false);

            IAndroidDeviceProvider provider = this.GetProvider(device);
            EndPoint endPoint = await provider.GetDeviceAutomationEndPoint(device, cancellationToken).ConfigureAwait(false);
            OrchestratorEventSource.Instance.EndPointRegistered(EndPointType.DeviceAgent, endPoint.ToString());

            // A running agent is reused; otherwise its instrumentation is started and left running.
            UIAutomatorServerClient client = new UIAutomatorServerClient(endPoint);

            if (!await client.IsReady(cancellationToken).ConfigureAwait(false))
            {
                OrchestratorEventSource.Instance.LaunchingApplication();
                _ = provider.ExecuteShellCommand(device, $"am instrument -w -e disableAnalytics true {DeviceAgentPackage}.test/{DeviceAgentRunner}", line => OrchestratorEventSource.Instance.ProcessInfoResult(line), CancellationToken.None);
                await client.WaitForReady(cancellationToken).ConfigureAwait(false);
            }

            return endPoint;
        }

        /// <inheritdoc/>
        public IAutomationDriver CreateAutomationDriver(RunApplicationDetails applicationDetails, CancellationToken cancellationToken)
        {
            if (applicationDetails == null)
            {
                throw new ArgumentNullException(nameof(applicationDetails));
            }

            EndPointDetails endPoints = (EndPointDetails)applicationDetails.EndPoints;

            // A web session drives the browser's first page through its debugger.
            if (endPoints.TryGetValue(EndPointType.ChromiumDebugger, out EndPoint debugger))
            {
                return this.CreateBrowserDriver(debugger, cancellationToken).GetAwaiter().GetResult();
            }

            return new CalabashAutomationDriver(endPoints, this.widgetClassFactory);
        }

        /// <inheritdoc/>
        public async Task<List<string>> GetWindowHandles(RunApplicationDetails connectionInfo, IAutomationDriver driver, CancellationToken cancellationToken)
        {
            List<string> handles = new List<string>();

            // The native view and its web views exist only when an app is automated; the device
            // always is a window.
            if (driver != null)
            {
                handles.Add(NativeWindowName);
                handles.AddRange((await this.FindWebViewSockets(connectionInfo, cancellationToken).ConfigureAwait(false)).Select(s => WebViewWindowPrefix + s.Substring(s.LastIndexOf('_') + 1)));
            }

            handles.Add(DeviceWindowName);
            return handles;
        }

        /// <inheritdoc/>
        public async Task<IAutomationDriver> SwitchWindow(RunApplicationDetails runApplicationDetails, IAutomationDriver driver, string windowHandle, CancellationToken cancellationToken)
        {
            if (windowHandle == null || !windowHandle.StartsWith(WebViewWindowPrefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException($"The window '{windowHandle}' can not be automated.");
            }

            // A web view window is named after the process whose debugger socket serves it.
            IDevice device = this.deviceProviderFactory.GetDevice(runApplicationDetails.ProviderId, runApplicationDetails.DeviceId);
            string socket = WebViewDebuggerSocket + windowHandle.Substring(WebViewWindowPrefix.Length);
            EndPoint endPoint = await this.GetProvider(device).StartPortForwarding(device, "localabstract:" + socket).ConfigureAwait(false);
            return await this.CreateBrowserDriver(endPoint, cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public async Task<IAutomationDriver> CreateWebAutomationDriver(RunApplicationDetails connectionInfo, IAutomationDriver parent, WidgetDefinition webViewDefinition, CancellationToken cancellationToken)
        {
            // Web views are told apart by their process only, so the first one is driven.
            string socket = (await this.FindWebViewSockets(connectionInfo, cancellationToken).ConfigureAwait(false)).FirstOrDefault()
                ?? throw new InvalidOperationException("No web view of the application can be debugged.");
            return await this.SwitchWindow(connectionInfo, parent, WebViewWindowPrefix + socket.Substring(socket.LastIndexOf('_') + 1), cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public IEnumerable<ValidationResult> AppCanRunOnDevice(IDevice device, IAutomatableApp application)
        {
            if (application?.SupportedConfigurations == null || device?.Configuration == null)
            {
                yield break;
            }

            if (device.Configuration.OperatingSystem != MobileOperatingSystem.Android)
            {
                yield return new ValidationResult($"The Android application can not run on the device {device.Name}, which runs {device.Configuration.OperatingSystem}.");
            }
        }

        /// <inheritdoc/>
        public async Task<IRecorderSocketClient> StartRecording(IDevice device, IRunningAppConnectionInfo endPoints, CancellationToken cancellationToken)
        {
            IAndroidDeviceProvider provider = this.GetProvider(device);
            FranklyHttpDriver driver = new FranklyHttpDriver(((EndPointDetails)endPoints)[EndPointType.DeviceConnect]);
            FranklyResponse response = await driver.ExecuteAsync(new StartRecordingRequest(), cancellationToken).ConfigureAwait(false);
            response.ThrowOnError();

            EndPoint recorder = await provider.StartPortForwarding(device, RecorderPort).ConfigureAwait(false);
            return await RecorderSocketClient.Connect(recorder, this.widgetClassFactory, cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public async Task KillAllTestProcesses(IDevice device, CancellationToken cancellationToken)
        {
            OrchestratorEventSource.Instance.KillingAllTestServers();
            IAndroidDeviceProvider provider = this.GetProvider(device);
            EndPoint endPoint = await provider.StartPortForwarding(device, TestServerPort).ConfigureAwait(false);
            await new TestServerClient(endPoint).TryKill(cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public async Task StopApp(IDevice device, IRunningAppConnectionInfo connectionInfo, CancellationToken cancellationToken)
        {
            EndPoint endPoint = ((EndPointDetails)connectionInfo)[EndPointType.DeviceConnect];
            TestServerClient client = new TestServerClient(endPoint);
            ProcessInformation running = await client.GetProcessInfo<ProcessInformation>(cancellationToken).ConfigureAwait(false);

            await client.TryKill(cancellationToken).ConfigureAwait(false);

            if (running?.ProcessName != null)
            {
                await this.GetProvider(device).ExecuteShellCommand(device, $"am force-stop '{running.ProcessName}'", cancellationToken).ConfigureAwait(false);
            }
        }

        private async Task<IAutomationDriver> CreateBrowserDriver(EndPoint endPoint, CancellationToken cancellationToken)
        {
            AndroidDebuggerSession session = new AndroidDebuggerSession(endPoint);
            await session.Connect(cancellationToken).ConfigureAwait(false);
            return new WebKitAutomationDriver(new AndroidDebuggerClient(session), this.widgetClassFactory);
        }

        private async Task<IEnumerable<string>> FindWebViewSockets(RunApplicationDetails connectionInfo, CancellationToken cancellationToken)
        {
            IDevice device = this.deviceProviderFactory.GetDevice(connectionInfo.ProviderId, connectionInfo.DeviceId);
            return (await this.GetProvider(device).FindSockets(device, "^@" + WebViewDebuggerSocket + "\\d+$", cancellationToken).ConfigureAwait(false)).ToList();
        }

        private IAndroidDeviceProvider GetProvider(IDevice device)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            return this.deviceProviderFactory.GetProvider(device, true) as IAndroidDeviceProvider
                ?? throw new NotSupportedException($"The device {device.Name} is not an Android device.");
        }
    }
}
