/*
 * Builds the XCTest manager IDE-interface channel for a remote-server dispatcher, creating a
 * logger for it from the injected logger factory. It then adds the channel to the dispatcher under
 * the given channel code before returning it.
 */
using Dalrilor.iOS.Instruments.RemoteServer;
using Microsoft.Extensions.Logging;
using System;

namespace Dalrilor.iOS.Instruments.Channels.XCTestManagerIDEInterface
{
    /// <summary>
    /// Creates instances of the <see cref="XCTestManagerIDEInterfaceChannel"/> class.
    /// </summary>
    public class XCTestManagerIDEInterfaceChannelFactory : RemoteServerChannelFactory<XCTestManagerIDEInterfaceChannel>
    {
        private readonly ILoggerFactory loggerFactory;

        public XCTestManagerIDEInterfaceChannelFactory(ILoggerFactory loggerFactory)
        {
            this.loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
        }

        public override XCTestManagerIDEInterfaceChannel Create(RemoteServerDispatcher dispatcher, uint channelCode)
        {
            ArgumentNullException.ThrowIfNull(dispatcher);

            var channel = new XCTestManagerIDEInterfaceChannel(dispatcher, channelCode, this.loggerFactory.CreateLogger<XCTestManagerIDEInterfaceChannel>());
            // The returned channel is already registered with the dispatcher. Its Dispose method
            // removes it from the dispatcher again.
            dispatcher.AddChannel(channelCode, channel);
            return channel;
        }
    }
}
