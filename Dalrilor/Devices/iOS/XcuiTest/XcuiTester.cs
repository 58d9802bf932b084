using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Dalrilor.Devices.iOS.Managed;
using Dalrilor.iOS.Instruments.Managed.HouseArrest;
using Dalrilor.iOS.Instruments.Managed.InstallationProxy;
using Dalrilor.iOS;
using Dalrilor.iOS.Instruments.Archives;
using Dalrilor.iOS.Instruments.Channels.ProcessControl;
using Dalrilor.iOS.Instruments.Channels.XCTestManagerIDEInterface;
using Dalrilor.iOS.Instruments.XcuiTest;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Devices.iOS.XcuiTest
{
    /// <summary>
    /// Runs XCUI tests on a mobile device.
    /// </summary>
    public class XcuiTester : IXcuiTester, IXcuiTestControllerEventSink, IXcuiTestClientEventSink
    {
        /// <summary>
        /// Gets the default bundle identifer for WebDriverAgentRunner agent.
        /// </summary>
        public const string WebDriverAgentXcuiTestBundle = "com.facebook.WebDriverAgentRunner.xctrunner";

        /// <summary>
        /// Gets the default module name for the WebDriverAgent agent.
        /// </summary>
        public const string WebDriverAgentModuleName = "WebDriverAgentRunner";

        /// <summary>
        /// The logger to use for logging events.
        /// </summary>
        private readonly ILogger logger;

        /// <summary>
        /// The device to run the test on.
        /// </summary>
        private readonly IManagedContext managedContext;

        /// <summary>
        /// Contains information about the xcui test runner.
        /// </summary>
        private IXcuiTestRunner? runner;

        /// <summary>
        /// The name of the XCTest module that is running.
        /// </summary>
        private string moduleName;

        /// <summary>
        /// The hook which sends the apps to the background, given to <see cref="Launch"/>.
        /// </summary>
        private Func<Task> sendAppsToBackground;

        /// <summary>
        /// Initializes a new instance of the <see cref="XcuiTester"/> class, which does not log.
        /// </summary>
        /// <param name="managedContext">
        /// The context through which the services of the device are reached.
        /// </param>
        public XcuiTester(IManagedContext managedContext)
            : this(managedContext, NullLogger<XcuiTester>.Instance)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XcuiTester"/> class.
        /// </summary>
        /// <param name="managedContext">
        /// The context through which the services of the device are reached.
        /// </param>
        /// <param name="logger">
        /// The logger to use for logging events.
        /// </param>
        public XcuiTester(IManagedContext managedContext, ILogger<XcuiTester> logger)
        {
            this.managedContext = managedContext ?? throw new ArgumentNullException(nameof(managedContext));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Event triggered when a status update is sent.
        /// </summary>
        public virtual event EventHandler<StatusEventArgs>? StatusUpdate;

        /// <summary>
        /// Event triggered when a test plan starts.
        /// </summary>
        public virtual event EventHandler? TestPlanStarted;

        /// <summary>
        /// Event triggered when a test plan failed to start.
        /// </summary>
        public virtual event EventHandler<NSErrorEventArgs>? TestPlanFailedToStart;

        /// <summary>
        /// Event triggered when a debug message is received.
        /// </summary>
        public virtual event EventHandler<TestFrameworkDebugMessageEventArgs>? DebugMessageReceived;

        /// <summary>
        /// Event triggered when the agent is sent to the background.
        /// </summary>
        public virtual event EventHandler? EnteringBackground;

        /// <summary>
        /// Event triggered when the agent sends istelf successfully to the background.
        /// </summary>
        public virtual event EventHandler? ReceivedEnterBackgroundNotification;

        /// <summary>
        /// Event triggered when the agent failed to send itself to the background.
        /// </summary>
        public virtual event EventHandler? EnteringBackgroundFailed;

        /// <summary>
        /// Event triggered when the test process sends output.
        /// </summary>
        public virtual event EventHandler<OutputReceivedEventArgs> OutputReceived;

        /// <summary>
        /// Gets the path of the frameworks folder on the device.
        /// </summary>
        public string FrameworksPath { get => $"__PLATFORMS__/iPhoneOS.platform/Developer/Library/Frameworks"; }

        /// <summary>
        /// Gets the default path to the xcodebuild executable.
        /// </summary>
        public string XcodebuildPath => "/Applications/Xcode.app/Contents/Developer/usr/bin/xcodebuild";

        /// <summary>
        /// Gets the values of certain parameters based on a particular XCTest target version.
        /// </summary>
        /// <param name="xctestVersion">
        /// The version of the XCTest bundle to run tests for.
        /// </param>
        /// <param name="iosVersion">
        /// The version of iOS the XCtest bundle is running on.
        /// </param>
        /// <param name="testConfigurationFormat">
        /// The test configuration format for the specified <paramref name="xctestVersion"/>.
        /// </param>
        /// <param name="protocolVersion">
        /// The protocol version of for the specified <paramref name="xctestVersion"/>.
        /// </param>
        public static void GetVersionParameters(
            AppleVersion xctestVersion,
            Version iosVersion,
            out XctestConfigurationFormat testConfigurationFormat,
            out int protocolVersion)
        {
            if (xctestVersion == null)
            {
                throw new ArgumentNullException(nameof(xctestVersion));
            }

            if (iosVersion == null)
            {
                throw new ArgumentNullException(nameof(iosVersion));
            }

            // From XCTest 12 on, the iOS version is not consulted at all. For example, XCTest 12
            // on iOS 9 still gets Version2 and protocol 36.
            if (xctestVersion.Major >= 12)
            {
                // Testmanagerd.swift in xctest
                // We're targeting an XCTest for iOS 12 or above
                testConfigurationFormat = XctestConfigurationFormat.Version2;
                protocolVersion = 36;
            }
            else
            {
                // Testmanagerd.cpp in xctest
                if (xctestVersion.Major < 10 || iosVersion.Major < 10)
                {
                    // We're targeting an XCTest for iOS < 10
                    testConfigurationFormat = XctestConfigurationFormat.Version1;
                    protocolVersion = 22;
                }
                else
                {
                    testConfigurationFormat = XctestConfigurationFormat.Version2;
                    protocolVersion = 29;
                }
            }
        }

        /// <summary>
        /// Gets the log level for a certain <see cref="XcuiTestStatusCategory"/> value.
        /// </summary>
        /// <param name="category">
        /// The <see cref="XcuiTestStatusCategory"/> whose log level to return.
        /// </param>
        /// <returns>
        /// The log level for the <see cref="XcuiTestStatusCategory"/> specified in <paramref name="category"/>.
        /// </returns>
        public static LogLevel GetLevel(XcuiTestStatusCategory category)
        {
            switch (category)
            {
                case XcuiTestStatusCategory.ActivityFinished:
                case XcuiTestStatusCategory.UITestingInitialized:
                case XcuiTestStatusCategory.TestSuiteStarted:
                case XcuiTestStatusCategory.TestPlanStarted:
                case XcuiTestStatusCategory.TestCaseStarted:
                case XcuiTestStatusCategory.ActivityStarting:
                    return LogLevel.Information;

                case XcuiTestStatusCategory.DebugMessageReceived:
                case XcuiTestStatusCategory.OutputReceived:
                    return LogLevel.Debug;

                // Categories not listed, such as the finished categories, map to None.
                default:
                    return LogLevel.None;
            }
        }

        /// <summary>
        /// Starts the XCUI test agent on the device.
        /// </summary>
        /// <param name="testBundleIdentifier">
        /// The bundle identifier for the test bundle, such as <c>com.apple.test.WebDriverAgentRunner-Runner</c>.
        /// </param>
        /// <param name="testModuleName">
        /// The module name for the test runner.
        /// </param>
        /// <param name="xctestVersion">
        /// The version of the XCTest package. You can learn the version number from for instance
        /// <c>/Developer/Library/Frameworks/XCTest.framework/version.plist</c>.
        /// </param>
        /// <param name="iosVersion">
        /// The version of iOS the device runs on. For more information, see <see cref="MobileDevice.ProductVersion"/>.
        /// </param>
        /// <param name="deviceId">
        /// The ID of the device on which to run the agent.
        /// </param>
        /// <param name="customConfiguration">
        /// Use these parameters to configure XCTest. You can find more information here: https://developer.apple.com/documentation/xctest/xctestconfiguration
        /// For insance WebdriverAgentXCTest needs "ReportAttachmentsBeforeCrash" to be set.
        /// </param>
        /// <param name="customEnvironment">
        /// Customer environment variables that should be provided to the test.
        /// </param>
        /// <param name="xcuiTestPlanTimeout">
        /// The amount of time, in seconds, to wait for the test agent to report certain status in the test plan.
        /// </param>
        /// <param name="progress">
        /// Returns the progress of the test run.
        /// </param>
        /// <param name="onXcuiTaskCreated">
        /// Returns the <see cref="Task"/> that runs the UI tests.
        /// </param>
        /// <param name="sendAppsToBackground">
        /// Sends the apps to the background, when the agent fails to background itself.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which can be used to cancel the right.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        /// <remarks>
        /// <para>
        /// This method performs the following actions sequentially:
        ///
        /// <list type="bullet">
        ///     <item>
        ///         <description>
        ///             Start the XCUI Test agent, and wait for it to start processing test cases.
        ///         </description>
        ///     </item>
        ///     <item>
        ///         <description>
        ///             Send the XCUI Test agent to the background by pressing the home button.
        ///             Wait for the XCUI Test agent to toggle the foreground state to send itself
        ///             to the background.
        ///         </description>
        ///     </item>
        ///     <item>
        ///         <description>
        ///             Wait for the XCUI Test agent to emit the <c>TestPlanStarted</c> event before returning.
        ///         </description>
        ///     </item>
        /// </list>
        /// </para>
        /// <para>
        /// After this method has finished, the XCUI Test agent is running on the device in the background,
        /// and ready to accept incoming commands.
        /// </para>
        /// </remarks>
        public virtual async Task<Task> Launch(string testBundleIdentifier, string testModuleName, AppleVersion xctestVersion, Version iosVersion, string deviceId, Dictionary<string, object> customConfiguration, Dictionary<string, object> customEnvironment, int xcuiTestPlanTimeout, Action<string> progress, Action<Task> onXcuiTaskCreated, Func<Task> sendAppsToBackground, CancellationToken cancellationToken)
        {
            this.sendAppsToBackground = sendAppsToBackground;

            // The four completion sources and their handlers are wired up before Run is started,
            // so that an event raised early in the run is not missed.
            TaskCompletionSource testPlanStarted = new TaskCompletionSource();
            EventHandler handler = (sender, e) => testPlanStarted.SetResult();
            this.TestPlanStarted += handler;

            TaskCompletionSource testPlanFailedToStart = new TaskCompletionSource();
            NSError? testPlanStartError = null;
            EventHandler<NSErrorEventArgs> testPlanFailedToStartHandler = (sender, e) =>
            {
                testPlanStartError = e.Error;
                testPlanFailedToStart.SetResult();
            };
            this.TestPlanFailedToStart += testPlanFailedToStartHandler;

            TaskCompletionSource agentToBackgroundSuccess = new TaskCompletionSource();
            EventHandler agentToBackgroundSuccessHandler = (sender, e) => agentToBackgroundSuccess.TrySetResult();
            this.ReceivedEnterBackgroundNotification += agentToBackgroundSuccessHandler;

            TaskCompletionSource agentToBackgroundFailed = new TaskCompletionSource();
            EventHandler agentToBackgroundFailedHandler = (sender, e) => agentToBackgroundFailed.SetResult();
            this.EnteringBackgroundFailed += agentToBackgroundFailedHandler;

            TimeSpan timeout = TimeSpan.FromSeconds(xcuiTestPlanTimeout);
            Task timeoutTask = Task.Delay(timeout);

            progress?.Invoke("Starting the agent...");
            Task xcuiTask = this.Run(testBundleIdentifier, testModuleName, xctestVersion, iosVersion, deviceId: deviceId, customConfiguration: customConfiguration, customEnvironment: customEnvironment, true, cancellationToken);
            onXcuiTaskCreated?.Invoke(xcuiTask);
            // The timer is restarted here, so the first wait measures from the moment the run task
            // exists, not from before setup.
            timeoutTask = Task.Delay(timeout);
            Task waitForFailureTask = agentToBackgroundFailed.Task;
            Task waitForSuccessTask = agentToBackgroundSuccess.Task;
            // Any of four outcomes ends this wait: the agent backgrounded itself, the watchdog
            // gave up, the timeout elapsed, or the run task itself completed or faulted.
            await Task.WhenAny(waitForFailureTask, waitForSuccessTask, timeoutTask, xcuiTask)
                .ConfigureAwait(false);
            // A fault in the run task is checked before the timeout, so the real failure is thrown
            // instead of a generic timeout.
            this.ThrowIfFaulted(xcuiTask);
            if (timeoutTask.IsCompleted)
            {
                throw new TimeoutException($"The agent did not report on its background status within the allotted timeframe of {timeout.TotalSeconds} s.");
            }
            // If the watchdog reported that the agent could not background itself, the home button
            // is pressed from here instead. The code then still waits below for the background
            // notification.
            if (waitForFailureTask.IsCompleted)
            {
                progress?.Invoke("Backgrounding the agent...");
                await this.SendAppsToBackground(cancellationToken)
                    .ConfigureAwait(false);
            }

            // This timeout task is shared by the wait for the background notification and the wait
            // for the test plan. Both waits together get one timeout budget from this point, and
            // cancelling the token also completes it.
            timeoutTask = Task.Delay(timeout, cancellationToken);
            await Task.WhenAny(timeoutTask, waitForSuccessTask, xcuiTask)
                .ConfigureAwait(false);
            this.ThrowIfFaulted(xcuiTask);
            if (!waitForSuccessTask.IsCompleted)
            {
                throw new TimeoutException($"The XCUI Test Agent failed to send itself to the background within the alotted timeframe of {timeout.TotalSeconds} s.");
            }

            // The plan may already have started before this point. Its completion source then
            // already holds a result, so this wait returns at once.
            await Task.WhenAny(timeoutTask, testPlanStarted.Task, testPlanFailedToStart.Task, xcuiTask)
                .ConfigureAwait(false);
            this.ThrowIfFaulted(xcuiTask);
            // A plan start error is checked before the timeout, so a reported failure wins over an
            // elapsed timer when both are complete.
            if (testPlanStartError != null)
            {
                throw new Exception($"Failed to start the device agent. {testPlanStartError}");
            }

            if (timeoutTask.IsCompleted)
            {
                throw new TimeoutException($"The test plan did not start on the mobile device within the allotted timeframe of {timeout.TotalSeconds} s.");
            }
            // The handlers are removed only after every check has passed.
            this.TestPlanStarted -= handler;
            this.TestPlanFailedToStart -= testPlanFailedToStartHandler;
            this.ReceivedEnterBackgroundNotification -= agentToBackgroundSuccessHandler;
            this.EnteringBackgroundFailed -= agentToBackgroundFailedHandler;
            // The returned task is the long-running test session, not the launch itself. Callers
            // await it separately to observe the end of the run.
            return xcuiTask;
        }

        /// <summary>
        /// Starts an XCUI test agent on the device.
        /// </summary>
        /// <param name="bundleIdentifier">
        /// The bundle identifier for the test bundle, such as <c>com.apple.test.WebDriverAgentRunner-Runner</c>.
        /// </param>
        /// <param name="testModuleName">
        /// The module to run tests from.
        /// </param>
        /// <param name="xctestVersion">
        /// The version of the XCTest package. You can learn the version number from for instance
        /// <c>/Developer/Library/Frameworks/XCTest.framework/version.plist</c>.
        /// </param>
        /// <param name="iosVersion">
        /// The version of iOS the device runs on. For more information, see <see cref="MobileDevice.ProductVersion"/>.
        /// </param>
        /// <param name="deviceId">
        /// The ID of the device on which to run the agent.
        /// </param>
        /// <param name="customConfiguration">
        /// Use these parameters to configure XCTest. You can find more information here: https://developer.apple.com/documentation/xctest/xctestconfiguration
        /// For insance WebdriverAgentXCTest needs "ReportAttachmentsBeforeCrash" to be set.
        /// </param>
        /// <param name="customEnvironment">
        /// Customer environment variables that should be provided to the test.
        /// </param>
        /// <param name="waitForExit">
        /// Specifies whether to wait for the XCUI Test agent to stop.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which can be used to cancel a test. If this token is cancelled,
        /// the WebDriver is closed.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public virtual async Task Run(string bundleIdentifier, string testModuleName, AppleVersion xctestVersion, Version iosVersion, string deviceId, Dictionary<string, object> customConfiguration, Dictionary<string, object> customEnvironment, bool waitForExit, CancellationToken cancellationToken)
        {
            if (xctestVersion == null)
            {
                throw new ArgumentNullException(nameof(xctestVersion));
            }

            // IsXCTRunner reads this later to recognise the runner process, so it has to be set
            // before any debug messages arrive.
            this.moduleName = testModuleName;
            Guid xctestSessionIdentifier = Guid.NewGuid();
            string? testConfigurationFileName = null;

            GetVersionParameters(xctestVersion, iosVersion, out XctestConfigurationFormat testConfigurationFormat, out int protocolVersion);
            this.logger.LogInformation($"Using XCTest version {xctestVersion} on iOS version {iosVersion}, test configuration format {testConfigurationFormat} and protocol version {protocolVersion}");

            InstalledApp app;
            using (var installationProxy = await this.managedContext.ConnectToInstallationProxy(deviceId, cancellationToken).ConfigureAwait(false))
            {
                var apps = await installationProxy.GetInstalledApps(new Collection<string>() { bundleIdentifier }, cancellationToken).ConfigureAwait(false);

                // Only the requested bundle is queried, so a missing key means the app is not
                // installed.
                if (!apps.ContainsKey(bundleIdentifier))
                {
                    throw new InvalidOperationException($"The app {bundleIdentifier} is not installed on the device {deviceId}");
                }

                app = apps[bundleIdentifier];
            }

            // A configuration file is written only for XCTest below 12. For 12 and later,
            // testConfigurationFileName stays null and null is passed on as the configuration
            // path.
            if (xctestVersion.Major < 12)
            {
                // iOS 12 has moved the location where the xctestconfiguration is stored. When it was
                // stored in /tmp, iOS 12 devices would complain that they were not allowed to access
                // the /tmp directory.
                using var houseArrest = await this.managedContext.ConnectToHouseArrest(deviceId, cancellationToken).ConfigureAwait(false);
                using var ms = new MemoryStream();

                using var client = await houseArrest.OpenAppStorage(bundleIdentifier, cancellationToken).ConfigureAwait(false);
                XctestConfiguration? configuration = null;
                // Only Version1 and Version2 are handled. Formats are derived by
                // GetVersionParameters, which returns only these two.
                switch (testConfigurationFormat)
                {
                    case XctestConfigurationFormat.Version1:
                        configuration = new XctestConfiguration(XctestConfigurationFormat.Version1)
                        {
                            BaselineFileRelativePath = null,
                            BaselineFileURL = null,
                            DisablePerformanceMetrics = false,
                            InitializeForUITesting = true,
                            PathToXcodeReportingSocket = null,
                            ProductModuleName = testModuleName,
                            ReportActivities = true,
                            ReportResultsToIDE = true,
                            SessionIdentifier = xctestSessionIdentifier,
                            TargetApplicationBundleID = null,
                            TargetApplicationPath = null,
                            TestBundleRelativePath = null,
                            TestBundleURL = new Uri($"file://{app.Path}/PlugIns/{testModuleName}.xctest"),
                            TestsMustRunOnMainThread = true,
                            TestsToRun = null,
                            TestsToSkip = null,
                            TreatMissingBaselinesAsFailures = false
                        };

                        break;

                    case XctestConfigurationFormat.Version2:
                        configuration = new XctestConfiguration(XctestConfigurationFormat.Version2)
                        {
                            TargetApplicationArguments = new(),
                            GatherLocalizableStringsData = false,

                            FormatVersion = XctestConfigurationFormat.Version2,
                            TestsMustRunOnMainThread = true,
                            DisablePerformanceMetrics = false,
                            TestApplicationDependencies = new Dictionary<string, object>()
                            {
                                { bundleIdentifier, "/Users/builduser/Library/Developer/Xcode/DerivedData/WebDriverAgent-aeljvymjwzfyovdcxqozoalllcfk/Build/Products/Debug-iphoneos/WebDriverAgentRunner-Runner.app" }
                            },
                            InitializeForUITesting = true,
                            SystemAttachmentLifetime = XCTAttachmentLifetime.DeleteAlways,
                            ReportActivities = true,
                            TreatMissingBaselinesAsFailures = false,
                            TestBundleURL = new Uri($"file://{app.Path}/PlugIns/{testModuleName}.xctest"),
#pragma warning disable CA1861 // Prefer 'static readonly' fields over constant array arguments
                            AggregateStatisticsBeforeCrash = new InstrumentsMutableDictionary()
                            {
                                { "XCSuiteRecordsKey", new InstrumentsMutableDictionary() }
                            },
#pragma warning restore CA1861 // Prefer 'static readonly' fields over constant array arguments
                            EmitOSLogs = false,
                            SessionIdentifier = xctestSessionIdentifier,
                            TestsDrivenByIDE = false,
                            AutomationFrameworkPath = "/Developer/Library/PrivateFrameworks/XCTAutomationSupport.framework",
                            TestExecutionOrdering = 0,
                            ProductModuleName = testModuleName,
                            UserAttachmentLifetime = XCTAttachmentLifetime.DeleteOnSuccess,
                            ReportResultsToIDE = true,
                        };
                        break;
                }

                configuration.Save(ms, NSKeyedArchiveOrder.Default);

                // Now that we saved the configuration, reset the stream to point to the beginning
                // of the stream.
                ms.Position = 0;

                // The session GUID is put in the file name so that concurrent or repeated sessions
                // do not overwrite each other's configuration. Example: module "Foo" gives
                // /tmp/Foo-<GUID in upper case>.xctestconfiguration.
                testConfigurationFileName = $"/tmp/{testModuleName}-{xctestSessionIdentifier.ToString().ToUpper()}.xctestconfiguration";

                // The AFC client uploads from a file, so the configuration goes through a
                // temporary file.
                string localConfigurationFileName = Path.GetTempFileName();
                try
                {
                    File.WriteAllBytes(localConfigurationFileName, ms.ToArray());
                    await client.UploadFile(localConfigurationFileName, testConfigurationFileName, progress: null, cancellationToken: cancellationToken).ConfigureAwait(false);
                }
                finally
                {
                    File.Delete(localConfigurationFileName);
                }

                using var stream = new MemoryStream();

                await client.DownloadFile(testConfigurationFileName, stream, cancellationToken: cancellationToken).ConfigureAwait(false);
            }

            string clientName = XcodebuildPath;
            // The session GUID prefixes the client ID, so each session gets a distinct ID.
            string clientId = $"{xctestSessionIdentifier}-3700-00000B2CC79C4032";

            await this.RunInner(xctestSessionIdentifier, clientId, clientName, deviceId, protocolVersion, xctestVersion, app, testModuleName, testConfigurationFileName, customConfiguration, customEnvironment, waitForExit, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Starts an XCUI test agent on the device.
        /// </summary>
        /// <param name="xctestSessionIdentifier">
        /// A <see cref="Guid"/> which identifies the XCTest session.
        /// </param>
        /// <param name="clientId">
        /// The ID of the client which identifies the client (XCTest) which is running on the device.
        /// </param>
        /// <param name="clientName">
        /// The name of the client which identifies the client (eg. XCTest) which is running on the device.
        /// </param>
        /// <param name="udid">
        /// The UDID of the device on which to run the agent.
        /// </param>
        /// <param name="protocolVersion">
        /// The protocol version of for the specified <paramref name="xctestVersion"/>.
        /// </param>
        /// <param name="xctestVersion">
        /// The version of the XCTest package. You can learn the version number from for instance
        /// <c>/Developer/Library/Frameworks/XCTest.framework/version.plist</c>.
        /// </param>
        /// <param name="app">
        /// Defines the <see cref="InstalledApp"/> which defines the XCTest UI target.
        /// </param>
        /// <param name="testModuleName">
        /// The módule name of the bundle that will be executed.
        /// </param>
        /// <param name="testConfigurationPath">
        /// The path to the test configuration file, such as <c>/tmp/WebDriverAgentRunner-Runner.xctestconfiguration</c>.
        /// </param>
        /// <param name="customConfiguration">
        /// Use these parameters to configure XCTest. You can find more information here: https://developer.apple.com/documentation/xctest/xctestconfiguration
        /// For insance WebdriverAgentXCTest needs "ReportAttachmentsBeforeCrash" to be set.
        /// </param>
        /// <param name="customEnvironment">
        /// Customer environment variables that should be provided to the test.
        /// </param>
        /// <param name="waitForExit">
        /// Specifies whether to wait for the XCUI Test agent to stop.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which can be used to cancel a test. If this token is cancelled,
        /// the WebDriver is closed.
        /// </param>
        /// <param name="knownXcuitBundleIds">
        /// When killing openstep processes, this list is used to verify which processes are XCUIT bundles and should be avoided
        /// if they are running as any subprocesses of their own.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public virtual async Task RunInner(Guid xctestSessionIdentifier, string clientId, string clientName, string udid, int protocolVersion, AppleVersion xctestVersion, InstalledApp app, string testModuleName, string testConfigurationPath, Dictionary<string, object> customConfiguration, Dictionary<string, object> customEnvironment, bool waitForExit, CancellationToken cancellationToken, List<string>? knownXcuitBundleIds = null)
        {
            this.logger.LogInformation($"Starting an Xcode UI Test on device {udid}");

            using IMuxerDeviceClient muxerClient = this.managedContext.CreateMuxerDeviceClient();

            // The device is looked up first, so that an unknown udid fails before any service is
            // started.
            MuxerDevice device = await muxerClient.GetDevice(udid, cancellationToken).ConfigureAwait(false);

            AppleVersion? iosVersion = null;

            // The lockdown client is disposed even when the session or version query throws.
            using (Managed.ILockdownClient lockdownClient = await this.managedContext.ConnectToLockdown(device, cancellationToken).ConfigureAwait(false))
            {
                // Reading the build version requires a lockdown session with the pairing record.
                // The session is stopped again once the version has been read.
                await lockdownClient.StartSession(cancellationToken).ConfigureAwait(false);
                string buildVersion = await lockdownClient.GetBuildVersion(cancellationToken).ConfigureAwait(false);
                // From here on, the iOS version comes from the device's build version rather than
                // from the caller.
                iosVersion = AppleVersion.Parse(buildVersion);
                await lockdownClient.StopSession(cancellationToken).ConfigureAwait(false);
            }

            // When we kill the test process,
            // We need to avoid killing the other test processes as well.
            // We detect the other test processes via their bundle identifiers,
            // that's why this list is necessary
            List<string> knownXcuitBundleIdsComputed = knownXcuitBundleIds ?? new List<string>()
            {
                "com.apple.test.WebDriverAgentRunner-Runner",
                WebDriverAgentXcuiTestBundle
            };
            using IXcuiTestRunner runner = await XcuiTestRunner.Create(muxerClient, device, iosVersion, xctestVersion, knownXcuitBundleIdsComputed, cancellationToken).ConfigureAwait(false);
            await this.RunInner(xctestSessionIdentifier, clientId, clientName, udid, iosVersion, xctestVersion, protocolVersion, app, testModuleName, testConfigurationPath, customConfiguration, customEnvironment, waitForExit, runner, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Stops the XCUI test agent on the device.
        /// </summary>
        /// <param name="cancellationToken">
        ///  A <see cref="CancellationToken"/> which can be used to cancel the request.
        ///  If this token is cancelled, the message will not be sent.
        /// </param>
        /// <returns>
        ///  The <see cref="Task"/> which is running the XCUItest server.
        /// </returns>
        public Task Stop(CancellationToken cancellationToken)
        {
            // Only valid after Run(runner, ...) has stored the runner.
            return this.runner.Stop(cancellationToken);
        }

        /// <summary>
        /// Sends the XCui test apps to the background, as if the home key was pressed.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which can be used to cancel the request.
        /// If this token is cancelled, the message will not be sent.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public async Task SendAppsToBackground(CancellationToken cancellationToken)
        {
            // The hook given to Launch does the work, for example by starting another app.
            if (this.sendAppsToBackground == null)
            {
                throw new InvalidOperationException("No way to send the apps to the background was given to Launch.");
            }

            cancellationToken.ThrowIfCancellationRequested();
            await this.sendAppsToBackground().ConfigureAwait(false);
        }

        /// <summary>
        /// Starts an XCUI test agent on the device.
        /// </summary>
        /// <param name="xctestSessionIdentifier">
        /// A <see cref="Guid"/> which identifies the XCTest session.
        /// </param>
        /// <param name="clientId">
        /// The ID of the client which identifies the client (eg. XCTest) which is running on the device.
        /// </param>
        /// <param name="clientName">
        /// The name of the client which identifies the client (eg. XCTest) which is running on the device.
        /// </param>
        /// <param name="udid">
        /// The UDID of the device on which to run the agent.
        /// </param>
        /// <param name="iosVersion">
        /// The version of iOS to which the device is running.
        /// </param>
        /// <param name="xctestVersion">
        /// The version of the XCTest package. You can learn the version number from for instance
        /// <c>/Developer/Library/Frameworks/XCTest.framework/version.plist</c>.
        /// </param>
        /// <param name="protocolVersion">
        /// The protocol version of for the specified <paramref name="xctestVersion"/>.
        /// </param>
        /// <param name="testBundle">
        /// Defines the <see cref="InstalledApp"/> which defines the XCTest UI target.
        /// </param>
        /// <param name="testModuleName">
        /// The module to for which to run tests.
        /// </param>
        /// <param name="testConfigurationPath">
        /// The path to the test configuration file, such as <c>/tmp/WebDriverAgentRunner-Runner.xctestconfiguration</c>.
        /// </param>
        /// <param name="customConfiguration">
        /// Use these parameters to configure XCTest. You can find more information here: https://developer.apple.com/documentation/xctest/xctestconfiguration
        /// For insance WebdriverAgentXCTest needs "ReportAttachmentsBeforeCrash" to be set.
        /// </param>
        /// <param name="customEnvironment">
        /// Customer environment variables that should be provided to the test.
        /// </param>
        /// <param name="waitForExit">
        /// Specifies whether to wait for the XCUI Test agent to stop.
        /// </param>
        /// <param name="runner">
        /// The <see cref="XcuiTestRunner"/> which runs the test on the remote device.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which can be used to cancel a test. If this token is cancelled,
        /// the WebDriver is closed.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public virtual async Task RunInner(Guid xctestSessionIdentifier, string clientId, string clientName, string udid, AppleVersion iosVersion, AppleVersion xctestVersion, int protocolVersion, InstalledApp testBundle, string testModuleName, string testConfigurationPath, Dictionary<string, object> customConfiguration, Dictionary<string, object> customEnvironment, bool waitForExit, IXcuiTestRunner runner, CancellationToken cancellationToken)
        {
            if (runner == null)
            {
                throw new ArgumentNullException(nameof(runner));
            }
            if (testBundle == null)
            {
                throw new ArgumentNullException(nameof(testBundle));
            }

            Stopwatch timer = new Stopwatch();
            timer.Start();

            // The runner's output is sent both as a status update and as an OutputReceived event.
            runner.OutputReceived += (sender, e) => this.OnStatusUpdate(XcuiTestStatusCategory.OutputReceived, e.ToString());
            runner.OutputReceived += this.OnOutputReceived;

            this.logger.LogInformation($"Launching the test process on device {udid}");
            await runner.PrepareToConnect(testBundle.BundleIdentifier, cancellationToken).ConfigureAwait(false);

            this.logger.LogInformation($"Connecting the controller for device {udid}");

            // This instance is the sink of both, registered before any session starts, so that
            // no callbacks are lost.
            using (IXcuiTestClient client = await this.managedContext.ConnectToXcuiTestClient(udid, iosVersion, xctestVersion, this, cancellationToken).ConfigureAwait(false))
            using (IXcuiTestController controller = await this.managedContext.ConnectToXcuiTestController(udid, iosVersion, xctestVersion, this, cancellationToken).ConfigureAwait(false))
            {

                this.logger.LogDebug($"Connected the controller and client for device {udid}");

                this.logger.LogInformation($"Initiating a session on device {udid}");

                ConfiguredTaskAwaitable waitForTestBundleReadyTask;
                int pid;

                // In iOS version 10 and later, the flow of messages is different.
                if (protocolVersion < 29)
                {
                    await client.InitiateSession(xctestSessionIdentifier, clientId, clientName, protocolVersion, cancellationToken).ConfigureAwait(false);
                    // The wait for the ready message is created before the process is launched,
                    // because the message can arrive while Connect is still running.
                    waitForTestBundleReadyTask = client.WaitForTestBundleReady(xctestSessionIdentifier, null, testBundle, null, protocolVersion, customConfiguration, cancellationToken).ConfigureAwait(false);
                    pid = await runner.Connect(testBundle, testModuleName, testConfigurationPath, this.FrameworksPath, xctestSessionIdentifier, customEnvironment, cancellationToken).ConfigureAwait(false);
                    this.logger.LogInformation($"Launched the test process on device {udid}, with process ID {pid}");
                    this.logger.LogInformation($"Waiting for the test bundle to be ready on device {udid}. Elapsed time: {timer.ElapsedMilliseconds} ms.");
                    await waitForTestBundleReadyTask;
                    this.logger.LogInformation($"The test bundle is ready on device {udid}. Elapsed time: {timer.ElapsedMilliseconds} ms.");
                    this.logger.LogInformation($"Initiating a control session on device {udid}");
                    await controller.InitiateControlSession(pid, testBundle, protocolVersion, cancellationToken).ConfigureAwait(false);
                    this.logger.LogInformation($"Successfully initiated a control session on device {udid}");
                }
                else
                {
                    // Here we start another ctrl session, this time with another protocol version (35 instead of 22)
                    this.logger.LogInformation($"Initiating a control session on device {udid}");
                    // For protocol 29 and later, the control session starts first without a
                    // process ID, and the test session is authorized later with the process ID.
                    await controller.InitiateControlSession(testBundle, protocolVersion, cancellationToken).ConfigureAwait(false);
                    this.logger.LogInformation($"Successfully initiated a control session on device {udid}");

                    // Connect is started without being awaited, so the process launch overlaps
                    // with InitiateSession and the ready-wait below.
                    Task<int> runnerConnectTask = runner.Connect(testBundle, testModuleName, testConfigurationPath, FrameworksPath, xctestSessionIdentifier, customEnvironment, cancellationToken);

                    // After which we send a _IDE_initiateSessionWithIdentifier:capabilities: request to the server
                    await client.InitiateSession(xctestSessionIdentifier, clientId, clientName, protocolVersion, cancellationToken).ConfigureAwait(false);

                    // We also listen to _XCT_testBundleReadyWithProtocolVersion:minimalVersion:
                    waitForTestBundleReadyTask = client.WaitForTestBundleReady(xctestSessionIdentifier, testModuleName, testBundle, "/Users/builduser/Library/Developer/Xcode/DerivedData/WebDriverAgent-aeljvymjwzfyovdcxqozoalllcfk/Build/Products/Release-iphoneos/WebDriverAgentRunner-Runner.app", protocolVersion, customConfiguration, cancellationToken).ConfigureAwait(false);

                    // Wait for both messages to finish.
                    // Note that we do _not_ know how long it'll take XCUITest_Runner.app to finish booting.
                    // To overcome this issue, we'll need to wait for the message
                    // _XCT_testBundleReadyWithProtocolVersion:minimalVersion,
                    // that we get handled in the XCTestManager_IDEInterface handler, to be delivered.
                    // Once this message is delivered, we'll know the process has been started successfully.
                    pid = await runnerConnectTask.ConfigureAwait(false);
                    this.logger.LogInformation($"Launched the test process on device {udid}, with process ID {pid}");
                    this.logger.LogInformation($"Waiting for the test bundle to be ready on device {udid}. Elapsed time: {timer.ElapsedMilliseconds} ms.");

                    await waitForTestBundleReadyTask;
                    this.logger.LogInformation($"The test bundle is ready on device {udid}. Elapsed time: {timer.ElapsedMilliseconds} ms.");

                    // Initiate a control session again, but now with the testrunner's pid
                    await controller.AuthorizeTestSession(pid, testBundle, protocolVersion, cancellationToken).ConfigureAwait(false);
                }

                // Start executing tests
                this.logger.LogInformation($"Starting a test plan on device {udid}");
                var error = await client.StartExecutingTestPlan(protocolVersion, cancellationToken).ConfigureAwait(false);
                // A null error means the plan started. Launch waits for this event or for
                // TestPlanFailedToStart.
                if (error == null)
                {
                    this.SetTestPlanStarted();
                    this.logger.LogInformation($"Successfully started the test plan on device {udid}");
                }
                else
                {
                    this.TestPlanFailedToStart?.Invoke(this, new NSErrorEventArgs(error));
                    this.logger.LogError($"The test plan failed to start on device {udid}. {error}.");
                }

                // When waitForExit is set, both channels and the runner are awaited inside the
                // using block, so the client and controller stay alive until they close.
                if (waitForExit)
                {
                    // Wait for the tests to finish
                    await Task.WhenAll(
                        client.ReadProgress(cancellationToken),
                        controller.ReadProgress(cancellationToken),
                        this.Run(runner, protocolVersion, cancellationToken)
                        );
                }
            }
        }

        /// <summary>
        /// Informs subscribers that the test plan has received.
        /// </summary>
        public void SetTestPlanStarted()
        {
            this.TestPlanStarted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Runs tests on the device.
        /// </summary>
        /// <param name="runner">
        /// Defines the <see cref="IXcuiTestRunner"/> who is running the test.
        /// </param>
        /// <param name="protocolVersion">
        /// Defines the protocol version to use.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which can be used to cancel a test. If this token is cancelled,
        /// the WebDriver is closed.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public virtual async Task Run(IXcuiTestRunner runner, int protocolVersion, CancellationToken cancellationToken)
        {
            // Stop relies on this field, so Stop can only be called after this method has been
            // entered.
            this.runner = runner;
            await this.runner.Run(protocolVersion, cancellationToken);
        }

        /// <summary>
        /// A watchdog that ensures the agent sends itself to the background properly.
        /// </summary>
        /// <returns>
        /// A <see cref="Task"/> which returns a value when the agent has sent itself to the background, or
        /// when the agent was unable to send itself to the background.
        /// </returns>
        public async Task EnterBackgroundWatchdog()
        {
            TaskCompletionSource backgroundNotificationReceived = new TaskCompletionSource();

            // Do something when we receive "received_enter_background_notification"
            EventHandler handler = (sender, e) =>
            {
                this.logger.LogInformation("The agent was successfully sent to the background.");
                backgroundNotificationReceived.TrySetResult();
            };

            this.ReceivedEnterBackgroundNotification += handler;

            // The agent has ten seconds from the home-button message to report that it is in the
            // background. After that, EnteringBackgroundFailed is raised, which Launch answers by
            // pressing home itself.
            TimeSpan timeout = TimeSpan.FromSeconds(10);
            Task delay = Task.Delay(timeout);
            await Task.WhenAny(delay, backgroundNotificationReceived.Task).ConfigureAwait(false);

            // If both tasks completed, the delay wins and a failure is reported anyway.
            if (delay.IsCompleted)
            {
                this.logger.LogError("The agent failed to send itself to the background.");
                this.EnteringBackgroundFailed?.Invoke(this, EventArgs.Empty);
            }

            this.ReceivedEnterBackgroundNotification -= handler;
        }

        public bool IsXCTRunner(string processName)
        {
            // This matches either the module name with "-Runner" appended or "XCTRunner", ignoring
            // case. For example, module "WebDriverAgentRunner" matches process
            // "webdriveragentrunner-runner".
            return string.Equals(this.moduleName + "-Runner", processName, StringComparison.OrdinalIgnoreCase) || string.Equals("XCTRunner", processName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Handles debug messages, and launches events if need be.
        /// </summary>
        /// <param name="message">
        /// The received message.
        /// </param>
        public void OnDebugMessageReceived(string message)
        {
            TestFrameworkDebugMessage debugMessage = TestFrameworkDebugMessageParser.Parse(message);

            if (this.IsXCTRunner(debugMessage.Process))
            {
                if (debugMessage.Message != null)
                {
                    // The comparison is exact and ordinal, including the trailing newline. Any
                    // change in the text from the device means the watchdog is not started.
                    if (string.Equals(debugMessage.Message, "Hitting home button to enter background.\n"))
                    {
#pragma warning disable CS4014
                        // The watchdog is not awaited on purpose, so the message handler returns
                        // at once while the watchdog runs on by itself.
                        this.EnterBackgroundWatchdog();
#pragma warning restore CS4014 
                        this.logger.LogDebug("The agent is sending itself to the background.");
                        this.EnteringBackground?.Invoke(this, EventArgs.Empty);
                    }
                }
            }

            // Every debug message is forwarded, not only those from the runner.
            this.DebugMessageReceived?.Invoke(this, new TestFrameworkDebugMessageEventArgs()
            {
                Message = debugMessage
            });
        }

        /// <summary>
        /// Handles debug messages, and launches events if need be.
        /// </summary>
        /// <param name="category">
        /// The category in which the status message was reported.
        /// </param>
        /// <param name="message">
        /// The received message.
        /// </param>
        public void OnStatusUpdate(XcuiTestStatusCategory category, string message)
        {
            this.logger.LogInformation($"Got a status update: {category}: {message}");

            if (this.StatusUpdate != null)
            {
                this.StatusUpdate(this, new StatusEventArgs()
                {
                    Category = category,
                    Message = message,
                    Level = GetLevel(category)
                });
            }
        }

        /// <summary>
        /// Handles output the test agent sends to the console.
        /// </summary>
        /// <param name="sender">
        /// The sender of the message.
        /// </param>
        /// <param name="e">
        /// A <see cref="EventArgs"/> object which contains the event parameters.
        /// </param>
        public void OnOutputReceived(object sender, OutputReceivedEventArgs e)
        {
            this.OutputReceived?.Invoke(sender, e);
        }

        /// <summary>
        /// Throws the inner task, if the task was faulted.
        /// </summary>
        /// <param name="task">
        /// The task to monitor for faulting status.
        /// </param>
        public void ThrowIfFaulted(Task task)
        {
            // A null task, or one that has not faulted, is ignored.
            if ((task != null) && task.IsFaulted)
            {
                throw this.Unwrap(task.Exception);
            }
        }

        public Exception Unwrap(AggregateException exception)
        {
            if (exception == null)
            {
                throw new ArgumentNullException(nameof(exception));
            }

            // Only the first inner exception is kept. Nested aggregates are unwrapped until a
            // non-aggregate is reached.
            Exception inner = exception.InnerException;

            if (inner is AggregateException innerAgg)
            {
                return this.Unwrap(innerAgg);
            }

            return inner;
        }

        /// <summary>
        /// A debug message was received from the XCTest.
        /// </summary>
        /// <param name="sender">
        /// The sender of the message.
        /// </param>
        /// <param name="e">
        /// A <see cref="EventArgs"/> object which contains the event parameters.
        /// </param>
        void IXcuiTestControllerEventSink.DebugMessageReceived(object sender, DebugMessageEventArgs e)
        {
            this.OnStatusUpdate(XcuiTestStatusCategory.DebugMessageReceived, e.Message);
        }

        /// <summary>
        /// An activity was finished on the device.
        /// </summary>
        /// <param name="sender">
        /// The sender of the message.
        /// </param>
        /// <param name="e">
        /// A <see cref="ActivityEventArgs"/> object which contains the event parameters.
        /// </param>
        void IXcuiTestClientEventSink.ActivityFinished(object sender, ActivityEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            this.OnStatusUpdate(XcuiTestStatusCategory.ActivityFinished, e.ToString());
        }

        /// <summary>
        /// An activity was started on the device.
        /// </summary>
        /// <param name="sender">
        /// The sender of the message.
        /// </param>
        /// <param name="e">
        /// A <see cref="ActivityEventArgs"/> object which contains the event parameters.
        /// </param>
        void IXcuiTestClientEventSink.ActivityStarting(object sender, ActivityEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            this.OnStatusUpdate(XcuiTestStatusCategory.ActivityStarting, e.ToString());
        }

        /// <summary>
        /// A debug message was received from the XCTest client.
        /// </summary>
        /// <param name="sender">
        /// The sender of the message.
        /// </param>
        /// <param name="e">
        /// A <see cref="EventArgs"/> object which contains the event parameters.
        /// </param>
        void IXcuiTestClientEventSink.DebugMessageReceived(object sender, DebugMessageEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            this.OnStatusUpdate(XcuiTestStatusCategory.DebugMessageReceived, e.Message);
            // Client debug messages go both to status updates and to the background detection.
            // Controller debug messages, by contrast, go only to status updates.
            this.OnDebugMessageReceived(e.Message);
        }

        /// <summary>
        /// Can happen when debugging an application on the device.
        ///
        /// Flags:               268435456 ( 0x10000000 )
        /// Identifier:          VVVVVVVV-VVVV-VVVV-VVVV-VVVVVVVVVVVV/Apple/Apple.swift:1010:9
        /// Test Name:           Apple.testProfile()
        /// Test Status:         Started
        /// Duration:            0.00 seconds
        /// </summary>
        /// <param name="sender">
        /// The sender of the message.
        /// </param>
        /// <param name="e">
        /// A <see cref="EventArgs"/> object which contains the event parameters.
        /// </param>
        void IXcuiTestClientEventSink.TestCaseStarted(object sender, TestCaseStartedEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            this.OnStatusUpdate(XcuiTestStatusCategory.TestCaseStarted, e.ToString());
        }

        /// <summary>
        /// Can happen when debugging an application on the device.
        ///
        /// Identifier:          VVVVVVVV-VVVV-VVVV-VVVV-VVVVVVVVVVVV/Apple/Apple.swift:1010:9
        /// Test Name:           Apple.testProfile()
        /// Test Status:         Success
        /// Duration:            1.91 seconds
        /// </summary>
        /// <param name="sender">
        /// The sender of the message.
        /// </param>
        /// <param name="e">
        /// A <see cref="EventArgs"/> object which contains the event parameters.
        /// </param>
        void IXcuiTestClientEventSink.TestCaseFinished(object sender, TestCaseFinishedEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            this.OnStatusUpdate(XcuiTestStatusCategory.TestCaseFinished, e.ToString());
        }

        /// <summary>
        /// The test plan has finished.
        /// </summary>
        /// <param name="sender">
        /// The sender of the message.
        /// </param>
        /// <param name="e">
        /// A <see cref="EventArgs"/> object which contains the event parameters.
        /// </param>
        void IXcuiTestClientEventSink.TestPlanFinished(object sender, EventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            this.OnStatusUpdate(XcuiTestStatusCategory.TestPlanFinished, e.ToString());
        }

        /// <summary>
        /// The test started.
        /// </summary>
        /// <param name="sender">
        /// The sender of the message.
        /// </param>
        /// <param name="e">
        /// A <see cref="EventArgs"/> object which contains the event parameters.
        /// </param>
        void IXcuiTestClientEventSink.TestPlanStarted(object sender, EventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            this.OnStatusUpdate(XcuiTestStatusCategory.TestPlanStarted, e.ToString());
        }

        /// <summary>
        /// A test suite was started on the device.
        /// </summary>
        /// <param name="sender">
        /// The sender of the message.
        /// </param>
        /// <param name="e">
        /// A <see cref="EventArgs"/> object which contains the event parameters.
        /// </param>
        void IXcuiTestClientEventSink.TestSuiteStarted(object sender, TestSuiteStartedEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            this.OnStatusUpdate(XcuiTestStatusCategory.TestSuiteStarted, e.ToString());

            // Here, 2019-06-12 14:59:42.121 xcodebuild[82969:23308815] received_enter_background_notification: { kXCTestIdentifier = "Dalrilor Wrapper"; }
            this.ReceivedEnterBackgroundNotification?.Invoke(sender, e);
        }

        /// <summary>
        /// A test suite has finished on the device.
        /// </summary>
        /// <param name="sender">
        /// The sender of the message.
        /// </param>
        /// <param name="e">
        /// A <see cref="EventArgs"/> object which contains the event parameters.
        /// </param>
        void IXcuiTestClientEventSink.TestSuiteFinished(object sender, TestSuiteFinishedEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            this.OnStatusUpdate(XcuiTestStatusCategory.TestSuiteFinished, e.ToString());
        }

        /// <summary>
        /// Failed to initialize the UI testing framework.
        /// </summary>
        /// <param name="sender">
        /// The sender of the message.
        /// </param>
        /// <param name="e">
        /// Defines the event parameters.
        /// </param>
        void IXcuiTestClientEventSink.UITestingInitializationFailed(object sender, NSErrorEventArgs e)
        {
        }

        /// <summary>
        /// The device is initializing XCUI UI testing.
        /// </summary>
        /// <param name="sender">
        /// The sender of the message.
        /// </param>
        /// <param name="e">
        /// A <see cref="EventArgs"/> object which contains the event parameters.
        /// </param>
        void IXcuiTestClientEventSink.UITestingInitializing(object sender, EventArgs e)
        {
            // Initialization is reported with an empty message, and it maps to the Information log
            // level.
            this.OnStatusUpdate(XcuiTestStatusCategory.UITestingInitialized, string.Empty);
        }
    }
}
