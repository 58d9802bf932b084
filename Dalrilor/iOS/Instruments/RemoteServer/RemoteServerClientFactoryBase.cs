/*
 * Opens a remote server connection to a device and wraps it in a client. CreateAsync fixes the
 * Xcode version at 12.0 and gets a dispatcher from StartServiceAsync. It lets the derived class
 * build the client, then runs the client's Connect handshake with capabilities derived from that
 * version, bounded to 100 seconds. StartServiceAsync uses two lockdown sessions. The first reads
 * the device version to choose between the plain and secure proxy service names, and the second
 * starts the chosen service. It then connects through the muxer to the service port and applies
 * TLS as the service descriptor requests.
 */
using Kaponata.iOS;
using Kaponata.iOS.Lockdown;
using Kaponata.iOS.Muxer;
using Kaponata.iOS.PropertyLists;
using Microsoft.Extensions.Logging;
using Dalrilor.iOS.Instruments.Channels;
using Dalrilor.iOS.Instruments.Dispatcher;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.iOS.Instruments.RemoteServer
{
    /// <summary>
    /// Allows to access the <code>com.apple.instruments.remoteserver</code> service.
    /// </summary>
    public abstract class RemoteServerClientFactoryBase<T> : ClientFactory<T> where T : RemoteServerClient
    {
        private readonly ClientFactory<LockdownClient> lockdownClientFactory;
        private readonly PropertyListProtocolFactory propertyListProtocolFactory;
        private readonly IServiceProvider serviceProvider;

        public RemoteServerClientFactoryBase(
            MuxerClient muxer,
            DeviceContext context,
            PropertyListProtocolFactory propertyListProtocolFactory,
            ClientFactory<LockdownClient> lockdownClientFactory,
            IServiceProvider serviceProvider,
            ILoggerFactory loggerFactory)
            : base(muxer, context, loggerFactory)
        {
            this.lockdownClientFactory = lockdownClientFactory ?? throw new ArgumentNullException(nameof(lockdownClientFactory));
            this.serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
            this.propertyListProtocolFactory = propertyListProtocolFactory ?? throw new ArgumentNullException(nameof(propertyListProtocolFactory));
        }

        public virtual string ServiceName => "com.apple.instruments.remoteserver";

        /// <summary>
        /// For example, the default name becomes
        /// "com.apple.instruments.remoteserver.DVTSecureSocketProxy".
        /// </summary>
        public virtual string SecureServiceName => this.ServiceName + ".DVTSecureSocketProxy";

        /// <summary>
        /// The capabilities published in Connect. ProcessTerminationCallback is set only for Xcode
        /// major version 12 or higher, so 12.0 sets it and 11.x leaves it unset.
        /// </summary>
        public virtual DtxCapabilities DtxCapabilities(AppleVersion xcodeVersion)
        {
            if (xcodeVersion is null)
            {
                throw new ArgumentNullException(nameof(xcodeVersion));
            }

            DtxCapabilities capabilities = new DtxCapabilities()
            {
                DtxBlockCompression = 2,
                DtxConnection = 1,
            };

            if (xcodeVersion.Major >= 12)
            {
                capabilities.ProcessTerminationCallback = 1;
            }

            return capabilities;
        }

        /// <summary>
        /// Creates a new <see cref="RemoteServerClient"/> instance.
        /// </summary>
        /// <param name="dispatcher">
        /// The <see cref="RemoteServerDispatcher"/> which is used to communicate with the remote service.
        /// </param>
        /// <param name="logger">
        /// A <see cref="ILogger"/> which can be used to log messages.
        /// </param>
        /// <returns>
        /// A <see cref="RemoteServerClient"/> which identifies the remote device.
        /// </returns>
        public abstract T CreateRemoteServerClient(RemoteServerDispatcher dispatcher, IServiceProvider serviceProvider, ILogger<T> logger);

        /// <summary>
        /// Not supported.
        /// </summary>
        /// <exception cref="NotImplementedException"></exception>
        public override Task<T> CreateAsync(string serviceName, CancellationToken cancellationToken)
        {
            // Only the parameterless CreateAsync builds a client.
            throw new NotImplementedException();
        }

        public override async Task<T> CreateAsync(CancellationToken cancellationToken)
        {
            // Fixed at 12.0, which both the DTX protocol and the published capabilities receive.
            AppleVersion xcodeVersion = AppleVersion.Xcode12_0;
            RemoteServerDispatcher dispatcher = await this.StartServiceAsync(this.ServiceName, SecureServiceName, xcodeVersion, cancellationToken);
            T client = this.CreateRemoteServerClient(dispatcher, this.serviceProvider, LoggerFactory.CreateLogger<T>());
            // The capability handshake must finish within 100 seconds, or WaitAsync throws
            // TimeoutException.
            await client.Connect(DtxCapabilities(xcodeVersion), cancellationToken).WaitAsync(TimeSpan.FromSeconds(100), cancellationToken);

            return client;
        }

        /// <summary>
        /// Starts a named service.
        /// </summary>
        /// <param name="serviceName">
        /// The name of the service to start.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which can be used to cancel the asynchronous operation.
        /// </param>
        public async Task<RemoteServerDispatcher> StartServiceAsync(string serviceName, string secureServiceName, AppleVersion xcodeVersion, CancellationToken cancellationToken)
        {
            AppleVersion iosVersion;

            // First session only reads the device version. It is stopped before the version is
            // parsed.
            await using (var lockdownClient = await this.lockdownClientFactory.CreateAsync(cancellationToken))
            {
                if (lockdownClient is null)
                {
                    throw new LockdownException("Failed to connect to the lockdown service.");
                }

                StartSessionResponse? session = await lockdownClient.StartSessionAsync(this.Context.PairingRecord, cancellationToken).ConfigureAwait(false);

                string version = await lockdownClient.GetBuildVersionAsync(cancellationToken).ConfigureAwait(false);

                await lockdownClient.StopSessionAsync(session.SessionID, cancellationToken).ConfigureAwait(false);

                iosVersion = AppleVersion.Parse(version);
            }

            // For example, iOS 13.6 or later selects the secure proxy name, while 13.5 selects the
            // plain name.
            bool enableSsl = iosVersion >= AppleVersion.iOS13_6;

            ServiceDescriptor? service;
            // A second lockdown client and session start the chosen service.
            await using (LockdownClient lockdownClient = await this.lockdownClientFactory.CreateAsync(cancellationToken))
            {
                if (lockdownClient is null)
                {
                    throw new LockdownException("Failed to connect to the lockdown service.");
                }

                StartSessionResponse? session = await lockdownClient.StartSessionAsync(this.Context.PairingRecord, cancellationToken).ConfigureAwait(false);

                service = await lockdownClient.StartServiceAsync(enableSsl ? secureServiceName : serviceName, cancellationToken).ConfigureAwait(false);

                if (service is null)
                {
                    // The message names the plain service name even when the secure name was
                    // requested.
                    throw new LockdownException("Failed to start the " + serviceName + " service.");
                }

                if (session != null)
                {
                    await lockdownClient.StopSessionAsync(session.SessionID, cancellationToken).ConfigureAwait(false);
                }
            }

            // Opens a stream to the reported service port on this device through the muxer.
            var stream = await base.Muxer.ConnectAsync(base.Context.Device, service.Port, cancellationToken);
            var protocol = this.propertyListProtocolFactory.Create(stream, true, LoggerFactory.CreateLogger<PropertyListProtocol>());

            // TLS runs only when lockdown reports the service needs it. On a device below iOS
            // 13.6, the handshake is completed and TLS is then turned off again before DTX traffic
            // starts.
            if (service.EnableServiceSSL)
            {
                await protocol.EnableSslAsync(base.Context.PairingRecord, cancellationToken).ConfigureAwait(false);

                if (enableSsl == false)
                {
                    await protocol.DisableSslAsync(false, cancellationToken).ConfigureAwait(false);
                }
            }

            // Reads protocol.Stream after the TLS steps, so DTX uses whatever stream those steps
            // leave in place.
            var remoteServerProtocol = new DtxProtocol(protocol.Stream, iosVersion, xcodeVersion, LoggerFactory.CreateLogger<DtxProtocol>());
            return new RemoteServerDispatcher(remoteServerProtocol, LoggerFactory.CreateLogger<RemoteServerDispatcher>());
        }
    }
}
