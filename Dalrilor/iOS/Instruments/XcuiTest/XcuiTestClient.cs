using Microsoft.Extensions.Logging;
using Dalrilor.iOS.Instruments.Channels;
using Dalrilor.iOS.Instruments.Channels.XCTestManagerIDEInterface;
using Dalrilor.iOS.Instruments.Dtx;
using Dalrilor.iOS.Instruments.RemoteServer;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.iOS.Instruments.XcuiTest
{
    /// <summary>
    /// The main client used for interaction with XCUITest interactions on iOS devices. Can be used as a part of
    /// automation tooling, but not if you want to run tests on iOS devices from Xcode.
    /// </summary>
    public class XcuiTestClient : IDisposable
    {
        private readonly TestManagerClient testManagerClient;
        private readonly ILogger logger;
        private readonly ILoggerFactory loggerFactory;

        /// <summary>
        /// The lifetime of XCTAttachment objects added by the developer.
        /// </summary>
        public XCTAttachmentLifetime UserAttachmentLifetime { get; set; } = XCTAttachmentLifetime.DeleteOnSuccess;

        /// <summary>
        /// The lifetime of XCTAttachment objects added by the system.
        /// </summary>
        public XCTAttachmentLifetime SystemAttachmentLifetime { get; set; } = XCTAttachmentLifetime.DeleteAlways;

        /// <summary>
        /// Initializes a new instance of the <see cref="XcuiTestClient"/> class.
        /// </summary>
        /// <param name="testManagerClient">
        /// The <see cref="TestManagerClient"/> which serves as the underlying communication mechanism
        /// between the host and the device.
        /// </param>
        /// <param name="logger">
        /// A logger which can be used to log debugging information and errors.
        /// </param>
        /// <param name="loggerFactory">
        /// A factory object which can be used to create <see cref="ILogger"/>s for the individual
        /// DTX channels which are used to interact with XCUITests running on the device.
        /// </param>
        public XcuiTestClient(TestManagerClient testManagerClient, ILogger<XcuiTestClient> logger, ILoggerFactory loggerFactory)
        {
            // The null checks run in declaration order, so a call with several null arguments
            // reports testManagerClient first; the protected constructor leaves all three fields
            // null, so members that use them fail on an instance built that way.
            this.testManagerClient = testManagerClient ?? throw new ArgumentNullException(nameof(testManagerClient));
            this.loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XcuiTestClient"/> class. 
        /// </summary>
        /// <remarks>
        /// This constructor is used solely for unit testing.
        /// </remarks>
        protected XcuiTestClient()
        {
        }

        /// <summary>
        /// A <see cref="XCTestManagerIDEInterfaceChannel"/> which can be used to directly interact with
        /// the underlying communication channel between the host and the iOS device.
        /// </summary>
        public virtual XCTestManagerIDEInterfaceChannel? XCTestManagerIDEInterfaceChannel { get; set; }

        /// <summary>
        /// Gets or sets a callback class which is used whenever an event occurs in the communication
        /// between the host and the iOS device.
        /// </summary>
        public IXcuiTestClientEventSink? XcuiTestClientEventSink { get; set; }

        /// <summary>
        /// Instructs the local test client to initiate a new XCTest session on the remote iOS device.
        /// </summary>
        /// <param name="identifier">
        /// The unique identifier of the XCTest session. Should be different for each session.
        /// </param>
        /// <param name="client">
        /// A string describing the name of the client which requests the session.
        /// </param>
        /// <param name="path">
        /// The path of the system bundle, for example /Developer/Library/PrivateFrameworks/XCTest.framework/.
        /// </param>
        /// <param name="protocolVersion">
        /// The minimum version of the protocol which is supported by the client.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which can be used to cancel the asynchronous operation.
        /// The default value is <see cref="CancellationToken.None"/>.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public virtual async Task InitiateSession(Guid identifier, string client, string path, int protocolVersion, CancellationToken cancellationToken)
        {
            using XCTestManagerIDEInterfaceChannel daemonConnectionInterface = await this.testManagerClient.RequestChannel<XCTestManagerIDEInterfaceChannel>(1, "dtxproxy:XCTestManager_IDEInterface:XCTestManager_DaemonConnectionInterface", cancellationToken);

            // Only the Xcode major version picks the handshake; minor and patch numbers play no
            // part, so 12.0 and later all try the capability-based call first.
            if (this.testManagerClient.XcodeVersion.Major >= 12)
            {
                try
                {
                    // The capability set sent here matches the IDECapabilities later placed in the
                    // test configuration, so the device sees the same feature flags in both
                    // places.
                    await daemonConnectionInterface.InitiateSession(identifier, new XCTCapabilities
                    {
                        TestTimeout = true,
                        SkippedTest = true,
                        XCTissue = true
                    }, cancellationToken).ConfigureAwait(false);
                }
                catch (InstrumentsException)
                {
                    // An InstrumentsException from the capability-based call falls back to the
                    // client, path and protocol form on the same channel; any other exception type
                    // is not caught and ends the method.
                    await daemonConnectionInterface.InitiateSession(identifier, client, path, protocolVersion, cancellationToken).ConfigureAwait(false);
                }
            }
            else
            {
                // Before Xcode 12 the capability-based call is never attempted.
                await daemonConnectionInterface.InitiateSession(identifier, client, path, protocolVersion, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Waits for the device to notify us that the UI testing environment has been prepared.
        /// </summary>
        /// <param name="identifier">
        /// The unique identifier of the testing environment. Should match the one passed to
        /// <see cref="InitiateSession(Guid, string, string, int, CancellationToken)"/>.
        /// </param>
        /// <param name="testModuleName">
        /// The name of the XCUITest bundle, which lives in the PlugIns folder of the main bundle.
        /// </param>
        /// <param name="testBundle">
        /// Then <see cref="Kaponata.iOS.InstallationProxy.InstalledApp"/> which represents the test bundle.
        /// </param>
        /// <param name="appBundlePath">
        /// The <see cref="Kaponata.iOS.InstallationProxy.InstalledApp.Path"/> of the <c>.xcrunner</c> bundle which is generated
        /// by Xcode when UI tests are ran.
        /// </param>
        /// <param name="protocolVersion">
        /// The version number of the DTX protocol to use. Earlier versions may support more iOS/XCTest
        /// versions at the cost of less features being supported.
        /// </param>
        /// <param name="customConfiguration">
        /// An object which describes the test execution environment.
        /// Corresponds to the methods and properties on the <see cref="XctestConfiguration"/> class.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which can be used to cancel the asynchronous operation.
        /// The default value is <see cref="CancellationToken.None"/>.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public virtual async Task WaitForTestBundleReady(Guid identifier, string testModuleName, Kaponata.iOS.InstallationProxy.InstalledApp testBundle, string appBundlePath, int protocolVersion, Dictionary<string, object> customConfiguration, CancellationToken cancellationToken)
        {
            // The null check runs before any channel work, so a null bundle leaves the control
            // channel callback untouched.
            ArgumentNullException.ThrowIfNull(testBundle);

            this.logger.LogInformation("Reading the Test Manager/IDE Channel request");
            TaskCompletionSource<ChannelRequest> channelRequested = new();
            // This replaces any earlier callback on the shared control channel rather than adding
            // to it; SetResult would throw if a second request arrived, because a
            // TaskCompletionSource can be completed only once.
            this.testManagerClient.ControlChannel.RequestChannelCallback = (c) =>
            {
                channelRequested.SetResult(c);
            };

            // This wait has no timeout and ignores cancellationToken, so if the device never
            // requests a channel the call waits until the connection ends.
            ChannelRequest request = await channelRequested.Task;

            this.logger.LogInformation($"Read the Test Manager/IDE channel request. Requested channel {request.ChannelCode} on code {request.ChannelIdentifier}.");

            // Verify that the device requests to open the right channel
            if (request.ChannelIdentifier != "dtxproxy:XCTestDriverInterface:XCTestManager_IDEInterface")
            {
                // Any other channel identifier stops the session before a channel is created or
                // registered with the dispatcher.
                throw new InstrumentsException();
            }

            this.logger.LogInformation($"Creating the Test Manager/IDE channel");

            // Create and configure the Test Manager/IDE interface.
            this.XCTestManagerIDEInterfaceChannel = new XCTestManagerIDEInterfaceChannel(this.testManagerClient.Dispatcher, request.ChannelCode, this.loggerFactory.CreateLogger<XCTestManagerIDEInterfaceChannel>());
            // The channel must be registered with the dispatcher under the code the device chose,
            // so that messages addressed to that code reach it; the configuration is set after
            // registration.
            this.testManagerClient.Dispatcher.AddChannel(request.ChannelCode, this.XCTestManagerIDEInterfaceChannel);

            this.logger.LogInformation($"Created the Test Manager/IDE channel");

            this.XCTestManagerIDEInterfaceChannel.Configuration = new XctestConfiguration
            {
                SessionIdentifier = identifier,
                TestBundleRelativePath = null,
                TestsToRun = null,
                UserAttachmentLifetime = this.UserAttachmentLifetime,
                TargetApplicationPath = null,
                TargetApplicationEnvironment = new Dictionary<string, object>(),
                TestsToSkip = null,
                TestBundleURL = new Uri($"file://{testBundle.Path}/PlugIns/{testModuleName}.xctest"),
                BaselineFileURL = null,
                TestsMustRunOnMainThread = true,
                RandomExecutionOrderingSeed = null,
                ProductModuleName = testModuleName,
                TestTimeoutsEnabled = false,
                TestsDrivenByIDE = false,
                ReportResultsToIDE = true,
                TargetApplicationArguments = new Collection<string>(),
                ReportActivities = true,
                TestApplicationDependencies = new Dictionary<string, object>() { [testBundle.BundleIdentifier] = appBundlePath },
                Class = null,
                FormatVersion = XctestConfigurationFormat.Version2,
                DisablePerformanceMetrics = false,
                BaselineFileRelativePath = null,
                TestExecutionOrdering = 0,
                IDECapabilities = new XCTCapabilities()
                {
                    TestTimeout = true,
                    SkippedTest = true,
                    XCTissue = true,
                },
                DefaultTestExecutionTimeAllowance = 600,
                TargetApplicationBundleID = null,
                EmitOSLogs = false,
                MaximumTestExecutionTimeAllowance = null,
                AutomationFrameworkPath = "/Developer/Library/PrivateFrameworks/XCTAutomationSupport.framework",
                PerformanceTestConfiguration = null,
                TreatMissingBaselinesAsFailures = false,
                AggregateStatisticsBeforeCrash = new Archives.InstrumentsMutableDictionary() { ["XCSuiteRecordsKey"] = new Archives.InstrumentsMutableDictionary() },
                GatherLocalizableStringsData = false,
                TraceCollectionEnabled2 = null,
                SystemAttachmentLifetime = this.SystemAttachmentLifetime,
                InitializeForUITesting = true,
                TestApplicationUserOverrides = null,
            };

            this.logger.LogInformation("Reading the test bundle ready message.");

            // Xcode 12 and later signal readiness through TestRunnerReady, earlier versions
            // through TestBundleReady; awaiting the other task would not complete for that
            // version.
            if (this.testManagerClient.XcodeVersion.Major >= 12)
            {
                await this.XCTestManagerIDEInterfaceChannel.TestRunnerReady;
            }
            else
            {
                await this.XCTestManagerIDEInterfaceChannel.TestBundleReady;
            }

            this.logger.LogInformation("Read the test bundle ready message");
        }

        /// <summary>
        /// Instructs the computer which runs this <see cref="XcuiTestClient"/> to start executing the test plan
        /// on the iOS device.
        /// </summary>
        /// <param name="protocolVersion">
        /// The version number of the DTX protocol to use. Earlier versions may support more iOS/XCTest
        /// versions at the cost of less features being supported.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which can be used to cancel the asynchronous operation.
        /// The default value is <see cref="CancellationToken.None"/>.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public virtual async Task<Archives.NSError?> StartExecutingTestPlan(int protocolVersion, CancellationToken cancellationToken)
        {
            // This overload reads the channel that WaitForTestBundleReady creates, so it must run
            // after that method.
            if (this.XCTestManagerIDEInterfaceChannel == null)
            {
                throw new InvalidOperationException($"Call {nameof(this.StartExecutingTestPlan)} first");
            }

            // The overload sends the start request and attaches its own readiness handlers before
            // returning, so they are in place before the sink handlers added below.
            TaskCompletionSource<Archives.NSError?> initialized = await this.StartExecutingTestPlan(this.XCTestManagerIDEInterfaceChannel, protocolVersion, cancellationToken);

            // Register the event sink
            if (this.XcuiTestClientEventSink != null)
            {
                // Sink handlers are attached on every call and never removed, so calling this
                // method twice on one channel delivers each event to the sink twice.
                this.XCTestManagerIDEInterfaceChannel.TestCaseStarted += this.XcuiTestClientEventSink.TestCaseStarted;
                this.XCTestManagerIDEInterfaceChannel.TestCaseFinished += this.XcuiTestClientEventSink.TestCaseFinished;
                this.XCTestManagerIDEInterfaceChannel.TestPlanStarted += this.XcuiTestClientEventSink.TestPlanStarted;
                this.XCTestManagerIDEInterfaceChannel.TestPlanFinished += this.XcuiTestClientEventSink.TestPlanFinished;
                this.XCTestManagerIDEInterfaceChannel.TestSuiteStarted += this.XcuiTestClientEventSink.TestSuiteStarted;
                this.XCTestManagerIDEInterfaceChannel.TestSuiteFinished += this.XcuiTestClientEventSink.TestSuiteFinished;
                this.XCTestManagerIDEInterfaceChannel.UITestingInitializing += this.XcuiTestClientEventSink.UITestingInitializing;
                this.XCTestManagerIDEInterfaceChannel.UITestingInitializationFailed += this.XcuiTestClientEventSink.UITestingInitializationFailed;
                this.XCTestManagerIDEInterfaceChannel.ActivityFinished += this.XcuiTestClientEventSink.ActivityFinished;
                this.XCTestManagerIDEInterfaceChannel.ActivityStarting += this.XcuiTestClientEventSink.ActivityStarting;
                this.XCTestManagerIDEInterfaceChannel.DebugMessageReceived += this.XcuiTestClientEventSink.DebugMessageReceived;
            }

            // Completes with null on the first TestSuiteStarted, or with the device's error if UI
            // testing initialization fails, whichever is raised first.
            return await initialized.Task;
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="XcuiTestClient"/> and
        /// optionally releases the managed resources.
        /// </summary>
        public virtual void Dispose()
        {
            // Disposing the client also disposes the TestManagerClient passed to the constructor,
            // so that client must not be shared with another owner.
            this.testManagerClient.Dispose();
        }

        /// <summary>
        /// Instructs the computer which runs this <see cref="XcuiTestClient"/> to start executing the test plan
        /// on the iOS device.
        /// </summary>
        /// <param name="xcTestManagerIdeInterfaceChannel">
        /// A <see cref="XCTestManagerIDEInterfaceChannel"/> which can be used to directly interact with
        /// the underlying communication channel between the host and the iOS device.
        /// </param>
        /// <param name="protocolVersion">
        /// The version number of the DTX protocol to use. Earlier versions may support more iOS/XCTest
        /// versions at the cost of less features being supported.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which can be used to cancel the asynchronous operation.
        /// The default value is <see cref="CancellationToken.None"/>.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public virtual async Task<TaskCompletionSource<Archives.NSError?>> StartExecutingTestPlan(XCTestManagerIDEInterfaceChannel xcTestManagerIdeInterfaceChannel, int protocolVersion, CancellationToken cancellationToken)
        {
            // A null channel means WaitForTestBundleReady has not created one yet.
            if (xcTestManagerIdeInterfaceChannel == null)
            {
                throw new InvalidOperationException($"Call {nameof(this.WaitForTestBundleReady)} first");
            }

            TaskCompletionSource<Archives.NSError?> initialized = new();

            // TrySetResult rather than SetResult, because TestSuiteStarted fires once per suite
            // and later calls must not throw.
            xcTestManagerIdeInterfaceChannel.TestSuiteStarted += (object? sender, TestSuiteStartedEventArgs e) =>
            {
                // The first TestSuiteStarted message tells us that the test suite has
                // started. We have been able to communicate with the control channel, and
                // we know the UI testing system is ready to go - so we can report back that
                // we are ready to verify the test bundle.
                initialized.TrySetResult(null);
            };

            // Whichever of this handler and the TestSuiteStarted handler fires first decides the
            // result; later calls of either are ignored.
            xcTestManagerIdeInterfaceChannel.UITestingInitializationFailed += (object? sender, NSErrorEventArgs e) =>
            {
                this.logger.LogError($"An error occurred while initializing UI Testing on the device. {e.Error}");

                // The test suite could not be started because of some exception in the setup
                // phase of the test (e.g. the app could not be found or started). Log an error
                // message and abort.
                initialized.TrySetResult(e.Error);
            };

            // The handlers are attached before the start request, so an early reply is not missed.
            await xcTestManagerIdeInterfaceChannel.StartExecutingTestPlan(protocolVersion, cancellationToken).ConfigureAwait(false);

            return initialized;
        }
    }
}
