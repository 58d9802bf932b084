using Claunia.PropertyList;
using Dalrilor.iOS.Instruments.Archives;
using Dalrilor.iOS.Instruments.Dtx;
using Dalrilor.iOS.Instruments.RemoteServer;
using Microsoft;
using Microsoft.Extensions.Logging;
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
    public class ControlChannel : RemoteServerChannel
    {
        private readonly ILogger<ControlChannel> logger;
        private readonly Dictionary<string, int> remoteCapabilities = [];
        /// <summary>
        /// Completed at most once, by the first capabilities notification; later notifications
        /// still update the dictionary but leave this task's result as it was, and the task hands
        /// out that same dictionary instance.
        /// </summary>
        private readonly TaskCompletionSource<Dictionary<string, int>> capabilitiesNotified = new();

        public ControlChannel(RemoteServerDispatcher dispatcher, uint channelId, ILogger<ControlChannel> logger)
            : base(dispatcher, channelId, logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ControlChannel"/> class.
        /// </summary>
        /// <remarks>
        /// This constructor exists only for the sake of unit testing; do not delete.
        /// </remarks>
        protected ControlChannel()
        {
        }

        /// <summary>
        /// Gets a task that returns the remote capabilities once they have been
        /// notified.
        /// </summary>
        public virtual Task<Dictionary<string, int>> CapabilitiesNotified => this.capabilitiesNotified.Task;

        /// <summary>
        /// Gets a dictionary that contains the capabilities and status codes that we received from the server
        /// as part of the <see cref="CapabilitiesNotified"/> notification. Only use this property after
        /// <see cref="CapabilitiesNotified"/> has returned, for example by awaiting this event.
        /// </summary>
        public Dictionary<string, int> RemoteCapabilities => this.remoteCapabilities;

        /// <summary>
        /// Invoked after the request has been acknowledged; when no callback is set, incoming
        /// channel requests are acknowledged and then dropped.
        /// </summary>
        public virtual Action<ChannelRequest>? RequestChannelCallback { get; set; }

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
        public virtual Task NotifyOfPublishedCapabilities(DtxCapabilities capabilities, CancellationToken cancellationToken) => this.InvokeAction("_notifyOfPublishedCapabilities:", [capabilities], cancellationToken);

        /// <summary>
        /// Sets the maximum size of an incoming connection.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the <see cref="Task"/>.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public virtual Task SetMaxConnectionEnqueue(CancellationToken cancellationToken) => this.InvokeAction("setMaxConnectionEnqueue:", [8388608], cancellationToken);

        /// <summary>
        /// The code is cast to int for the wire, so codes above int.MaxValue go out as negative
        /// numbers.
        /// </summary>
        public virtual Task RequestChannel(uint code, string identifier, CancellationToken cancellationToken) => this.Invoke("_requestChannelWithCode:identifier:", [(int)code, identifier], cancellationToken);

        /// <summary>
        /// Sent as a plain invocation, like RequestChannel, rather than as an action.
        /// </summary>
        public Task UnregisterChannel(string identifier, CancellationToken cancellationToken) => this.Invoke("_unregisterChannel:", [identifier], cancellationToken);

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
        public virtual Task ChannelCancelled(uint code, CancellationToken cancellationToken) => this.InvokeAction("_channelCanceled:", [(int)code], cancellationToken);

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

        public override void RegisterHandlers()
        {
            this.RegisterHandler("_notifyOfPublishedCapabilities:", this.OnNotifyOfPublishedCapabilities);
            // This binds the private handler overload taking (uint, Collection<NSObject>,
            // CancellationToken), not the public RequestChannel that sends a request to the remote
            // side.
            this.RegisterHandler("_requestChannelWithCode:identifier:", this.RequestChannel);
        }

        private Task OnNotifyOfPublishedCapabilities(uint conversationIndex, Collection<NSObject> arguments, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(arguments);
            // Exactly one argument is expected: the archived capabilities dictionary.
            Requires.Range(arguments.Count == 1, nameof(arguments));

            // The cast throws InvalidCastException if the payload is not a string-keyed
            // dictionary, and each value below must unbox as an int.
            var args = (Dictionary<string, object>)NSKeyedUnarchiver.Unarchive(arguments[0]);

            // Make sure the capabilities are sorted, for easier log analysis
            foreach (var capability in args.OrderBy((p) => p.Key))
            {
                this.logger.LogInformation(capability.Key);

                // Indexer assignment lets a repeated key overwrite the earlier version, so a
                // second notification merges into the dictionary instead of throwing.
                this.remoteCapabilities[capability.Key] = (int)capability.Value;
            }

            // TrySetResult rather than SetResult, so a repeated notification does not throw.
            this.capabilitiesNotified.TrySetResult(this.remoteCapabilities);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Handles a channel request coming from the remote side; the code arrives as an NSNumber
        /// and the identifier as an archived object.
        /// </summary>
        private async Task RequestChannel(uint conversationIndex, Collection<NSObject> arguments, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(arguments);
            Requires.Range(arguments.Count == 2, nameof(arguments));

            // Acknowledge the request
            await this.SendAcknowledgement(conversationIndex, cancellationToken).ConfigureAwait(false);

            // The acknowledgement has already gone out by this point, so a malformed request still
            // gets acknowledged before the throw.
            var channelCode = arguments[0] as NSNumber;
            var identifier = NSKeyedUnarchiver.Unarchive(arguments[1]);
            if (channelCode == null || identifier == null)
            {
                throw new InstrumentsException();
            }

            this.RequestChannelCallback?.Invoke(new ChannelRequest
            {
                ChannelCode = (uint)channelCode.ToInt(),
                ChannelIdentifier = identifier.ToString()!,
            });
        }
    }
}
