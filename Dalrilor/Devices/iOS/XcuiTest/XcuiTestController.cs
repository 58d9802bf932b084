/*
 * Connects to the device's test manager service and drives a UI test session over one stream. Each
 * InitiateControlSession overload builds a fresh Dispatcher on that stream and wraps it in a
 * ControlChannel that trades published capabilities with the device. It then opens an
 * XCTestManagerIDEInterfaceChannel, through which the session is started, crash reports are
 * requested, the test session is authorized and progress is read. The Dispatcher and both channel
 * fields are replaced by each initiation, so AuthorizeTestSession, ReadProgress and
 * ReadProgressMessage depend on one overload having run first. Protocol versions below 29 use the
 * overload taking a process ID; 29 and above use the other one, followed by AuthorizeTestSession.
 */
namespace Dalrilor.Devices.iOS.XcuiTest
{
    using System;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using Dalrilor.Devices.iOS.Instruments;
    using Dalrilor.Devices.iOS.Managed;
    using Dalrilor.iOS.Instruments.Archives;
    using Dalrilor.iOS.Instruments.Channels;
    using Dalrilor.iOS.Instruments.Channels.XCTestManagerIDEInterface;
    using Dalrilor.iOS.Instruments.Channels.ProcessControl;
    using Dalrilor.iOS.Instruments.XcuiTest;
    using Dalrilor.iOS.Instruments.Dtx;

    internal class XcuiTestController : IXcuiTestController
    {
        /// <summary>
        /// Create passes both names to the muxer, together with a flag saying whether SSL is
        /// required.
        /// </summary>
        public const string ServiceName = "com.apple.testmanagerd.lockdown";
        public const string SecureServiceName = "com.apple.testmanagerd.lockdown.secure";

        /// <summary>
        /// The network stream to the service.
        /// </summary>
        private readonly Stream stream;

        /// <summary>
        /// The sink that will retrieve events from the controller.
        /// </summary>
        private readonly IXcuiTestControllerEventSink sink;

        /// <summary>
        /// A channel to the application.
        /// </summary>
        private ControlChannel controlChannel;

        /// <summary>
        /// A channel to the device service.
        /// </summary>
        private XCTestManagerIDEInterfaceChannel xcTestManagerIdeInterfaceChannel;

        /// <summary>
        /// Only stores its arguments; nothing is sent until an InitiateControlSession overload
        /// runs. A null for any argument throws ArgumentNullException.
        /// </summary>
        public XcuiTestController(Stream stream, AppleVersion iosVersion, AppleVersion xctestVersion, IXcuiTestControllerEventSink sink)
        {
            this.stream = stream ?? throw new ArgumentNullException(nameof(stream));
            this.iOSVersion = iosVersion ?? throw new ArgumentNullException(nameof(iosVersion));
            this.XCTestVersion = xctestVersion ?? throw new ArgumentNullException(nameof(xctestVersion));
            this.sink = sink ?? throw new ArgumentNullException(nameof(sink));
        }

        public IXcuiTestControllerEventSink Sink => this.sink;

        /// <summary>
        /// Gets the network stream that is connected to the device.
        /// </summary>
        public Stream Stream => this.stream;

        /// <summary>
        /// Set only in the constructor and handed to each Dispatcher. A major number above 13
        /// enables crash-report requests, debug logging during setup and the authorize path.
        /// </summary>
        public AppleVersion iOSVersion { get; private set; }

        /// <summary>
        /// A major of 12 or later switches the keyed-archive order, skips the extra
        /// conversation-index step and enables the fallback chain in the protocol-29 overload.
        /// </summary>
        public AppleVersion XCTestVersion { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating the order of the processes when the <see cref="XcuiTestController"/> asks
        /// for the names of the crash reports to be collected.
        /// </summary>
        public CrashReportProcessOrder CrashReportProcessOrder { get; set; }

        /// <summary>
        /// Gets or sets a value indicating how many debug messages the controller has to respond to
        /// before it can authorize the test session.
        /// </summary>
        public int DebugMessageCountBeforeAuthorizeTestSession { get; set; }

        /// <summary>
        /// Null until an InitiateControlSession overload creates it; each call replaces it.
        /// </summary>
        protected Dispatcher Dispatcher { get; set; }

        /// <summary>
        /// Opens the service connection and wraps it in a controller; muxer and device must not be
        /// null. SSL is required from iOS 13.6 on, so 13.5 passes false and 13.6 passes true.
        /// </summary>
        public static async Task<XcuiTestController> Create(IMuxerDeviceClient muxer, IMuxerDevice device, AppleVersion iosVersion, AppleVersion xctestVersion, IXcuiTestControllerEventSink sink, CancellationToken cancellationToken)
        {
            if (muxer == null)
            {
                throw new ArgumentNullException(nameof(muxer));
            }

            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            bool requiresSsl = iosVersion >= AppleVersion.iOS13_6;
            return new XcuiTestController(await muxer.Connect(
                device,
                XcuiTestController.ServiceName,
                XcuiTestController.SecureServiceName,
                requiresSsl,
                cancellationToken).ConfigureAwait(false), iosVersion, xctestVersion, sink);
        }

        /// <summary>
        /// Initiates a control session with the device. Use <see cref="InitiateControlSession(int, IInstalledApp, int, CancellationToken)"/>
        /// to initiate a control session using NSKeyedArchiver.
        /// </summary>
        /// <param name="testProcessId">
        /// The process ID of the test process to control.
        /// </param>
        /// <param name="testBundle">
        /// The test bundle which contains the process.
        /// </param>
        /// <param name="protocolVersion">
        /// Thep protocol version to use.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which can be used to cancel the operation.
        /// </param>
        /// <returns>
        /// A task which represents the asynchronous operation.
        /// </returns>
        public async Task InitiateControlSession(int testProcessId, IInstalledApp testBundle, int protocolVersion, CancellationToken cancellationToken)
        {
            // Protocol 29 and later must use the overload without a process ID, so the two
            // overloads never accept the same version.
            if (protocolVersion >= 29)
            {
                throw new InstrumentsException("You cannot call InitiateControlSession using protocol version 29 or later");
            }

            // The same service stream is passed for both stream arguments.
            this.Dispatcher = new Dispatcher(this.stream, this.stream, this.iOSVersion, this.XCTestVersion);

            // Here the conversation index is raised before any message is exchanged. The
            // protocol-29 overload raises it only after the exchange, and only for XCTest below
            // 12.
            this.Dispatcher.ConversationIndex += 1;
            this.controlChannel = new ControlChannel(this.Dispatcher);

            // The device's published-capabilities message is read before this side announces its
            // own.
            await this.controlChannel.ReadNotifyOfPublishedCapabilitiesMessage(cancellationToken).ConfigureAwait(false);
            await this.controlChannel.NotifyOfPublishedCapabilities(true, cancellationToken).ConfigureAwait(false);
            // If cancellation was requested during the exchange, this stops before the IDE
            // interface channel is created.
            cancellationToken.ThrowIfCancellationRequested();

            this.xcTestManagerIdeInterfaceChannel = await XCTestManagerIDEInterfaceChannel.Create(this.controlChannel, 1, cancellationToken).ConfigureAwait(false);
            // From here on, debug messages on this channel reach the sink.
            this.xcTestManagerIdeInterfaceChannel.DebugMessageReceived += this.sink.DebugMessageReceived;

            await this.xcTestManagerIdeInterfaceChannel.InitiateControlSession(testProcessId, protocolVersion, cancellationToken).ConfigureAwait(false);

            // Only iOS majors above 13 get a crash-report request. It names three processes, one
            // of which is the test bundle's executable.
            if (this.iOSVersion.Major > 13)
            {
                await this.xcTestManagerIdeInterfaceChannel.CollectNewCrashReports(
                    new string[]
                    {
                        "/var/mobile/Library/Logs/CrashReporter/"
                    },
                    new string[] { "XCTRunner", testBundle.BundleExecutable, "xctest" },
                    cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Initiates a control session with the device. Use <see cref="InitiateControlSession(IInstalledApp, int, CancellationToken)"/>
        /// to initiate a control session using XCTestCapabilities.
        /// </summary>
        /// <param name="testBundle">
        /// The test bundle containing the process to control.
        /// </param>
        /// <param name="protocolVersion">
        /// The protocol version to use.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which can be used to cancel the operation.
        /// </param>
        /// <returns>
        /// A task which represents the asynchronous operation.
        /// </returns>
        public async Task InitiateControlSession(IInstalledApp testBundle, int protocolVersion, CancellationToken cancellationToken)
        {
            // Versions 28 and below must use the overload that takes a process ID.
            if (protocolVersion < 29)
            {
                throw new InstrumentsException("You cannot call InitiateControlSession using protocol version 28 or earlier");
            }

            this.Dispatcher = new Dispatcher(this.stream, this.stream, this.iOSVersion, this.XCTestVersion);

            if (this.XCTestVersion.Major >= 12)
            {
                // The archive order is switched before any channel is built on this dispatcher.
                this.Dispatcher.KeyedArchiveOrder = NSKeyedArchiveOrder.Vato;
            }

            this.controlChannel = new ControlChannel(this.Dispatcher);

            await this.controlChannel.ReadNotifyOfPublishedCapabilitiesMessage(cancellationToken).ConfigureAwait(false);
            await this.controlChannel.NotifyOfPublishedCapabilities(true, cancellationToken).ConfigureAwait(false);
            cancellationToken.ThrowIfCancellationRequested();

            if (this.XCTestVersion.Major < 12)
            {
                this.Dispatcher.ConversationIndex += 1;
            }
            
            this.xcTestManagerIdeInterfaceChannel = await XCTestManagerIDEInterfaceChannel.Create(this.controlChannel, 1, cancellationToken).ConfigureAwait(false);
            // During setup, debug logging is allowed only on iOS majors above 13. It is turned on
            // unconditionally once initiation finishes.
            this.xcTestManagerIdeInterfaceChannel.CanLogDebugMessages = this.iOSVersion.Major > 13;
            this.xcTestManagerIdeInterfaceChannel.DebugMessageReceived += this.sink.DebugMessageReceived;

            // Tries three forms of initiation in turn: with XCTCapabilities, then with only the
            // protocol version, then with a null process ID. An InstrumentsException from either
            // of the first two moves on to the next form. An exception from the last form
            // propagates, and so does any exception of another type from any form.
            if (this.XCTestVersion.Major >= 12)
            {
                bool didInitiateControlSession = false;
                try
                {
                    await this.xcTestManagerIdeInterfaceChannel.InitiateControlSession(new XCTCapabilities(), cancellationToken).ConfigureAwait(false);
                    didInitiateControlSession = true;
                }
                catch (InstrumentsException)
                {
                }

                if (!didInitiateControlSession)
                {
                    try
                    {
                        await this.xcTestManagerIdeInterfaceChannel.InitiateControlSession(protocolVersion, cancellationToken).ConfigureAwait(false);
                        didInitiateControlSession = true;
                    }
                    catch (InstrumentsException)
                    {
                    }
                }

                if (!didInitiateControlSession)
                {
                    await this.xcTestManagerIdeInterfaceChannel.InitiateControlSession(testProcessId: null, protocolVersion, cancellationToken).ConfigureAwait(false);
                }
            }
            else
            {
                await this.xcTestManagerIdeInterfaceChannel.InitiateControlSession(protocolVersion, cancellationToken).ConfigureAwait(false);
            }

            string[] processNames;
            // Protocol 36 and later raise the conversation index once more and ask for four
            // process names, in the order chosen by CrashReportProcessOrder. Any unlisted value
            // falls back to the SpringBoard, backboardd, xctest, bundle order. Earlier protocols
            // ask for xctest alone.
            if (protocolVersion >= 36)
            {
                this.Dispatcher.ConversationIndex += 1;

                switch (this.CrashReportProcessOrder)
                {
                    case CrashReportProcessOrder.SpringboardBackboardXctestBundle:
                        processNames = new[] { "SpringBoard", "backboardd", "xctest", testBundle.BundleExecutable };
                        break;
                    case CrashReportProcessOrder.XctestBackboardBundleSpringboard:
                        processNames = new[] { "xctest", "backboardd", testBundle.BundleExecutable, "SpringBoard" };
                        break;
                    case CrashReportProcessOrder.BackboardSpringboardXctestBundle:
                        processNames = new[] { "backboardd", "SpringBoard", "xctest", testBundle.BundleExecutable };
                        break;
                    case CrashReportProcessOrder.XctestSpringboardBackboardBundle:
                        processNames = new[] { "xctest", "SpringBoard", "backboardd", testBundle.BundleExecutable };
                        break;
                    default:
                        processNames = new[] { "SpringBoard", "backboardd", "xctest", testBundle.BundleExecutable };
                        break;
                }
            }
            else
            {
                processNames = new[] { "xctest" };
            }

            // Crash reports are requested only on iOS majors above 13; with XCTest 12 or later the
            // same request is sent twice.
            if (this.iOSVersion.Major > 13)
            {
                await this.xcTestManagerIdeInterfaceChannel.CollectNewCrashReports(new string[] { "/var/mobile/Library/Logs/CrashReporter/" }, processNames, cancellationToken).ConfigureAwait(false);

                if (this.XCTestVersion.Major >= 12)
                {
                    await this.xcTestManagerIdeInterfaceChannel.CollectNewCrashReports(new string[] { "/var/mobile/Library/Logs/CrashReporter/" }, processNames, cancellationToken).ConfigureAwait(false);
                }
            }

            this.xcTestManagerIdeInterfaceChannel.CanLogDebugMessages = true;
        }

        /// <summary>
        /// Only for protocol 29 and later. First it consumes
        /// DebugMessageCountBeforeAuthorizeTestSession progress messages and throws
        /// InstrumentsException if any read returns false. A count of zero or less reads none; a
        /// count of 2 reads two messages, then authorizes.
        /// </summary>
        public async Task AuthorizeTestSession(int processId, IInstalledApp testBundle, int protocolVersion, CancellationToken cancellationToken)
        {
            if (protocolVersion < 29)
            {
                throw new InstrumentsException("You cannot call AuthorizeTestSession using protocol version 28 or earlier");
            }

            for (var i = 0; i < DebugMessageCountBeforeAuthorizeTestSession; ++i)
            {
                // These reads use the caller's cancellation token, so the loop can be cancelled
                // while waiting.
                if (!await this.ReadProgressMessage(cancellationToken).ConfigureAwait(false))
                {
                    throw new InstrumentsException();
                }
            }

            // On iOS majors above 13, the session is authorized for the process, and XCTest below
            // 12 also requests crash reports for four processes. On iOS 13 and earlier, the
            // process ID is instead passed to the process-ID form of InitiateControlSession.
            if (this.iOSVersion.Major > 13)
            {
                await this.xcTestManagerIdeInterfaceChannel.AuthorizeTestSession(processId, cancellationToken).ConfigureAwait(false);

                if (this.XCTestVersion.Major < 12)
                {
                    await this.xcTestManagerIdeInterfaceChannel.CollectNewCrashReports(new string[] { "/var/mobile/Library/Logs/CrashReporter/" }, new string[] { "SpringBoard", "xctest", testBundle.BundleExecutable, "backboardd" }, cancellationToken).ConfigureAwait(false);
                }
            }
            else
            {
                await this.xcTestManagerIdeInterfaceChannel.InitiateControlSession(processId, protocolVersion, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Reads progress messages until the channel returns false or cancellation is requested.
        /// Cancellation noticed between reads ends the loop without throwing.
        /// </summary>
        public virtual async Task ReadProgress(CancellationToken cancellationToken)
        {
            if (this.xcTestManagerIdeInterfaceChannel == null)
            {
                throw new InvalidOperationException("Call InitiateControlSession first");
            }

            var result = true;

            while (result && !cancellationToken.IsCancellationRequested)
            {
                result = await this.xcTestManagerIdeInterfaceChannel.ReadProgress(cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Reads exactly one progress message and returns the channel's result;
        /// AuthorizeTestSession uses it to skip messages. It needs an initiated session, because
        /// the channel field is set only there.
        /// </summary>
        public Task<bool> ReadProgressMessage(CancellationToken cancellationToken)
        {
            return this.xcTestManagerIdeInterfaceChannel.ReadProgress(cancellationToken);
        }

        /// <summary>
        /// Disposes the stream in every case, including a stream passed directly to the
        /// constructor.
        /// </summary>
        public void Dispose()
        {
            this.stream.Dispose();
        }
    }
}
