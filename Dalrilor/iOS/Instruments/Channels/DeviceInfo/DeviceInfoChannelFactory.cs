using Microsoft.Extensions.Logging;
using Dalrilor.iOS.Instruments.RemoteServer;
using System;

namespace Dalrilor.iOS.Instruments.Channels.DeviceInfo
{
    /// <summary>
    /// Provides the functionality to create a new <see cref="DeviceInfoChannel"/>. Uses the
    /// <see cref="DeviceInfoChannel"/> constructor to create the instance.
    /// </summary>
    public class DeviceInfoChannelFactory : RemoteServerChannelFactory<DeviceInfoChannel>
    {
        /// <summary>
        /// The logger factory which is used to create loggers for <see cref="DeviceInfoChannel"/>s.
        /// </summary>
        private readonly ILoggerFactory loggerFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceInfoChannelFactory"/> class.
        /// </summary>
        /// <param name="loggerFactory">
        /// A <see cref="ILoggerFactory"/> that can be used to create loggers for
        /// <see cref="DeviceInfoChannel"/> instances.
        /// </param>
        public DeviceInfoChannelFactory(ILoggerFactory loggerFactory)
        {
            // Fails at construction rather than when the first channel is created.
            this.loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
        }

        /// <inheritdoc/>
        public override DeviceInfoChannel Create(RemoteServerDispatcher dispatcher, uint channelCode)
        {
            // The new channel is registered under channelCode, so the same code identifies it both
            // when building it and in the dispatcher.
            ArgumentNullException.ThrowIfNull(dispatcher, nameof(dispatcher));

            // Create a device info channel and add it to the dispatcher.
            DeviceInfoChannel channel = new DeviceInfoChannel(dispatcher, channelCode, loggerFactory.CreateLogger<DeviceInfoChannel>());
            dispatcher.AddChannel(channelCode, channel);
            return channel;
        }
    }
}
