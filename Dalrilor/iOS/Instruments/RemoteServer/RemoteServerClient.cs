/*
 * Client for the remote server service that wraps one RemoteServerDispatcher. It creates channel
 * objects through a RemoteServerChannelFactory<T> resolved from the service provider. The
 * constructor sets up the control channel on code 0 unless one is supplied, then starts the
 * dispatcher. Connect performs the capability handshake on that control channel, and
 * RequestChannel asks it to open further channels. Disposing the client disposes the dispatcher,
 * and IsDisposed reports the dispatcher's state.
 */
using Kaponata.iOS;
using Microsoft;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Dalrilor.iOS.Instruments.Channels;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.iOS.Instruments.RemoteServer
{
    /// <summary>
    /// Allows you to communicate with the com.apple.instruments.remoteserver service.
    /// </summary>
    public class RemoteServerClient : IDisposableObservable
    {
        private readonly RemoteServerDispatcher dispatcher;
        private readonly ILogger<RemoteServerClient> logger;
        private readonly IServiceProvider serviceProvider;
        private readonly ControlChannel controlChannel;

        public RemoteServerClient(RemoteServerDispatcher dispatcher, IServiceProvider serviceProvider, ILogger<RemoteServerClient> logger)
            : this(dispatcher, serviceProvider, null, logger)
        {
        }

        public RemoteServerClient(RemoteServerDispatcher dispatcher, IServiceProvider serviceProvider, ControlChannel? controlChannel, ILogger<RemoteServerClient> logger)
        {
            this.dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));

            // Channel code 0 is the control channel. A supplied control channel is used as is, and
            // no new one is created.
            this.controlChannel = controlChannel ?? AddChannel<ControlChannel>(0);
            this.dispatcher.Start();
        }

        /// <summary>
        /// Leaves the dispatcher, service provider and control channel unset; the virtual members
        /// can be overridden on such an instance.
        /// </summary>
        protected RemoteServerClient()
        {
        }

        public RemoteServerDispatcher Dispatcher => dispatcher;

        public bool IsDisposed => this.dispatcher.IsDisposed;

        public virtual AppleVersion XcodeVersion => this.dispatcher.XcodeVersion;

        public virtual AppleVersion iOSVersion => this.dispatcher.iOSVersion;

        /// <summary>
        /// Gets the control channel
        /// (<see href="https://vimeo.com/252845340">developer.apple.com</see>).
        /// </summary>
        public ControlChannel ControlChannel => this.controlChannel;

        /// <summary>
        /// The order is fixed: publish local capabilities, wait until the control channel's
        /// CapabilitiesNotified task completes, then set the connection enqueue limit. The middle
        /// wait takes no cancellation token.
        /// </summary>
        public async Task Connect(DtxCapabilities dtxCapabilities, CancellationToken cancellationToken)
        {
            await this.controlChannel.NotifyOfPublishedCapabilities(dtxCapabilities, cancellationToken).ConfigureAwait(false);
            await this.controlChannel.CapabilitiesNotified.ConfigureAwait(false);
            await this.controlChannel.SetMaxConnectionEnqueue(cancellationToken).ConfigureAwait(false);
        }

        public T AddChannel<T>(uint channelCode) where T : RemoteServerChannel
        {
            // GetRequiredService throws InvalidOperationException if no factory for T is
            // registered.
            var factory = this.serviceProvider.GetRequiredService<RemoteServerChannelFactory<T>>();
            return factory.Create(this.dispatcher, channelCode);
        }

        public async Task ChannelCancelled(uint channelCode, CancellationToken cancellationToken)
        {
            await this.controlChannel.ChannelCancelled(channelCode, cancellationToken);
        }

        /// <summary>
        /// Creates the local channel object first, then has the control channel request that code
        /// and identifier from the device.
        /// </summary>
        public virtual async Task<T> RequestChannel<T>(uint channelCode, string identifier, CancellationToken cancellationToken) where T : RemoteServerChannel
        {
            T channel = AddChannel<T>(channelCode);
            await this.controlChannel.RequestChannel(channelCode, identifier, cancellationToken);
            return channel;
        }

        /// <inheritdoc/>
        public virtual void Dispose()
        {
            this.dispatcher.Dispose();
        }
    }
}
