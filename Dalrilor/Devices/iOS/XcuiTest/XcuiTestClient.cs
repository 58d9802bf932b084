/*
 * Runs an XCUITest session against the device's test manager service over a single stream. Create
 * opens the stream through the muxer, and the caller must then call InitiateSession,
 * WaitForTestBundleReady, StartExecutingTestPlan and ReadProgress in that order; each later step
 * throws InvalidOperationException if the channel that the earlier step stores is still null.
 * InitiateSession builds the Dispatcher and control channel, exchanges capabilities and opens the
 * session on a short-lived IDE interface channel. WaitForTestBundleReady accepts the device's
 * channel request and keeps that channel for every later read. An XCTest major version of 12 or
 * above selects the newer message forms, and the test events the channel raises are forwarded to
 * the sink.
 */
namespace Dalrilor.Devices.iOS.XcuiTest
{
    using Dalrilor.Devices.iOS.Instruments;
    using Dalrilor.Devices.iOS.Managed;
    using Dalrilor.Instruments.XcuiTest;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using Dalrilor.iOS.Instruments.Archives;
    using Dalrilor.iOS.Instruments.Channels;
    using Dalrilor.iOS.Instruments.Channels.XCTestManagerIDEInterface;
    using Dalrilor.iOS.Instruments.Channels.ProcessControl;
    using Dalrilor.iOS.Instruments.XcuiTest;
    using Dalrilor.iOS.Instruments.Dtx;

    internal class XcuiTestClient : IXcuiTestClient, IDisposable
    {
        /// <summary>
        /// Create passes both this name and the secure one to the muxer, together with a flag that
        /// is true from iOS 13.6 onward.
        /// </summary>
        public const string ServiceName = "com.apple.testmanagerd.lockdown";

        public const string SecureServiceName = "com.apple.testmanagerd.lockdown.secure";

        /// <summary>
        /// Owned by this client and disposed in Dispose; the Dispatcher uses it both for reading
        /// and for writing.
        /// </summary>
        private readonly Stream stream;
        private readonly IXcuiTestClientEventSink sink;

        /// <summary>
        /// Null until InitiateSession runs; WaitForTestBundleReady relies on it to read the
        /// device's channel request.
        /// </summary>
        private ControlChannel? controlChannel;
        /// <summary>
        /// Set by WaitForTestBundleReady; the public StartExecutingTestPlan, ReadProgress and
        /// ReadProgressMessage all depend on it.
        /// </summary>
        private XCTestManagerIDEInterfaceChannel? xcTestManagerIdeInterfaceChannel;

        /// <summary>
        /// Sent only with the XCTest 12+ test-runner-ready message, so changing it after
        /// WaitForTestBundleReady has no effect.
        /// </summary>
        public XCTAttachmentLifetime UserAttachmentLifetime { get; set; } = XCTAttachmentLifetime.DeleteOnSuccess;

        public XCTAttachmentLifetime SystemAttachmentLifetime { get; set; } = XCTAttachmentLifetime.DeleteAlways;

        public XcuiTestClient(Stream stream, AppleVersion iosVersion, AppleVersion xctestVersion, IXcuiTestClientEventSink sink)
        {
            this.stream = stream ?? throw new ArgumentNullException(nameof(stream));
            this.iOSVersion = iosVersion ?? throw new ArgumentNullException(nameof(iosVersion));
            this.XCTestVersion = xctestVersion ?? throw new ArgumentNullException(nameof(xctestVersion));
            this.sink = sink ?? throw new ArgumentNullException(nameof(sink));
        }

        /// <summary>
        /// Gets the interface on which to raise debug messages.
        /// </summary>
        public IXcuiTestClientEventSink Sink => this.sink;

        /// <summary>
        /// Gets the stream used to communicate with the device.
        /// </summary>
        public Stream Stream => this.stream;

        /// <summary>
        /// Gets the instruments dispatcher instance used to communicate with the device.
        /// </summary>
        public Dispatcher Dispatcher {get; protected set;}

        /// <summary>
        /// Gets the iOS version we're connecting to.
        /// </summary>
        public AppleVersion iOSVersion { get; private set; }

        /// <summary>
        /// Gets the XCTest version we're using.
        /// </summary>
        public AppleVersion XCTestVersion { get; private set; }

        /// <summary>
        /// Number of progress messages read before the bundle-ready message; zero or a negative
        /// value skips the loop.
        /// </summary>
        public int PreTestBundleReadyDebugMessageCount { get; set; }

        /// <summary>
        /// Number of progress messages read after the bundle-ready message, with the same handling
        /// of zero.
        /// </summary>
        public int PostTestBundleReadyDebugMessageCount { get; set; }

        public static async Task<XcuiTestClient> Create(IMuxerDeviceClient muxer, IMuxerDevice device, AppleVersion iosVersion, AppleVersion xctestVersion, IXcuiTestClientEventSink sink, CancellationToken cancellationToken)
        {
            if (muxer == null)
            {
                throw new ArgumentNullException(nameof(muxer));
            }

            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            // The flag is true for iOS 13.6 and later, e.g. false for 13.5 and true for 13.6 or
            // 14.0.
            return new XcuiTestClient(await muxer.Connect(device, ServiceName, SecureServiceName, iosVersion >= AppleVersion.iOS13_6, cancellationToken).ConfigureAwait(false), iosVersion, xctestVersion, sink);
        }

        /// <summary>
        /// Initiates a new instruments session.
        /// </summary>
        public virtual async Task InitiateSession(Guid identifier, string client, string path, int protocolVersion, CancellationToken cancellationToken)
        {
            // The same stream serves as both input and output, and a repeated call replaces the
            // previous Dispatcher.
            this.Dispatcher = new Dispatcher(stream, stream, iOSVersion, XCTestVersion);
            // The index is raised before any message is exchanged; for XCTest below 12 it is set
            // back to 1 once the session has been initiated.
            this.Dispatcher.ConversationIndex++;

            if (this.XCTestVersion.Major >= 12)
            {
                this.Dispatcher.KeyedArchiveOrder = NSKeyedArchiveOrder.Vato;
            }

            this.controlChannel = new ControlChannel(this.Dispatcher);
            // The device's capability announcement is read first, and only then is ours sent in
            // reply.
            await controlChannel.ReadNotifyOfPublishedCapabilitiesMessage(cancellationToken).ConfigureAwait(false);
            await controlChannel.NotifyOfPublishedCapabilities(true, cancellationToken).ConfigureAwait(false);
            cancellationToken.ThrowIfCancellationRequested();

            // This channel, opened with code 1, serves only to start the session and is disposed
            // straight afterwards; the channel used for the test run comes later from the device.
            using (var daemonConnectionInterface = await XCTestManagerIDEInterfaceChannel.Create(this.controlChannel, 1, cancellationToken).ConfigureAwait(false))
            {
                if (XCTestVersion.Major >= 12)
                {
                    // Attempt to start a session using kertest12
                    try
                    {
                        // If the device rejects this capability-based request with an
                        // InstrumentsException, the catch below repeats the session start in the
                        // legacy form, using the client, path and protocol version.
                        await daemonConnectionInterface.InitiateSession(identifier, new XCTCapabilities()
                        {
                            TestTimeout = true,
                            SkippedTest = true,
                            XCTissue = true
                        }, cancellationToken).ConfigureAwait(false);
                    }
                    catch (InstrumentsException)
                    {
                        // InitiateSession can fail on some older iOS versions
                        // in that case, retry the session using kertest11
                        await daemonConnectionInterface.InitiateSession(identifier, client, path, protocolVersion, cancellationToken).ConfigureAwait(false);
                    }
                }
                else
                {
                    await daemonConnectionInterface.InitiateSession(identifier, client, path, protocolVersion, cancellationToken).ConfigureAwait(false);
                }
            }

            if (XCTestVersion.Major < 12)
            {
                // For XCTest 11 and below, this restores the index to 1 after the session
                // exchange, whatever value it reached during that exchange.
                this.Dispatcher.ConversationIndex = 1;
            }
        }

        /// <summary>
        /// Waits for the test bundle to be ready.
        /// </summary>
        public async Task WaitForTestBundleReady(Guid identifier, string testModuleName, IInstalledApp testBundle, string appBundlePath, int protocolVersion, Dictionary<string, object> customConfiguration, CancellationToken cancellationToken)
        {
            if (this.controlChannel == null)
            {
                throw new InvalidOperationException("Call InitiateSession first");
            }

            XcuiTestEventSource.Instance.ReadingTestManagerIDEChannelRequest();
            var channelRequest = await this.controlChannel.ReadRequestChannelMessage(cancellationToken).ConfigureAwait(false);
            XcuiTestEventSource.Instance.ReadTestManagerIDEChannelRequest(channelRequest.ChannelCode, channelRequest.ChannelIdentifier);

            // Only this exact identifier is accepted; any other request ends the call with an
            // InstrumentsException that carries no message.
            if (channelRequest.ChannelIdentifier != "dtxproxy:XCTestDriverInterface:XCTestManager_IDEInterface")
            {
                throw new InstrumentsException();
            }

            XcuiTestEventSource.Instance.CreatingTestManagerIDEChannel();
            // The channel is bound to the code chosen by the device, so messages the device sends
            // on that code reach this channel.
            this.xcTestManagerIdeInterfaceChannel = new XCTestManagerIDEInterfaceChannel(this.controlChannel, channelRequest.ChannelCode);
            XcuiTestEventSource.Instance.CreatedTestManagerIDEChannel();

            for (int i = 0; i < this.PreTestBundleReadyDebugMessageCount; i++)
            {
                await this.ReadProgressMessage(cancellationToken).ConfigureAwait(false);
            }

            XcuiTestEventSource.Instance.ReadingTestBundleReadyMessage();
            // XCTest 12+ waits for the test-runner-ready message and passes the bundle details and
            // attachment lifetimes; older versions only read the bundle-ready message.
            if (this.XCTestVersion.Major >= 12)
            {
                // kertest12
                await this.xcTestManagerIdeInterfaceChannel.ReadTestRunnerReadyMessage(identifier, testModuleName, testBundle, appBundlePath, this.UserAttachmentLifetime, this.SystemAttachmentLifetime, customConfiguration, cancellationToken).ConfigureAwait(false);
            }
            else
            {
                // kertest10
                await this.xcTestManagerIdeInterfaceChannel.ReadTestBundleReadyMessage(cancellationToken).ConfigureAwait(false);
            }

            for (int i = 0; i < this.PostTestBundleReadyDebugMessageCount; i++)
            {
                await this.ReadProgressMessage(cancellationToken).ConfigureAwait(false);
            }
            XcuiTestEventSource.Instance.ReadTestBundleReadyMessage();
        }

        public Task<NSError?> StartExecutingTestPlan(int protocolVersion, CancellationToken cancellationToken)
        {
            // The stored channel can still be null here, in which case the internal overload
            // throws InvalidOperationException.
            return this.StartExecutingTestPlan(this.xcTestManagerIdeInterfaceChannel, protocolVersion, cancellationToken);
        }

        public virtual async Task ReadProgress(CancellationToken cancellationToken)
        {
            if (this.xcTestManagerIdeInterfaceChannel == null)
            {
                throw new InvalidOperationException("Call StartExecutingTestPlan first");
            }

            bool res = true;
            // The loop ends when a read returns false or cancellation is requested; a cancellation
            // seen between reads ends it quietly instead of throwing.
            while (res && !cancellationToken.IsCancellationRequested)
            {
                res = await this.ReadProgressMessage(cancellationToken).ConfigureAwait(false);
            }
        }

        public virtual Task<bool> ReadProgressMessage(CancellationToken cancellationToken)
        {
            if (this.xcTestManagerIdeInterfaceChannel == null)
            {
                throw new InvalidOperationException("Call StartExecutingTestPlan first");
            }

            // A single message is read; its result tells ReadProgress whether to keep reading.
            return this.xcTestManagerIdeInterfaceChannel.ReadProgress(cancellationToken);
        }

        public void Dispose()
        {
            // Only the stream is disposed; the channels and the Dispatcher are dropped without
            // their own cleanup.
            this.stream.Dispose();
        }

        internal async Task<NSError?> StartExecutingTestPlan(IXCTestManagerIDEInterfaceChannel xcTestManagerIdeInterfaceChannel, int protocolVersion, CancellationToken cancellationToken)
        {
            if (xcTestManagerIdeInterfaceChannel == null)
            {
                throw new InvalidOperationException("Call WaitForTestBundleReady first");
            }

            // The handlers are attached after the start request has been sent; events are raised
            // only while ReadProgress reads messages, so those arriving during the loop below are
            // still delivered.
            await xcTestManagerIdeInterfaceChannel.StartExecutingTestPlan(protocolVersion, cancellationToken).ConfigureAwait(false);
            xcTestManagerIdeInterfaceChannel.TestCaseStarted += sink.TestCaseStarted;
            xcTestManagerIdeInterfaceChannel.TestCaseFinished += sink.TestCaseFinished;
            xcTestManagerIdeInterfaceChannel.TestPlanStarted += sink.TestPlanStarted;
            xcTestManagerIdeInterfaceChannel.TestPlanFinished += sink.TestPlanFinished;
            xcTestManagerIdeInterfaceChannel.TestSuiteStarted += sink.TestSuiteStarted;
            xcTestManagerIdeInterfaceChannel.TestSuiteFinished += sink.TestSuiteFinished;
            xcTestManagerIdeInterfaceChannel.UITestingInitializing += sink.UITestingInitializing;
            xcTestManagerIdeInterfaceChannel.UITestingInitializationFailed += sink.UITestingInitializationFailed;
            xcTestManagerIdeInterfaceChannel.ActivityFinished += sink.ActivityFinished;
            xcTestManagerIdeInterfaceChannel.ActivityStarting += sink.ActivityStarting;
            xcTestManagerIdeInterfaceChannel.DebugMessageReceived += sink.DebugMessageReceived;

            NSError? error = null;
            bool uiTestingInitializedOrFailed = false;

            // These lambdas capture locals of this call; the start of a test suite is taken as the
            // sign that UI testing initialised successfully.
            xcTestManagerIdeInterfaceChannel.TestSuiteStarted += (object? sender, TestSuiteStartedEventArgs e) =>
            {
                uiTestingInitializedOrFailed = true;
            };

            // A failure both ends the loop below and keeps the error that this method returns.
            xcTestManagerIdeInterfaceChannel.UITestingInitializationFailed += (object? sender, NSErrorEventArgs e) =>
            {
                uiTestingInitializedOrFailed = true;
                XcuiTestEventSource.Instance.UITestingInitializationFailed(e.Error.ToString());
                error = e.Error;
            };

            bool res = true;
            // Reading stops at the first suite start, an initialisation failure, cancellation, or
            // a false result from ReadProgress; the remaining progress is left for ReadProgress.
            while (res && !(uiTestingInitializedOrFailed || cancellationToken.IsCancellationRequested))
            {
                res = await xcTestManagerIdeInterfaceChannel.ReadProgress(cancellationToken).ConfigureAwait(false);
            }

            // This is null unless initialisation failed, so a null result can also follow
            // cancellation or a false read from ReadProgress.
            return error;
        }
    }
}
