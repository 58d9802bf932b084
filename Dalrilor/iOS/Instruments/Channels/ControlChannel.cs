using Claunia.PropertyList;
using Dalrilor.iOS.Instruments.Archives;
using Dalrilor.iOS.Instruments.Dtx;
using Dalrilor.Devices.iOS.Instruments;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.iOS.Instruments.Channels
{
    /// <summary>
    /// Listens on the control channel.
    /// </summary>
    /// <remarks>
    /// The control channel is used to communicate publish the
    /// capabilities that we support (such as concurrency, which
    /// we ignore), and which other channels are available.
    /// </remarks>
    public class ControlChannel : Channel
    {
        private readonly Dictionary<string, int> remoteCapabilities = new Dictionary<string, int>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ControlChannel"/> class, on channel 0 of
        /// the connection.
        /// </summary>
        /// <param name="dispatcher">
        /// The <see cref="IDispatcher"/> of the connection.
        /// </param>
        public ControlChannel(IDispatcher dispatcher)
            : base(dispatcher, 0)
        {
        }

        /// <summary>
        /// Gets a dictionary that contains the capabilities and status codes that we received from the server
        /// in its capabilities notification. Only use this property after
        /// <see cref="ReadNotifyOfPublishedCapabilitiesMessage"/> has returned.
        /// </summary>
        public Dictionary<string, int> RemoteCapabilities => this.remoteCapabilities;

        /// <summary>
        /// Notifies the remote endpoint of the capabilities that are supported by the current device.
        /// </summary>
        /// <param name="capabilities">
        /// A <see cref="DtxCapabilities"/> object that describes the set of capabilities that our
        /// device supports.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the <see cref="Task"/>.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public virtual Task NotifyOfPublishedCapabilities(DtxCapabilities capabilities, CancellationToken cancellationToken) => this.InvokeAction("_notifyOfPublishedCapabilities:", cancellationToken, capabilities);

        /// <summary>
        /// Notifies the remote endpoint of the capabilities of this client: the DTX connection,
        /// process termination callbacks and, when <paramref name="enableCompression"/> is set,
        /// block compression.
        /// </summary>
        public virtual Task NotifyOfPublishedCapabilities(bool enableCompression, CancellationToken cancellationToken)
        {
            var capabilities = new DtxCapabilities()
            {
                DtxConnection = 1,
                ProcessTerminationCallback = 1,
            };

            if (enableCompression)
            {
                capabilities.DtxBlockCompression = 2;
            }

            return this.NotifyOfPublishedCapabilities(capabilities, cancellationToken);
        }

        /// <summary>
        /// Reads the capabilities the remote endpoint publishes, into <see cref="RemoteCapabilities"/>.
        /// </summary>
        public async Task<Dictionary<string, int>> ReadNotifyOfPublishedCapabilitiesMessage(CancellationToken cancellationToken)
        {
            var request = await this.Dispatcher.ReadMethodInvokeRequest(cancellationToken, (uint)this.ChannelIndex, "_notifyOfPublishedCapabilities:").ConfigureAwait(false);
            if (request == null)
            {
                throw new InstrumentsException("The server unexpectedly closed the connection");
            }

            this.OnNotifyOfPublishedCapabilities(request.Arguments);
            return this.remoteCapabilities;
        }

        /// <summary>
        /// Reads a channel the remote endpoint opens, and acknowledges it.
        /// </summary>
        public async Task<ChannelRequest> ReadRequestChannelMessage(CancellationToken cancellationToken)
        {
            var request = await this.Dispatcher.ReadMethodInvokeRequest(cancellationToken, (uint)this.ChannelIndex, "_requestChannelWithCode:identifier:").ConfigureAwait(false);
            if (request == null)
            {
                throw new InstrumentsException("The server unexpectedly closed the connection");
            }

            return await this.RequestChannel(request, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Sets the maximum size of an incoming connection.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the <see cref="Task"/>.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public virtual Task SetMaxConnectionEnqueue(CancellationToken cancellationToken) => this.InvokeAction("setMaxConnectionEnqueue:", cancellationToken, 8388608);

        /// <summary>
        /// Asks the remote endpoint to open the channel <paramref name="identifier"/> under
        /// <paramref name="code"/>, and waits for its reply.
        /// </summary>
        public virtual Task RequestChannel(int code, string identifier, CancellationToken cancellationToken) => this.InvokeMethod("_requestChannelWithCode:identifier:", cancellationToken, code, identifier);

        /// <summary>
        /// Sent as a plain invocation, like RequestChannel, rather than as an action.
        /// </summary>
        public Task UnregisterChannel(string identifier, CancellationToken cancellationToken) => this.InvokeMethod("_unregisterChannel:", cancellationToken, identifier);

        /// <summary>
        /// Lets the remote endpoint know that we don't wish to receive requests over a channel.
        /// </summary>
        /// <param name="code">
        /// The channel code of the channel that we do not want to receive requests over.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the <see cref="Task"/>.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public virtual Task ChannelCancelled(int code, CancellationToken cancellationToken) => this.InvokeAction("_channelCanceled:", cancellationToken, code);

        /// <summary>
        /// Closes the control channel, and with it the connection.
        /// </summary>
        public virtual Task Cancel(CancellationToken cancellationToken) => this.ChannelCancelled(this.ChannelIndex, cancellationToken);

        /// <summary>
        /// Returns a value indicating whether a specific capability is present on the remote connection.
        /// </summary>
        /// <param name="capability">
        /// The name of the capability.
        /// </param>
        /// <returns>
        /// <c>true</c> if the remote endpoint has the capability; <c>false</c> otherwise.
        /// </returns>
        public bool HasCapability(string capability) => this.remoteCapabilities.ContainsKey(capability);

        /// <summary>
        /// Returns a capability version, or throws a <see cref="KeyNotFoundException"/> if the remote endpoint
        /// does not publish the requested capability.
        /// </summary>
        /// <param name="capability">
        /// The name of the capability.
        /// </param>
        /// <returns>
        /// The capability version.
        /// </returns>
        public int GetCapabilityVersion(string capability) => this.remoteCapabilities[capability];

        private void OnNotifyOfPublishedCapabilities(IReadOnlyList<object> arguments)
        {
            // Exactly one argument is expected: the capabilities dictionary.
            if (arguments == null || arguments.Count != 1)
            {
                throw new ArgumentOutOfRangeException(nameof(arguments));
            }

            // The cast throws InvalidCastException if the payload is not a string-keyed
            // dictionary, and each value below must unbox as an int.
            var args = (Dictionary<string, object>)arguments[0];

            // Make sure the capabilities are sorted, for easier log analysis
            foreach (var capability in args.OrderBy((p) => p.Key))
            {
                // Indexer assignment lets a repeated key overwrite the earlier version, so a
                // second notification merges into the dictionary instead of throwing.
                this.remoteCapabilities[capability.Key] = Convert.ToInt32(capability.Value);
            }
        }

        /// <summary>
        /// Handles a channel request coming from the remote side; the code arrives as an NSNumber
        /// and the identifier as an archived object.
        /// </summary>
        private async Task<ChannelRequest> RequestChannel(MethodInvokeRequestReceivedEventArgs request, CancellationToken cancellationToken)
        {
            if (request.Arguments.Count != 2)
            {
                throw new ArgumentOutOfRangeException(nameof(request));
            }

            // Acknowledge the request
            await this.SendAcknowledgement(request, cancellationToken).ConfigureAwait(false);

            // The acknowledgement has already gone out by this point, so a malformed request still
            // gets acknowledged before the throw.
            var channelCode = request.Arguments[0];
            var identifier = request.Arguments[1];
            if (channelCode == null || identifier == null)
            {
                throw new InstrumentsException();
            }

            return new ChannelRequest
            {
                ChannelCode = Convert.ToInt32(channelCode),
                ChannelIdentifier = identifier.ToString(),
            };
        }
    }
}
