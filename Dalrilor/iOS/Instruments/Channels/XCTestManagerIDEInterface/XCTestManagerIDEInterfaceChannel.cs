using Claunia.PropertyList;
using Dalrilor.iOS.Instruments.Archives;
using Dalrilor.iOS.Instruments.RemoteServer;
using Dalrilor.iOS.Instruments.XcuiTest;
using Microsoft;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.iOS.Instruments.Channels.XCTestManagerIDEInterface
{
    /// <summary>
    /// Executes XCTest test cases on the device.
    /// </summary>
    public class XCTestManagerIDEInterfaceChannel : RemoteServerChannel, IDisposable
    {
        private readonly ILogger<XCTestManagerIDEInterfaceChannel> logger;
        /// <summary>
        /// Each completes once, from OnTestBundleReady and OnTestRunnerReady; a second ready
        /// message would make SetResult throw.
        /// </summary>
        private TaskCompletionSource testBundleReady = new();
        private TaskCompletionSource testRunnerReady = new();

        /// <summary>
        /// Initializes a new instance of the <see cref="XCTestManagerIDEInterfaceChannel"/> class.
        /// </summary>
        /// <param name="dispatcher">
        /// The <see cref="RemoteServerDispatcher"/> that can be used to communicate with the remote server.
        /// </param>
        /// <param name="channelId">
        /// The Dtx message handler ID.
        /// </param>
        /// <param name="logger">
        /// A <see cref="ILogger{TCategoryName}"/> that can be used to log data.
        /// </param>
        public XCTestManagerIDEInterfaceChannel(RemoteServerDispatcher dispatcher, uint channelId, ILogger<XCTestManagerIDEInterfaceChannel> logger)
            : base(dispatcher, channelId, logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XCTestManagerIDEInterfaceChannel"/> class.
        /// </summary>
        /// <remarks>
        /// This constructor exists only for unit testing; do not delete.
        /// </remarks>
        protected XCTestManagerIDEInterfaceChannel()
        {
        }

        /// <summary>
        /// An event that is raised every time the XCTest service has sent a debug message.
        /// </summary>
        public virtual event EventHandler<DebugMessageEventArgs>? DebugMessageReceived;

        /// <summary>
        /// Occurs every time the XCTest service reports it finished running an activity.
        /// </summary>
        public virtual event EventHandler<ActivityEventArgs>? ActivityFinished;

        /// <summary>
        /// Occurs every time the XCTest service reports it plans to start running an activity.
        /// </summary>
        public virtual event EventHandler<ActivityEventArgs>? ActivityStarting;

        /// <summary>
        /// An event that is raised every time the XCTest service has started running a test plan.
        /// </summary>
        public virtual event EventHandler? TestPlanStarted;

        /// <summary>
        /// An event that is raised every time the XCTest service has finished running a test plan.
        /// </summary>
        public virtual event EventHandler? TestPlanFinished;

        /// <summary>
        /// An event that is raised every time the XCTest service starts initializing for UI testing.
        /// </summary>
        public virtual event EventHandler? UITestingInitializing;

        /// <summary>
        /// An event that is raised every time the XCTest service detected an error while initializing for UI testing.
        /// </summary>
        public virtual event EventHandler<NSErrorEventArgs>? UITestingInitializationFailed;

        /// <summary>
        /// An event that is raised every time the XCTest service starts running a test suite.
        /// </summary>
        public virtual event EventHandler<TestSuiteStartedEventArgs>? TestSuiteStarted;

        /// <summary>
        /// An event that is raised every time the XCTest service has finished running a test suite.
        /// </summary>
        public virtual event EventHandler<TestSuiteFinishedEventArgs>? TestSuiteFinished;

        /// <summary>
        /// Gets or sets the configuration to use while executing the test.
        /// </summary>
        public XctestConfiguration? Configuration { get; set; }

        /// <summary>
        /// Completes after the bundle-ready message has been acknowledged.
        /// </summary>
        public Task TestBundleReady => this.testBundleReady.Task;

        /// <summary>
        /// Completes only after the configuration has been sent back in response to the
        /// runner-ready message.
        /// </summary>
        public Task TestRunnerReady => this.testRunnerReady.Task;

        /// <summary>
        /// An event that is raised every time the XCTest service has started running a test case.
        /// </summary>
        public virtual event EventHandler<TestCaseStartedEventArgs>? TestCaseStarted;

        /// <summary>
        /// An event that is raised every time the XCTest service has finished running a test case.
        /// </summary>
        public virtual event EventHandler<TestCaseFinishedEventArgs>? TestCaseFinished;

        /// <summary>
        /// Tells this service the protocol version being used by IDE.
        /// </summary>
        /// <param name="protocolVersion">
        /// The protocol version.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the <see cref="Task"/>.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public virtual Task InitiateControlSession(int protocolVersion, CancellationToken cancellationToken) =>
            this.Invoke("_IDE_initiateControlSessionWithProtocolVersion:", [NSKeyedArchiver.FromObject(protocolVersion, null, this.KeyedArchiveOrder)], cancellationToken);

        /// <summary>
        /// Tells this service the protocol version and specific process identifier that is being used by IDE.
        /// </summary>
        /// <param name="testProcessId">
        /// The process identifier of the application that is tested.
        /// </param>
        /// <param name="protocolVersion">
        /// The protocol version.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the <see cref="Task"/>.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public virtual Task InitiateControlSession(int? testProcessId, int protocolVersion, CancellationToken cancellationToken) =>
            this.Invoke("_IDE_initiateControlSessionForTestProcessID:protocolVersion:", [testProcessId.HasValue ? NSKeyedArchiver.FromObject(testProcessId.Value, null, this.Dispatcher.KeyedArchiveOrder) : null, NSKeyedArchiver.FromObject(protocolVersion, null, this.Dispatcher.KeyedArchiveOrder)], cancellationToken);

        /// <summary>
        /// Tells this service the XCTest capabilities being used for IDE.
        /// </summary>
        /// <param name="capabilities">
        /// The <see cref="XCTCapabilities"/> of the test client.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the <see cref="Task"/>.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public virtual Task InitiateControlSession(XCTCapabilities capabilities, CancellationToken cancellationToken) =>
            this.Invoke("_IDE_initiateControlSessionWithCapabilities:", [NSKeyedArchiver.FromObject(capabilities, null, this.Dispatcher.KeyedArchiveOrder)], cancellationToken);

        /// <summary>
        /// Both sequences are wrapped as archive arrays; the directory and process-name lists are
        /// sent as two separate arguments.
        /// </summary>
        public virtual Task CollectNewCrashReports(IEnumerable<string> directories, IEnumerable<string> matchingProcessNames, CancellationToken cancellationToken) =>
            this.Invoke("_IDE_collectNewCrashReportsInDirectories:matchingProcessNames:", [new InstrumentsArray(directories), new InstrumentsArray(matchingProcessNames)], cancellationToken);

        /// <summary>
        /// Authorizes the test session with the specified process identifier from the operating system.
        /// </summary>
        /// <param name="processId">
        /// The process identifier of the application that is tested.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the <see cref="Task"/>.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public virtual Task AuthorizeTestSession(int processId, CancellationToken cancellationToken) =>
            this.Invoke("_IDE_authorizeTestSessionWithProcessID:", [NSKeyedArchiver.FromObject(processId, null, this.Dispatcher.KeyedArchiveOrder)], cancellationToken);

        /// <summary>
        /// Starts executing the desired test plan on the IDE side.
        /// </summary>
        /// <param name="protocolVersion">
        /// The protocol version that is implemented by both this code and the remote server.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the <see cref="Task"/>.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public virtual async Task StartExecutingTestPlan(int protocolVersion, CancellationToken cancellationToken)
        {
            // Reserving the next index happens even when the protocol version overrides it below,
            // so one dispatcher index goes unused in those cases.
            uint conversationIndex = this.Dispatcher.GetNextConversationIndex();

            // Protocol versions 22 and 29 use the fixed conversation indexes 10 and 7; every other
            // version uses the dispatcher's next index.
            if (protocolVersion == 22)
            {
                conversationIndex = 10;
            }
            else if (protocolVersion == 29)
            {
                conversationIndex = 7;
            }

            // The channel code is negated and truncated to uint, so channel 3 becomes 0xFFFFFFFD;
            // this sends the message on the negated channel code rather than this channel's own
            // code.
            await this.Invoke<object>(
                "_IDE_startExecutingTestPlanWithProtocolVersion:",
                [(long)protocolVersion],
                true,
                unchecked((uint)-(long)this.ChannelCode),
                conversationIndex,
                cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Initiates a new session identified by a certain UUID.
        /// </summary>
        /// <param name="identifier">
        /// A requested session UUID.
        /// </param>
        /// <param name="client">
        /// An identifier of the client performing this call.
        /// </param>
        /// <param name="path">
        /// The bundle path of the client performing this call.
        /// </param>
        /// <param name="protocolVersion">
        /// The protocol version.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the <see cref="Task"/>.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public virtual async Task InitiateSession(Guid identifier, string client, string path, int protocolVersion, CancellationToken cancellationToken)
        {
            await this.Invoke(
                "_IDE_initiateSessionWithIdentifier:forClient:atPath:protocolVersion:",
                [
                    new NSUuid(identifier),
                    client,
                    path,
                    (long)protocolVersion,
                ],
                cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Initiates a new session identified by a certain UUID.
        /// </summary>
        /// <param name="identifier">
        /// A requested session UUID.
        /// </param>
        /// <param name="capabilities">
        /// The <see cref="XCTCapabilities"/> of the test client.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the <see cref="Task"/>.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public virtual async Task InitiateSession(Guid identifier, XCTCapabilities capabilities, CancellationToken cancellationToken)
        {
            await this.Invoke(
                "_IDE_initiateSessionWithIdentifier:capabilities:",
                [
                    new NSUuid(identifier),
                    capabilities,
                ],
                cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Disposes the <see cref="XCTestManagerIDEInterfaceChannel"/> object.
        /// </summary>
        public void Dispose()
        {
            // Disposing only unregisters the channel from the dispatcher; event subscribers and
            // pending ready tasks stay as they are.
            this.Dispatcher.RemoveChannel(this.ChannelCode);
        }

        /// <inheritdoc/>
        public override void RegisterHandlers()
        {
            // Messages that are sent by the XCTest service
            this.RegisterHandler("_XCT_didBeginExecutingTestPlan", this.OnTestPlanStarted);
            this.RegisterHandler("_XCT_didFinishExecutingTestPlan", this.OnTestPlanFinished);
            this.RegisterHandler("_XCT_didBeginInitializingForUITesting", this.OnUITestingInitialing);
            this.RegisterHandler("_XCT_logDebugMessage:", this.OnDebugMessageReceived);
            this.RegisterHandler("_XCT_testCase:method:didFinishActivity:", this.OnActivityFinished);
            this.RegisterHandler("_XCT_testCase:method:willStartActivity:", this.OnActivityStarting);
            this.RegisterHandler("_XCT_testCaseDidStartForTestClass:method:", this.OnTestCaseStarted);
            this.RegisterHandler("_XCT_testSuite:didStartAt:", this.OnTestSuiteStarted);
            this.RegisterHandler("_XCT_initializationForUITestingDidFailWithError:", this.OnUITestingInitializationFailed);
            this.RegisterHandler("_XCT_testCaseDidFinishForTestClass:method:withStatus:duration:", this.OnTestCaseFinished);
            // Both suite-finished selectors share one handler, which tells them apart by argument
            // count: 8 with a skip count, 7 without.
            this.RegisterHandler("_XCT_testSuite:didFinishAt:runCount:skipCount:failureCount:unexpectedFailureCount:testDuration:totalDuration:", this.OnTestSuiteFinished);
            this.RegisterHandler("_XCT_testSuite:didFinishAt:runCount:withFailures:unexpected:testDuration:totalDuration:", this.OnTestSuiteFinished);

            // These two handlers reply to the remote side, unlike the notification handlers above,
            // which only raise events.
            this.RegisterHandler("_XCT_testBundleReadyWithProtocolVersion:minimumVersion:", this.OnTestBundleReady);
            this.RegisterHandler("_XCT_testRunnerReadyWithCapabilities:", this.OnTestRunnerReady);
        }

        /// <summary>
        /// Processes a message that has been sent to the <c>_XCT_logDebugMessage</c>.
        /// </summary>
        /// <param name="conversationIndex">
        /// The conversation index.
        /// </param>
        /// <param name="arguments">
        /// A <see cref="Collection{T}"/> containing the arguments that were sent along with this message.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the <see cref="Task"/>.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        private Task OnDebugMessageReceived(uint conversationIndex, Collection<NSObject> arguments, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(arguments);
            Requires.Range(arguments.Count == 1, nameof(arguments));

            // A non-string payload produces a null Message rather than an exception.
            this.DebugMessageReceived?.Invoke(this, new DebugMessageEventArgs
            {
                Message = NSKeyedUnarchiver.Unarchive(arguments[0]) as string,
            });

            return Task.CompletedTask;
        }

        /// <summary>
        /// Processes a message that has been sent to the <c>_XCT_didBeginExecutingTestPlan</c>.
        /// </summary>
        /// <param name="conversationIndex">
        /// The conversation index.
        /// </param>
        /// <param name="arguments">
        /// A <see cref="Collection{T}"/> containing the arguments that were sent along with this message.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the <see cref="Task"/>.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        private Task OnTestPlanStarted(uint conversationIndex, Collection<NSObject> arguments, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(arguments);
            Requires.Range(arguments.Count == 0, nameof(arguments));

            this.TestPlanStarted?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Processes a message that has been sent to the <c>_XCT_didBeginInitializingForUITesting</c>.
        /// </summary>
        /// <param name="conversationIndex">
        /// The conversation index.
        /// </param>
        /// <param name="arguments">
        /// A <see cref="Collection{T}"/> containing the arguments that were sent along with this message.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the <see cref="Task"/>.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        private Task OnUITestingInitialing(uint conversationIndex, Collection<NSObject> arguments, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(arguments);
            Requires.Range(arguments.Count == 0, nameof(arguments));

            this.UITestingInitializing?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Processes a message that has been sent to the <c>_XCT_testCaseDidStartForTestClass_method_</c>
        /// selector.
        /// </summary>
        /// <param name="conversationIndex">
        /// The conversation index.
        /// </param>
        /// <param name="arguments">
        /// A <see cref="Collection{T}"/> containing the arguments that were sent along with this message.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the <see cref="Task"/>.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        private Task OnTestCaseStarted(uint conversationIndex, Collection<NSObject> arguments, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(arguments);
            Requires.Range(arguments.Count == 2, nameof(arguments));
            this.TestCaseStarted?.Invoke(
                this,
                new TestCaseStartedEventArgs()
                {
                    TestClass = NSKeyedUnarchiver.Unarchive(arguments[0]) as string,
                    Method = NSKeyedUnarchiver.Unarchive(arguments[1]) as string,
                });

            return Task.CompletedTask;
        }

        /// <summary>
        /// Processes a message that has been sent to the <c>_XCT_testCaseDidFinishForTestClass_method_withStatus_duration_</c>
        /// selector.
        /// </summary>
        /// <param name="conversationIndex">
        /// The conversation index.
        /// </param>
        /// <param name="arguments">
        /// A <see cref="Collection{T}"/> containing the arguments that were sent along with this message.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the <see cref="Task"/>.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        private Task OnTestCaseFinished(uint conversationIndex, Collection<NSObject> arguments, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(arguments);
            Requires.Range(arguments.Count == 4, nameof(arguments));

            var testClass = NSKeyedUnarchiver.Unarchive(arguments[0]) as string;
            var method = NSKeyedUnarchiver.Unarchive(arguments[1]) as string;
            var status = NSKeyedUnarchiver.Unarchive(arguments[2]) as string;
            // Unboxing as double throws if the duration arrives as any other numeric type.
            var duration = (double)NSKeyedUnarchiver.Unarchive(arguments[3]);

            this.TestCaseFinished?.Invoke(
                this,
                new TestCaseFinishedEventArgs()
                {
                    TestClass = testClass,
                    Method = method,
                    Status = status,
                    Duration = TimeSpan.FromSeconds(duration),
                });

            return Task.CompletedTask;
        }

        /// <summary>
        /// Processes a message that has been sent to the <c>_XCT_testSuite_didStartAt_</c>
        /// selector.
        /// </summary>
        /// <param name="conversationIndex">
        /// The conversation index.
        /// </param>
        /// <param name="arguments">
        /// A <see cref="Collection{T}"/> containing the arguments that were sent along with this message.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the <see cref="Task"/>.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        private Task OnTestSuiteStarted(uint conversationIndex, Collection<NSObject> arguments, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(arguments);
            Requires.Range(arguments.Count == 2, nameof(arguments));

            var testSuite = NSKeyedUnarchiver.Unarchive(arguments[0]) as string;

            var timestamp = NSKeyedUnarchiver.Unarchive(arguments[1]) as string;
            // The "K" specifier accepts an offset such as "+0000"; a null or differently shaped
            // timestamp makes ParseExact throw, and the event is not raised.
            var time = DateTime.ParseExact(timestamp!, "yyyy-MM-dd HH:mm:ss K", CultureInfo.InvariantCulture);

            this.TestSuiteStarted?.Invoke(
                this,
                new TestSuiteStartedEventArgs()
                {
                    TestSuite = testSuite,
                    Timestamp = time,
                });

            return Task.CompletedTask;
        }

        /// <summary>
        /// Processes a message that has been sent to the <c>_XCT_testCase_method_didFinishActivity_</c>
        /// selector.
        /// </summary>
        /// <param name="conversationIndex">
        /// The conversation index.
        /// </param>
        /// <param name="arguments">
        /// A <see cref="Collection{T}"/> containing the arguments that were sent along with this message.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the <see cref="Task"/>.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        private Task OnActivityFinished(uint conversationIndex, Collection<NSObject> arguments, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(arguments);
            Requires.Range(arguments.Count == 3, nameof(arguments));
            this.ActivityFinished?.Invoke(
                this,
                new ActivityEventArgs()
                {
                    TestCase = NSKeyedUnarchiver.Unarchive(arguments[0]) as string,
                    Method = NSKeyedUnarchiver.Unarchive(arguments[1]) as string,
                    Activity = new Activity(
                        (Dictionary<string, object>)NSKeyedUnarchiver.Unarchive(arguments[2])),
                });
            return Task.CompletedTask;
        }

        /// <summary>
        /// Processes a message that has been sent to the <c>_XCT_testCase_method_willStartActivity_</c>
        /// selector.
        /// </summary>
        /// <param name="conversationIndex">
        /// The conversation index.
        /// </param>
        /// <param name="arguments">
        /// A <see cref="Collection{T}"/> containing the arguments that were sent along with this message.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the <see cref="Task"/>.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        private Task OnActivityStarting(uint conversationIndex, Collection<NSObject> arguments, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(arguments);
            Requires.Range(arguments.Count == 3, nameof(arguments));
            this.ActivityStarting?.Invoke(
                this,
                new ActivityEventArgs()
                {
                    TestCase = NSKeyedUnarchiver.Unarchive(arguments[0]) as string,
                    Method = NSKeyedUnarchiver.Unarchive(arguments[1]) as string,
                    Activity = new Activity(
                        (Dictionary<string, object>)NSKeyedUnarchiver.Unarchive(arguments[2])),
                });
            return Task.CompletedTask;
        }

        /// <summary>
        /// Processes a message that has been sent to the <c>_XCT_didFinishExecutingTestPlan</c>.
        /// </summary>
        /// <param name="conversationIndex">
        /// The conversation index.
        /// </param>
        /// <param name="arguments">
        /// A <see cref="Collection{T}"/> containing the arguments that were sent along with this message.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the <see cref="Task"/>.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        private Task OnTestPlanFinished(uint conversationIndex, Collection<NSObject> arguments, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(arguments);
            Requires.Range(arguments.Count == 0, nameof(arguments));

            this.TestPlanFinished?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Processes a message that has been sent to the <c>_XCT_initializationForUITestingDidFailWithError</c>.
        /// </summary>
        /// <param name="conversationIndex">
        /// The conversation index.
        /// </param>
        /// <param name="arguments">
        /// A <see cref="Collection{T}"/> containing the arguments that were sent along with this message.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the <see cref="Task"/>.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        private Task OnUITestingInitializationFailed(uint conversationIndex, Collection<NSObject> arguments, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(arguments);
            Requires.Range(arguments.Count == 1, nameof(arguments));

            // The error arrives as an archived dictionary that is wrapped in an NSError.
            var errorArgument = (Dictionary<string, object>)NSKeyedUnarchiver.Unarchive(arguments[0]);

            this.UITestingInitializationFailed?.Invoke(this, new NSErrorEventArgs(new NSError(errorArgument)));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Processes a message that has been sent to the <c>_XCT_testSuite_didFinishAt__</c>
        /// selector.
        /// </summary>
        /// <param name="conversationIndex">
        /// The conversation index.
        /// </param>
        /// <param name="arguments">
        /// A <see cref="Collection{T}"/> containing the arguments that were sent along with this message.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the <see cref="Task"/>.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        private Task OnTestSuiteFinished(uint conversationIndex, Collection<NSObject> arguments, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(arguments);
            Requires.Range(arguments.Count == 7 || arguments.Count == 8, nameof(arguments));

            // The older selector has no skip count, so its later arguments sit one position earlier.
            int offset = arguments.Count - 7;

            var testSuite = NSKeyedUnarchiver.Unarchive(arguments[0]) as string;

            // The date is formatted like "2020-10-24 09:05:07 +0000"
            var timestamp = NSKeyedUnarchiver.Unarchive(arguments[1]) as string;
            // "zzz" needs an offset with hours and minutes, such as "+0000"; any other format
            // makes ParseExact throw and the event is not raised.
            var time = DateTimeOffset.ParseExact(timestamp!, "yyyy-MM-dd HH:mm:ss zzz", CultureInfo.InvariantCulture.DateTimeFormat);

            int runCount = (int)NSKeyedUnarchiver.Unarchive(arguments[2]);
            int skipCount = offset == 1 ? (int)NSKeyedUnarchiver.Unarchive(arguments[3]) : 0;
            int failureCount = (int)NSKeyedUnarchiver.Unarchive(arguments[3 + offset]);
            int unexpectedFailureCount = (int)NSKeyedUnarchiver.Unarchive(arguments[4 + offset]);
            var testDuration = (double)NSKeyedUnarchiver.Unarchive(arguments[5 + offset]);
            var totalDuration = (double)NSKeyedUnarchiver.Unarchive(arguments[6 + offset]);

            this.TestSuiteFinished?.Invoke(
                this,
                new TestSuiteFinishedEventArgs()
                {
                    TestSuite = testSuite,
                    Time = time,
                    RunCount = runCount,
                    SkipCount = skipCount,
                    FailureCount = failureCount,
                    UnexpectedFailureCount = unexpectedFailureCount,
                    TestDuration = TimeSpan.FromSeconds(testDuration),
                    TotalDuration = TimeSpan.FromSeconds(totalDuration),
                });

            return Task.CompletedTask;
        }

        private async Task OnTestBundleReady(uint conversationIndex, Collection<NSObject> arguments, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(arguments);

            // The acknowledgement is sent before the task completes, so awaiters resume only once
            // the reply is on its way.
            await this.SendAcknowledgement(conversationIndex, cancellationToken).ConfigureAwait(false);
            this.testBundleReady.SetResult();
        }

        private async Task OnTestRunnerReady(uint conversationIndex, Collection<NSObject> arguments, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(arguments);

            // Configuration is archived as it stands, so it must be set before the runner reports
            // ready; otherwise a null configuration is sent.
            await this.SendResponse(conversationIndex, NSKeyedArchiver.FromObject(this.Configuration, null, this.Dispatcher.KeyedArchiveOrder), cancellationToken).ConfigureAwait(false);

            this.testRunnerReady.SetResult();
        }
    }
}
