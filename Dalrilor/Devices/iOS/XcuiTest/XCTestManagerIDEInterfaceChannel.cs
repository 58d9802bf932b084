using Dalrilor.Devices.iOS.Instruments;
using Dalrilor.Devices.iOS.Webkit;
using Dalrilor.Instruments.XcuiTest;
using Dalrilor.iOS.Instruments;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Dalrilor.iOS.Instruments.Archives;
using Dalrilor.iOS.Instruments.Channels;
using Dalrilor.iOS.Instruments.Channels.XCTestManagerIDEInterface;
using Dalrilor.iOS.Instruments.Channels.ProcessControl;
using Dalrilor.iOS.Instruments.XcuiTest;
using Dalrilor.iOS.Instruments.Dtx;

namespace Dalrilor.Devices.iOS.XcuiTest
{
    /// <summary>
    /// Represents the _XCTestManagerIDEInterface channel. The IDE interface channel is used by the
    /// physical IDE to set up XCTest.
    /// </summary>
    internal class XCTestManagerIDEInterfaceChannel : Channel, IXCTestManagerIDEInterfaceChannel
    {
        /// <summary>
        /// Attribute names passed by callers of StartRecordingProcess as the snapshot attribute
        /// lists; the strings are sent to the device verbatim, so spelling and case must match what
        /// the runner expects.
        /// </summary>
        public static readonly string[] DefaultAttributes = new string[]
        {
            "XC_kAXXCAttributeIdentifier",
            "XC_kAXXCAttributeLabel",
            "XC_kAXXCAttributeTraits",
            "XC_kAXXCAttributeElementType",
            "XC_kAXXCAttributeElementBaseType",
            "XC_kAXXCAttributeUserTestingElements",
            "XC_kAXXCAttributeURL",
            "XC_kAXXCAttributeValue",
            "XC_kAXXCAttributeIsUserInteractionEnabled",
            "XC_kAXXCAttributeViewControllerTitle",
            "XC_kAXXCAttributeViewControllerClassName",
            "XC_kAXXCAttributeFrame",
            "XC_kAXXCAttributeParent",
            "XC_kAXXCAttributeHorizontalSizeClass",
            "XC_kAXXCAttributeVerticalSizeClass",
            "XC_kAXXCAttributePlaceholderValue",
        };

        /// <summary>
        /// Gesture names passed as simpleTargetGestureNames when recording starts; they are sent
        /// verbatim in this order.
        /// </summary>
        public static readonly string[] DefaultGestures = new string[]
        {
            "swipe down",
            "swipe right",
            "swipe left",
            "swipe up",
            "tap",
            "two finger tap",
            "double tap",
        };

        /// <summary>
        /// Represents the function responsible for transferring Control Channel messages to and from a host.
        /// </summary>
        private readonly ControlChannel controlChannel;

        /// <summary>
        /// Gets or sets a value indicating whether this instance can receive debug messsages. By default,
        /// this instance is able to receive debug messages, and will trigger the
        /// <see cref="DebugMessageReceived"/> event whenever a debug message is received. Set this
        /// property to <see langword="false"/> in order to discard all future debug messages.
        /// </summary>
        public bool CanLogDebugMessages { get; set; } = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="XCTestManagerIDEInterfaceChannel" /> class.
        /// </summary>
        /// <param name="controlChannel">
        /// The function responsible for transferring Control Channel messages to and from a host.
        /// </param>
        /// <param name="channelIndex">
        /// The index of the channel for which to create a new instance.
        /// </param>
        public XCTestManagerIDEInterfaceChannel(ControlChannel controlChannel, int channelIndex)
            : base(controlChannel?.Dispatcher, channelIndex)
        {
            // The base constructor has already run with a null-propagated dispatcher, so this
            // check is what surfaces a missing control channel to the caller.
            if (controlChannel == null)
            {
                throw new ArgumentNullException(nameof(controlChannel));
            }

            // Kept so Dispose can report this channel index as cancelled on the older Xcode path.
            this.controlChannel = controlChannel;
        }

        /// <summary>
        /// Occurs when a debug message was logged.
        /// </summary>
        public event EventHandler<DebugMessageEventArgs> DebugMessageReceived;

        /// <summary>
        /// Occurs when an activity has finished executing.
        /// </summary>
        public event EventHandler<ActivityEventArgs> ActivityFinished;

        /// <summary>
        /// Occurs when an activity is about to be started.
        /// </summary>
        public event EventHandler<ActivityEventArgs> ActivityStarting;

        /// <summary>
        /// Occurs when the execution of a test plan has started.
        /// </summary>
        public event EventHandler TestPlanStarted;

        /// <summary>
        /// Occurs when the execution of a test plan has finished.
        /// </summary>
        public event EventHandler TestPlanFinished;

        /// <summary>
        /// Occurs when the IDE is initializing a UI test session on the target.
        /// </summary>
        public event EventHandler UITestingInitializing;

        /// <summary>
        /// Occurs when the initialization of a UI test session has failed.
        /// </summary>
        public event EventHandler<NSErrorEventArgs> UITestingInitializationFailed;

        /// <summary>
        /// Occurs when a test suite has started.
        /// </summary>
        public event EventHandler<TestSuiteStartedEventArgs> TestSuiteStarted;

        /// <summary>
        /// Occurs when a test suite has finished.
        /// </summary>
        public event EventHandler<TestSuiteFinishedEventArgs> TestSuiteFinished;

        /// <summary>
        /// Occurs when a test case has started.
        /// </summary>
        public event EventHandler<TestCaseStartedEventArgs> TestCaseStarted;

        /// <summary>
        /// Occurs when a test case has finished.
        /// </summary>
        public event EventHandler<TestCaseFinishedEventArgs> TestCaseFinished;

        /// <summary>
        /// Asynchronously creates an <see cref="XCTestManagerIDEInterfaceChannel" /> instance for a specified index.
        /// </summary>
        /// <param name="controlChannel">
        /// The function responsible for transferring Control Channel messages to and from a host.
        /// </param>
        /// <param name="channelIndex">
        /// The index of the channel for which to create a new instance.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token that can be used to stop listening for incoming activities.
        /// </param>
        /// <returns>
        /// A <see cref="Task{IXCTestManagerIDEInterfaceChannel}"/> which represents the asynchronous operation.
        /// The result of the <see cref="Task{IXCTestManagerIDEInterfaceChannel}"/> contains the channel
        /// that was instantiated.
        /// </returns>
        public static async Task<XCTestManagerIDEInterfaceChannel> Create(ControlChannel controlChannel, int channelIndex, CancellationToken cancellationToken)
        {
            // Checked before any traffic so that no channel is requested on the device when the
            // argument is missing.
            if (controlChannel == null)
            {
                throw new ArgumentNullException(nameof(controlChannel));
            }

            // Construct the channel
            await controlChannel.RequestChannel(channelIndex, "dtxproxy:XCTestManager_IDEInterface:XCTestManager_DaemonConnectionInterface", cancellationToken)
                .ConfigureAwait(false);

            // The channel object is only built after the device has accepted the request, so a
            // failed or cancelled request leaves no instance behind.
            return new XCTestManagerIDEInterfaceChannel(controlChannel, channelIndex);
        }

        /// <summary>
        /// Sends the message that tells the test bundle to report that it is ready.
        /// This method reads the _XCT_testBundleReadyWithProtocolVersion method invokation request from
        /// the test manager daemon.
        /// </summary>
        /// <param name="cancellationToken">
        /// A cancellation token that can be used to stop listening for incoming messages.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public async Task ReadTestBundleReadyMessage(CancellationToken cancellationToken)
        {
            // Blocks until the daemon invokes this exact selector on this channel; the protocol
            // version arguments are read but not used here, only acknowledged.
            var request = await this.Dispatcher.ReadMethodInvokeRequest(cancellationToken, (uint)this.ChannelIndex, "_XCT_testBundleReadyWithProtocolVersion:minimumVersion:").ConfigureAwait(false);
            await this.SendAcknowledgement(request, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends the message to the test manager daemon that tells the test bundle to report that it is ready.
        /// This method reads the _XCT_testRunnerReadyWithCapabilities method invokation request from
        /// the test manager daemon.
        /// </summary>
        /// <param name="sessionIdentifier">
        /// The new session identifier to use for the test session. This uniquely identifies a test session
        /// at the device.
        /// </param>
        /// <param name="testModuleName">
        /// The name of the module that you want to test.
        /// </param>
        /// <param name="testBundle">
        /// The test bundle to run.
        /// </param>
        /// <param name="appBundlePath">
        /// The path to the application bundle which the test bundle depends on.
        /// </param>
        /// <param name="userAttachmentLifetime">
        /// The lifetime of user attachments.
        /// </param>
        /// <param name="systemAttachmentLifetime">
        /// The lifetime of system attachments.
        /// </param>
        /// <param name="customConfiguration">
        /// Additional configuration values which override the default configuration.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token that can be used to stop listening for incoming messages.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public async Task<XCTCapabilities> ReadTestRunnerReadyMessage(Guid sessionIdentifier, string testModuleName, IInstalledApp testBundle, string appBundlePath, XCTAttachmentLifetime userAttachmentLifetime, XCTAttachmentLifetime systemAttachmentLifetime, Dictionary<string, object> customConfiguration, CancellationToken cancellationToken)
        {
            // The daemon's invocation carries the runner's capabilities in its first argument; the
            // reply to this same conversation must be the archived configuration.
            var request = await this.Dispatcher.ReadMethodInvokeRequest(cancellationToken, (uint)this.ChannelIndex, "_XCT_testRunnerReadyWithCapabilities:").ConfigureAwait(false);

            Uri testBundleUri = new Uri("file://" + testBundle.Path + "/PlugIns/" + testModuleName + ".xctest");

            // Null members are kept in the object and archived as absent or NSNull values; several
            // of them are filled in by the runner itself, as noted per field.
            XctestConfiguration configuration = new XctestConfiguration()
            {
                SessionIdentifier = sessionIdentifier,
                TestBundleRelativePath = null, // TestBundleURL parameter should be set
                TestsToRun = null, // nil, set it for specified test classes
                UserAttachmentLifetime = userAttachmentLifetime,
                TargetApplicationPath = null, // nil, use it in test runner
                TargetApplicationEnvironment = new Dictionary<string, object> { }, // nil, use it in test runner
                TestsToSkip = null, // nil, set it for specified test classes
                TestBundleURL = testBundleUri,
                BaselineFileURL = null, // nil, not xcodeproj to run
                TestsMustRunOnMainThread = true,
                RandomExecutionOrderingSeed = null, // nil, not random
                ProductModuleName = testModuleName,
                TestTimeoutsEnabled = false,
                TestsDrivenByIDE = false,
                ReportResultsToIDE = true,
                TargetApplicationArguments = new Collection<string> { },
                ReportActivities = true,
                TestApplicationDependencies = new Dictionary<string, object> { { testBundle.BundleIdentifier, appBundlePath } },
                Class = null,
                FormatVersion = XctestConfigurationFormat.Version2,
                DisablePerformanceMetrics = false,
                BaselineFileRelativePath = null,
                TestExecutionOrdering = 0,
                IDECapabilities = new XCTCapabilities
                {
                    TestTimeout = true,
                    SkippedTest = true,
                    XCTissue = true
                },
                DefaultTestExecutionTimeAllowance = 600,
                TargetApplicationBundleID = null, // nil, use it in test runner
                EmitOSLogs = false,
                MaximumTestExecutionTimeAllowance = null, // NSNull, never use it
                AutomationFrameworkPath = "/Developer/Library/PrivateFrameworks/XCTAutomationSupport.framework",
                PerformanceTestConfiguration = null, // NSNull
                TreatMissingBaselinesAsFailures = false,
                AggregateStatisticsBeforeCrash = new InstrumentsMutableDictionary
                {
                    { "XCSuiteRecordsKey", new InstrumentsMutableDictionary() }
                },
                GatherLocalizableStringsData = false,
                TraceCollectionEnabled2 = null, // NSNull
                SystemAttachmentLifetime = systemAttachmentLifetime,
                InitializeForUITesting = true, // True for ui test, LogicTest product is xctest themself
                TestApplicationUserOverrides = null,
            };

            // Custom entries are applied last, so any key here overrides the defaults above,
            // including adding keys that have no typed property.
            if (customConfiguration != null)
            {
                // Keys are written through the indexer one by one; a later entry for a key set
                // earlier replaces it.
                foreach (var keyValue in customConfiguration)
                {
                    configuration[keyValue.Key] = keyValue.Value;
                }
            }

            // Send the response to the daemon.
            await this.Dispatcher.SendResponse(
                request.ChannelIndex,
                request.ConversationIndex,
                NSKeyedArchiver.FromObject(
                    configuration,
                    null,
                    this.Dispatcher.KeyedArchiveOrder),
                cancellationToken).ConfigureAwait(false);

            // Read the response and return the capabilities object
            return new XCTCapabilities((Dictionary<string, object>)request.Arguments[0]);
        }

        /// <summary>
        /// Sends the method to the XCTest daemon that tells the test runner to start the test plan.
        /// </summary>
        /// <param name="protocolVersion">The protocol version to use.</param>
        /// <param name="cancellationToken">
        /// A cancellation token that can be used to stop listening for incoming messages.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public async Task StartExecutingTestPlan(int protocolVersion, CancellationToken cancellationToken)
        {
            // The shared dispatcher counter is temporarily forced and then restored, so other
            // traffic on the dispatcher keeps its own numbering afterwards.
            int tempConversationIndex = this.Dispatcher.ConversationIndex;

            // Only protocol versions 22 and 29 get a fixed conversation index; any other version
            // uses the current counter unchanged.
            if (protocolVersion == 22)
            {
                this.Dispatcher.ConversationIndex = 10;
            }
            else if (protocolVersion == 29)
            {
                this.Dispatcher.ConversationIndex = 7;
            }

            // The start call is sent with the channel index negated, as the runner expects for
            // messages originating from the host side of this channel.
            this.InvertChannelIndex = true;
            await this.InvokeMethod(
                "_IDE_startExecutingTestPlanWithProtocolVersion:",
                cancellationToken,
                (long)protocolVersion).ConfigureAwait(false);

            // Reset immediately so later invocations use the normal channel index; if the
            // invocation throws, this and the counter restore below are skipped.
            this.InvertChannelIndex = false;

            this.Dispatcher.ConversationIndex = tempConversationIndex;
        }

        /// <summary>
        /// When no process ID is given the first argument is sent as null rather than an archived
        /// number.
        /// </summary>
        public Task InitiateControlSession(int? testProcessId, int protocolVersion, CancellationToken cancellationToken)
        {
            return this.InvokeMethod("_IDE_initiateControlSessionForTestProcessID:protocolVersion:", cancellationToken, testProcessId.HasValue ? NSKeyedArchiver.FromObject(testProcessId.Value, null, Dispatcher.KeyedArchiveOrder) : null, NSKeyedArchiver.FromObject(protocolVersion, null, Dispatcher.KeyedArchiveOrder));
        }

        public Task InitiateControlSession(int protocolVersion, CancellationToken cancellationToken)
        {
            return this.InvokeMethod("_IDE_initiateControlSessionWithProtocolVersion:", cancellationToken, NSKeyedArchiver.FromObject(protocolVersion, null, Dispatcher.KeyedArchiveOrder));
        }

        public Task InitiateControlSession(XCTCapabilities capabilities, CancellationToken cancellationToken)
        {
            return this.InvokeMethod("_IDE_initiateControlSessionWithCapabilities:", cancellationToken, NSKeyedArchiver.FromObject(capabilities, null, Dispatcher.KeyedArchiveOrder));
        }

        public Task CollectNewCrashReports(IEnumerable<string> directories, IEnumerable<string> matchingProcessNames, CancellationToken cancellationToken)
        {
            return this.InvokeMethod("_IDE_collectNewCrashReportsInDirectories:matchingProcessNames:", cancellationToken, new InstrumentsArray(directories), new InstrumentsArray(matchingProcessNames));
        }

        public Task AuthorizeTestSession(int processId, CancellationToken cancellationToken)
        {
            return this.InvokeMethod("_IDE_authorizeTestSessionWithProcessID:", cancellationToken, NSKeyedArchiver.FromObject(processId, null, Dispatcher.KeyedArchiveOrder));
        }

        public async Task InitiateSession(Guid identifier, string client, string path, int protocolVersion, CancellationToken cancellationToken)
        {
            await this.InvokeMethod(
                "_IDE_initiateSessionWithIdentifier:forClient:atPath:protocolVersion:",
                cancellationToken,
                new NSUuid(identifier),
                client,
                path,
                (long)protocolVersion).ConfigureAwait(false);
        }

        public async Task InitiateSession(Guid identifier, XCTCapabilities capabilities, CancellationToken cancellationToken)
        {
            await this.InvokeMethod(
                "_IDE_initiateSessionWithIdentifier:capabilities:",
                cancellationToken,
                new NSUuid(identifier),
                capabilities).ConfigureAwait(false);
        }

        public async Task StartRecordingProcess(int pid, string[] applicationSnapshotAttributes, SnapshotParameters applicationSnapshotParameters, string[] elementSnapshotAttributes, SnapshotParameters elementSnapshotParameters, string[] simpleTargetGestureNames, CancellationToken cancellationToken)
        {
            await this.InvokeMethod(
                "_IDE_startRecordingProcessPID:applicationSnapshotAttributes:applicationSnapshotParameters:elementSnapshotAttributes:elementSnapshotParameters:simpleTargetGestureNames:",
                cancellationToken,
                NSKeyedArchiver.FromObject(pid, null, NSKeyedArchiveOrder.Default),
                new InstrumentsArray(applicationSnapshotAttributes),
                Mapper.ToDictionary(applicationSnapshotParameters, MapperPropertyOrder.Default),
                new InstrumentsArray(elementSnapshotAttributes),
                Mapper.ToDictionary(elementSnapshotParameters, MapperPropertyOrder.Default),
                new InstrumentsArray(simpleTargetGestureNames)).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads on the negated channel index, the direction the runner uses for this request.
        /// </summary>
        public async Task ReadExchangeCurrentProtocolVersion(CancellationToken cancellationToken)
        {
            var request = await this.Dispatcher.ReadMethodInvokeRequest(
                cancellationToken,
                (uint)(this.ChannelIndex * -1),
                "_XCT_exchangeCurrentProtocolVersion:minimumVersion:")
                .ConfigureAwait(false);

            // Both version arguments are read but only the acknowledgement matters for the
            // exchange.
            var clientProtocolVersion = request.Arguments[0];
            var obsoleteVersionArgument = request.Arguments[1];

            await this.Dispatcher.Acknowledge(request.ChannelIndex, request.ConversationIndex, cancellationToken).ConfigureAwait(false);
            // The counter is advanced by hand after every acknowledged request read on the negated
            // index, keeping later host messages in step with the runner.
            this.Dispatcher.ConversationIndex += 1;
        }

        public async Task<object> ReadRecordEvent(CancellationToken cancellationToken)
        {
            // A null selector accepts any method name; unknown names are rejected by the switch
            // below.
            var message = await this.Dispatcher.ReadMethodInvokeRequest(cancellationToken, (uint)(this.ChannelIndex * -1), null).ConfigureAwait(false);

            // Null means no request arrived; the caller receives null instead of an event and
            // nothing is acknowledged.
            if (message == null)
            {
                return null;
            }

            object value;
            switch (message.Name)
            {
                // The orientation string carries a "UIDeviceOrientation" prefix that is stripped
                // before parsing, e.g. "UIDeviceOrientationLandscapeLeft" becomes LandscapeLeft;
                // an unknown name makes Enum.Parse throw.
                case "_XCT_recordedOrientationChange:":
                    value = new OrientationChangeEvent()
                    {
                        Orientation = Enum.Parse<UIDeviceOrientation>(((string)message.Arguments[0]).Replace("UIDeviceOrientation", string.Empty))
                    };
                    break;

                // Arguments are positional and cast directly, so a reordered or differently typed
                // payload throws an InvalidCastException before anything is acknowledged.
                case "_XCT_recordedEventNames:timestamp:duration:startLocation:startElementSnapshot:startApplicationSnapshot:endLocation:endElementSnapshot:endApplicationSnapshot:":
                    value = new InputEvent()
                    {
                        Names = (Collection<object>)message.Arguments[0],
                        Timestamp = (double)message.Arguments[1],
                        Duration = TimeSpan.FromSeconds((double)message.Arguments[2]),
                        StartLocation = ToPoint((Dictionary<string, object>)message.Arguments[3]),
                        StartElementSnapshot = Mapper.MapToType<XCElementSnapshot>(message.Arguments[4], false),
                        StartApplicationSnapshot = Mapper.MapToType<XCElementSnapshot>(message.Arguments[5], false),
                        EndLocation = ToPoint((Dictionary<string, object>)message.Arguments[6]),
                        EndElementSnapshot = Mapper.MapToType<XCElementSnapshot>(message.Arguments[7], false),
                        EndApplicationSnapshot = Mapper.MapToType<XCElementSnapshot>(message.Arguments[8], false),
                    };
                    break;

                // Throwing here leaves the request unacknowledged and the conversation counter
                // unchanged.
                default:
                    throw new InstrumentsException("Got an unexpected method invoke request: " + message.Name);

            }

            // Acknowledge only after the event was built, then advance the counter as in
            // ReadExchangeCurrentProtocolVersion.
            await this.Dispatcher.Acknowledge(message.ChannelIndex, message.ConversationIndex, cancellationToken).ConfigureAwait(false);
            this.Dispatcher.ConversationIndex += 1;

            return value;
        }

        public Task StopRecording(CancellationToken cancellationToken)
        {
            return this.Dispatcher.Invoke(this.ChannelIndex, true, "_IDE_stopRecording", new object[0], false, cancellationToken);
        }

        /// <summary>
        /// Releases all resources used by this <see cref="XCTestManagerIDEInterfaceChannel"/>.
        /// </summary>
        public override void Dispose()
        {
            // From iOS 16 on no closing handshake is performed here; only the base cleanup runs.
            if (this.Dispatcher.iOSVersion.Major < 16)
            {
                // Before Xcode 12 the host closes the channel itself; from 12 on it waits for the
                // device to close it and acknowledges that.
                if (this.Dispatcher.XcodeVersion.Major < 12)
                {
                    // Last message that should be sent to the ChannelIndex
                    try
                    {
                        // Disposal is synchronous, so the async send is blocked on; only
                        // InstrumentsException is tolerated, any other failure escapes Dispose.
                        this.Dispatcher.SendNoData5(this.ChannelIndex, true, CancellationToken.None).GetAwaiter().GetResult();
                    }
                    catch (InstrumentsException)
                    {
                        // This isn't important; if the device is no longer available, we won't
                        // receive the null message here.
                    }

                    // Tells the control channel that this index is gone so it is no longer tracked
                    // there.
                    this.controlChannel.ChannelCancelled(this.ChannelIndex, default).GetAwaiter().GetResult();
                }
                else
                {
                    // Reads the next message on the dispatcher, expected to be the device's close
                    // of this channel; any other type aborts disposal with an exception and skips
                    // base.Dispose.
                    DtxMessage message = ((Dispatcher)this.Dispatcher).ReadMessage(default).GetAwaiter().GetResult();
                    if (message.MessageType != DtxMessageType.CloseChannel)
                    {
                        throw new InstrumentsException();
                    }

                    this.Dispatcher.Acknowledge((int)message.Channel, (int)message.ConversationIndex, default).GetAwaiter().GetResult();
                }
            }

            base.Dispose();
        }

        /// <summary>
        /// Handles a method invoke request which was received on this channel.
        /// </summary>
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        /// <param name="e">
        /// A <see cref="MethodInvokeRequestReceivedEventArgs"/> that contains the event data.
        /// </param>
        public override void HandleMethodInvokeRequest(object sender, MethodInvokeRequestReceivedEventArgs e)
        {
            // With logging turned off, debug messages are answered with an error so the runner
            // does not wait for an acknowledgement, and no event is raised.
            if (e.Name == "_XCT_logDebugMessage:" && !this.CanLogDebugMessages)
            {
                this.Dispatcher.SendError(e.ChannelIndex, e.ConversationIndex, new NSError
                {
                    Code = 1,
                    LocalizedDescription = "Unable to invoke message - channel has no dispatch target",
                    Domain = "DTXConnection",
                }, default).GetAwaiter().GetResult();

                e.Handled = true;
                return;
            }

            // Debug messages are logged at verbose level only, as they can be frequent.
            if (e.Name == "_XCT_logDebugMessage:")
            {
                XcuiTestEventSource.Instance.MethodInvokeRequestVerbose(nameof(XCTestManagerIDEInterfaceChannel), e.Name);
            }
            else
            {
                XcuiTestEventSource.Instance.MethodInvokeRequest(nameof(XCTestManagerIDEInterfaceChannel), e.Name);
            }

            // Names not listed here leave Handled false, so no acknowledgement is sent and
            // ReadProgress treats the request as an error.
            switch (e.Name)
            {
                case "_XCT_didBeginExecutingTestPlan":
                    this.OnTestPlanStarted(this, EventArgs.Empty);
                    e.Handled = true;
                    break;

                case "_XCT_didFinishExecutingTestPlan":
                    this.OnTestPlanFinished(this, EventArgs.Empty);
                    e.Handled = true;
                    break;

                case "_XCT_didBeginInitializingForUITesting":
                    this.OnUITestingInitialing(this, EventArgs.Empty);
                    e.Handled = true;
                    break;

                case "_XCT_logDebugMessage:":
                    this.OnDebugMessageReceived(
                        this,
                        new DebugMessageEventArgs()
                        {
                            Message = e.Arguments[0] as string
                        });
                    e.Handled = true;
                    break;

                case "_XCT_testCase:method:didFinishActivity:":
                    this.OnActivityFinished(
                        this,
                        new ActivityEventArgs()
                        {
                            TestCase = e.Arguments[0] as string,
                            Method = e.Arguments[1] as string,
                            Activity = new Activity((Dictionary<string, object>)e.Arguments[2])
                        });
                    e.Handled = true;
                    break;

                case "_XCT_testCase:method:willStartActivity:":
                    this.OnActivityStarting(
                        this,
                        new ActivityEventArgs()
                        {
                            TestCase = e.Arguments[0] as string,
                            Method = e.Arguments[1] as string,
                            Activity = new Activity((Dictionary<string, object>)e.Arguments[2])
                        });
                    e.Handled = true;
                    break;

                case "_XCT_testCaseDidStartForTestClass:method:":
                    this.OnTestCaseStarted(
                        this,
                        new TestCaseStartedEventArgs()
                        {
                            TestClass = e.Arguments[0] as string,
                            Method = e.Arguments[1] as string
                        });
                    e.Handled = true;
                    break;

                case "_XCT_testSuite:didStartAt:":
                    string testSuite = e.Arguments[0] as string;
                    // Start times use an offset specifier, e.g. "2021-03-04 10:20:30 +0000"; any
                    // other layout throws FormatException and the request is not acknowledged.
                    DateTime time = DateTime.ParseExact(
                        e.Arguments[1] as string,
                        "yyyy-MM-dd HH:mm:ss K",
                        CultureInfo.InvariantCulture);

                    this.OnTestSuiteStarted(
                        this,
                        new TestSuiteStartedEventArgs
                        {
                            TestSuite = testSuite,
                            Timestamp = time
                        });

                    e.Handled = true;
                    break;

                case "_XCT_initializationForUITestingDidFailWithError:":
                    var error = new NSError((Dictionary<string, object>)e.Arguments[0]);

                    this.OnUITestingInitializationFailed(this, new NSErrorEventArgs(error));
                    e.Handled = true;
                    break;

                // Unlike the other cases these casts are hard; a missing or differently typed
                // argument throws instead of yielding null.
                case "_XCT_testCaseDidFinishForTestClass:method:withStatus:duration:":
                    var testClass = (string)e.Arguments[0];
                    var method = (string)e.Arguments[1];
                    var status = (string)e.Arguments[2];
                    double duration = (double)e.Arguments[3];

                    this.OnTestCaseFinished(
                        this,
                        new TestCaseFinishedEventArgs
                        {
                            TestClass = testClass,
                            Method = method,
                            Status = status,
                            Duration = TimeSpan.FromSeconds(duration)
                        });

                    e.Handled = true;
                    break;

                // Newer form of the suite-finished message that carries a skip count.
                case "_XCT_testSuite:didFinishAt:runCount:skipCount:failureCount:unexpectedFailureCount:testDuration:totalDuration:":
                    string finishedSuite = (string)e.Arguments[0];
                    string finishTime = (string)e.Arguments[1];
                    int runCount = (int)e.Arguments[2];
                    int skipCount = (int)e.Arguments[3];
                    int failureCount = (int)e.Arguments[4];
                    int unexpectedFailureCount = (int)e.Arguments[5];
                    double testDuration = (double)e.Arguments[6];
                    double totalDuration = (double)e.Arguments[7];

                    this.OnTestSuiteFinished(
                        this,
                        new TestSuiteFinishedEventArgs
                        {
                            TestSuite = finishedSuite,
                            Time = DateTimeOffset.ParseExact(
                                finishTime,
                                "yyyy-MM-dd HH:mm:ss zzz",
                                CultureInfo.InvariantCulture.DateTimeFormat),
                            RunCount = runCount,
                            SkipCount = skipCount,
                            FailureCount = failureCount,
                            UnexpectedFailureCount = unexpectedFailureCount,
                            TestDuration = TimeSpan.FromSeconds(testDuration),
                            TotalDuration = TimeSpan.FromSeconds(totalDuration)
                        });

                    e.Handled = true;
                    break;

                // Older form without a skip count; SkipCount is reported as zero so both forms
                // raise the same event.
                case "_XCT_testSuite:didFinishAt:runCount:withFailures:unexpected:testDuration:totalDuration:":
                    string olderFinishedSuite = (string)e.Arguments[0];
                    string olderFinishTime = (string)e.Arguments[1];
                    int olderRunCount = (int)e.Arguments[2];
                    int olderFailureCount = (int)e.Arguments[3];
                    int olderUnexpectedFailureCount = (int)e.Arguments[4];
                    double olderTestDuration = (double)e.Arguments[5];
                    double olderTotalDuration = (double)e.Arguments[6];

                    this.OnTestSuiteFinished(
                        this,
                        new TestSuiteFinishedEventArgs
                        {
                            TestSuite = olderFinishedSuite,
                            Time = DateTimeOffset.ParseExact(
                                olderFinishTime,
                                "yyyy-MM-dd HH:mm:ss zzz",
                                CultureInfo.InvariantCulture.DateTimeFormat),
                            RunCount = olderRunCount,
                            SkipCount = 0,
                            FailureCount = olderFailureCount,
                            UnexpectedFailureCount = olderUnexpectedFailureCount,
                            TestDuration = TimeSpan.FromSeconds(olderTestDuration),
                            TotalDuration = TimeSpan.FromSeconds(olderTotalDuration)
                        });

                    e.Handled = true;
                    break;
            }

            // Acknowledged only after the event handlers have returned, so a handler that throws
            // leaves the request unacknowledged.
            if (e.Handled)
            {
                this.SendAcknowledgement(e, default).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Returns false only when no request arrived; each handled request is acknowledged by
        /// HandleMethodInvokeRequest.
        /// </summary>
        public async Task<bool> ReadProgress(CancellationToken cancellationToken)
        {
            var message = await Dispatcher.ReadMethodInvokeRequest(cancellationToken, (uint)ChannelIndex, null).ConfigureAwait(false);

            if (message == null)
            {
                return false;
            }

            HandleMethodInvokeRequest(this, message);

            if (!message.Handled)
            {
                // An unhandled name is reported as an exception rather than skipped, because it
                // has not been acknowledged.
                throw new InstrumentsException(string.Format("A {0} method invoke request was not handled", message));
            }

            return true;
        }

        protected void OnDebugMessageReceived(object sender, DebugMessageEventArgs e)
        {
            XcuiTestEventSource.Instance.DebugMessageReceived(e.Message);
            this.DebugMessageReceived?.Invoke(sender, e);
        }

        protected void OnActivityFinished(object sender, ActivityEventArgs e)
        {
            XcuiTestEventSource.Instance.ActivityFinished(e.TestCase, e.Activity.Title, e.Method);
            this.ActivityFinished?.Invoke(sender, e);
        }

        protected void OnActivityStarting(object sender, ActivityEventArgs e)
        {
            XcuiTestEventSource.Instance.ActivityStarting(e.TestCase, e.Activity.Title, e.Method);
            this.ActivityStarting?.Invoke(sender, e);
        }

        protected void OnTestPlanStarted(object sender, EventArgs e) => this.TestPlanStarted?.Invoke(sender, e);

        protected void OnTestPlanFinished(object sender, EventArgs e) => this.TestPlanFinished?.Invoke(sender, e);

        protected void OnUITestingInitialing(object sender, EventArgs e) => this.UITestingInitializing?.Invoke(sender, e);

        protected void OnUITestingInitializationFailed(object sender, NSErrorEventArgs e) => this.UITestingInitializationFailed?.Invoke(sender, e);

        protected void OnTestSuiteStarted(object sender, TestSuiteStartedEventArgs e)
        {
            XcuiTestEventSource.Instance.TestSuiteStarted(e.TestSuite, e.Timestamp);
            this.TestSuiteStarted?.Invoke(sender, e);
        }

        protected void OnTestSuiteFinished(object sender, TestSuiteFinishedEventArgs e)
        {
            XcuiTestEventSource.Instance.TestSuiteFinished(e.TestSuite, e.Time);
            this.TestSuiteFinished?.Invoke(sender, e);
        }

        protected void OnTestCaseStarted(object sender, TestCaseStartedEventArgs e)
        {
            XcuiTestEventSource.Instance.TestCaseStarted(e.TestClass, e.Method);
            this.TestCaseStarted?.Invoke(sender, e);
        }

        protected void OnTestCaseFinished(object sender, TestCaseFinishedEventArgs e)
        {
            XcuiTestEventSource.Instance.TestCaseFinished(e.TestClass, e.Method);
            this.TestCaseFinished?.Invoke(sender, e);
        }

        /// <summary>
        /// Returns null for a missing location; the coordinates must be boxed doubles, which are
        /// narrowed to float.
        /// </summary>
        private static PointF? ToPoint(Dictionary<string, object> value)
        {
            if (value == null)
            {
                return null;
            }

            return new PointF()
            {
                X = (float)((double)value["x"]),
                Y = (float)((double)value["y"]),
            };
        }
    }
}
