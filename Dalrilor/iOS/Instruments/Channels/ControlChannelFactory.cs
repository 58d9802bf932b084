/*
 * Builds a control channel for a remote-server dispatcher, giving it its own logger from the
 * shared logger factory. It then registers the channel with the dispatcher under the requested
 * channel code before handing it back.
 */
using Dalrilor.iOS.Instruments.RemoteServer;
using Microsoft.Extensions.Logging;
using System;

namespace Dalrilor.iOS.Instruments.Channels
{
    /// <summary>
    /// Creates instances of the <see cref="ControlChannel"/> class.
    /// </summary>
    public class ControlChannelFactory : RemoteServerChannelFactory<ControlChannel>
    {
        private readonly ILoggerFactory loggerFactory;

        public ControlChannelFactory(ILoggerFactory loggerFactory)
        {
            this.loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
        }

        public override ControlChannel Create(RemoteServerDispatcher dispatcher, uint channelCode)
        {
            ArgumentNullException.ThrowIfNull(dispatcher);

            var channel = new ControlChannel(dispatcher, channelCode, this.loggerFactory.CreateLogger<ControlChannel>());
            // The caller therefore gets back a channel that the dispatcher already holds under
            // channelCode.
            dispatcher.AddChannel(channelCode, channel);
            return channel;
        }
    }
}
