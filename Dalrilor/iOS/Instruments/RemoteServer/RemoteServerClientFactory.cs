/*
 * Concrete factory for the plain remote server client. The base class opens the connection and
 * starts the dispatcher, and this class only supplies the service name and constructs a
 * RemoteServerClient from that dispatcher. The base class appends its secure proxy suffix to the
 * service name given here.
 */
using System;
using Kaponata.iOS;
using Kaponata.iOS.Lockdown;
using Kaponata.iOS.Muxer;
using Kaponata.iOS.PropertyLists;
using Microsoft.Extensions.Logging;
using Dalrilor.iOS.Instruments.Channels;
using Dalrilor.iOS.Instruments.Dispatcher;
using Dalrilor.iOS.Instruments.Services;

namespace Dalrilor.iOS.Instruments.RemoteServer
{
    /// <summary>
    /// Allows to access the <see cref="RemoteServerService"/> service.
    /// </summary>
    public class RemoteServerClientFactory : RemoteServerClientFactoryBase<RemoteServerClient>
    {
        public RemoteServerClientFactory(
            MuxerClient muxer,
            DeviceContext context,
            PropertyListProtocolFactory propertyListProtocolFactory,
            ClientFactory<LockdownClient> lockdownClientFactory,
            IServiceProvider serviceProvider,
            ILoggerFactory loggerFactory)
            : base(muxer, context, propertyListProtocolFactory, lockdownClientFactory, serviceProvider, loggerFactory)
        {
        }

        public override string ServiceName => "com.apple.instruments.remoteserver";

        /// <summary>
        /// Ignores nothing and adds nothing: the dispatcher, service provider and logger pass
        /// straight to the client constructor.
        /// </summary>
        public override RemoteServerClient CreateRemoteServerClient(RemoteServerDispatcher dispatcher, IServiceProvider serviceProvider, ILogger<RemoteServerClient> logger)
        {
            return new RemoteServerClient(dispatcher, serviceProvider, logger);
        }
    }
}
