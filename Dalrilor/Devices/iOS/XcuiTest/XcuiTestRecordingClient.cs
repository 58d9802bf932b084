/*
 * Records user interactions with a process over a stream it is given. Record builds a fresh
 * Dispatcher with events off and unprocessed-message tracking on, then exchanges published
 * capabilities through a ControlChannel. It then opens an XCTestManagerIDEInterfaceChannel,
 * initiates a session, starts recording the process and reads the protocol-version exchange. After
 * that it signals onReady and feeds each record event to messageHandler until the stream of events
 * ends. Dispose closes the stream only when the client was told it owns it.
 */
namespace Dalrilor.Devices.iOS.XcuiTest
{
    using Dalrilor.Devices.iOS.Instruments;
    using System;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using Dalrilor.iOS.Instruments.Archives;
    using Dalrilor.iOS.Instruments.Channels;
    using Dalrilor.iOS.Instruments.Channels.XCTestManagerIDEInterface;
    using Dalrilor.iOS.Instruments.Channels.ProcessControl;
    using Dalrilor.iOS.Instruments.XcuiTest;
    using Dalrilor.iOS.Instruments.Dtx;

    public class XcuiTestRecordingClient : IXcuiTestRecordingClient
    {
        public const string ServiceName = "com.apple.testmanagerd.lockdown";
        private readonly Stream stream;
        private readonly AppleVersion iosVersion;
        private readonly AppleVersion xcodeVersion;

        /// <summary>
        /// When false, Dispose leaves the stream open for the caller.
        /// </summary>
        private readonly bool ownsStream;

        private ControlChannel controlChannel;
        private XCTestManagerIDEInterfaceChannel xcTestManagerIdeInterfaceChannel;

        /// <summary>
        /// Uses Xcode12_0 as the Xcode version.
        /// </summary>
        public XcuiTestRecordingClient(Stream stream, AppleVersion iosVersion, bool ownsStream) : this(stream, iosVersion, AppleVersion.Xcode12_0, ownsStream)
        {
        }

        public XcuiTestRecordingClient(Stream stream, AppleVersion iosVersion, AppleVersion xcodeVersion, bool ownsStream)
        {
            this.stream = stream ?? throw new ArgumentNullException(nameof(stream));
            this.iosVersion = iosVersion ?? throw new ArgumentNullException(nameof(iosVersion));
            this.xcodeVersion = xcodeVersion ?? throw new ArgumentException(nameof(xcodeVersion));
            this.ownsStream = ownsStream;
        }

        /// <summary>
        /// Created anew by each Record call; null before the first call.
        /// </summary>
        public Dispatcher Dispatcher { get; protected set; }

        public virtual async Task Record(Guid identifier, string client, string path, int protocolVersion, int processId, Action onReady, Func<object, bool> messageHandler, CancellationToken cancellationToken)
        {
            if (messageHandler == null)
            {
                throw new ArgumentNullException(nameof(messageHandler));
            }

            this.Dispatcher = new Dispatcher(this.stream, this.iosVersion, this.xcodeVersion);

            this.Dispatcher.ConversationIndex += 1;
            this.Dispatcher.UseEvents = false;
            this.Dispatcher.TrackUnprocessedMessages = true;
            this.controlChannel = new ControlChannel(this.Dispatcher);

            await this.controlChannel.ReadNotifyOfPublishedCapabilitiesMessage(cancellationToken).ConfigureAwait(false);
            await this.controlChannel.NotifyOfPublishedCapabilities(true, cancellationToken).ConfigureAwait(false);
            cancellationToken.ThrowIfCancellationRequested();

            this.xcTestManagerIdeInterfaceChannel = await XCTestManagerIDEInterfaceChannel.Create(this.controlChannel, 1, cancellationToken).ConfigureAwait(false);

            await this.xcTestManagerIdeInterfaceChannel.InitiateSession(identifier, client, path, protocolVersion, cancellationToken).ConfigureAwait(false);
            // The first snapshot parameter set uses defaults; the second limits snapshots to one
            // child and a depth of one.
            await this.xcTestManagerIdeInterfaceChannel.StartRecordingProcess(
                processId,
                XCTestManagerIDEInterfaceChannel.DefaultAttributes,
                new SnapshotParameters(),
                XCTestManagerIDEInterfaceChannel.DefaultAttributes,
                new SnapshotParameters()
                {
                    MaxChildren = 1,
                    MaxDepth = 1
                },
                XCTestManagerIDEInterfaceChannel.DefaultGestures, cancellationToken).ConfigureAwait(false);
            // This message is read before onReady fires, so the caller is signalled only after
            // recording has started and the exchange has arrived.
            await this.xcTestManagerIdeInterfaceChannel.ReadExchangeCurrentProtocolVersion(cancellationToken).ConfigureAwait(false);

            onReady?.Invoke();

            object recordEvent = null;
            // The loop ends on cancellation, when ReadRecordEvent returns null, or when the
            // handler returns false.
            while (!cancellationToken.IsCancellationRequested && (recordEvent = await this.xcTestManagerIdeInterfaceChannel.ReadRecordEvent(cancellationToken).ConfigureAwait(false)) != null)
            {
                if (!messageHandler(recordEvent))
                {
                    break;
                }
            }

            // Stop is sent only when the loop ended with an event in hand. A handler returning
            // false on the third event stops recording, while a null read returns at once.
            // Cancellation before the first event also returns without stopping, but cancellation
            // after any event still calls StopRecording with the cancelled token.
            if (recordEvent == null)
            {
                return;
            }

            await this.xcTestManagerIdeInterfaceChannel.StopRecording(cancellationToken).ConfigureAwait(false);
        }

        public virtual void Dispose()
        {
            if (this.ownsStream)
            {
                this.stream.Dispose();
            }

            return;
        }
    }
}
