using Dalrilor.iOS.Instruments.RemoteServer;
using Microsoft.Extensions.Logging;
using System;

namespace Dalrilor.iOS.Instruments.Channels.ApplicationListing
{
    /// <summary>
    /// Creates instances of the <see cref="ApplicationListingChannel"/> class.
    /// </summary>
    public class ApplicationListingChannelFactory : RemoteServerChannelFactory<ApplicationListingChannel>
    {
        private readonly ILoggerFactory loggerFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationListingChannelFactory"/> class.
        /// </summary>
        /// <param name="loggerFactory">Creates loggers for instances of the <see cref="ApplicationListingChannel"/> class.</param>
        public ApplicationListingChannelFactory(ILoggerFactory loggerFactory)
        {
            // Rejected at construction so that Create never has to deal with a missing factory.
            this.loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
        }

        /// <summary>
        /// Creates a new instance of the <see cref="ApplicationListingChannel"/> class.
        /// </summary>
        /// <param name="dispatcher">The dispatcher which handles requests to and from this channel.</param>
        /// <param name="channelCode">The code of this channel.</param>
        /// <returns>A new instance of the <see cref="ApplicationListingChannel"/> class.</returns>
        public override ApplicationListingChannel Create(RemoteServerDispatcher dispatcher, uint channelCode)
        {
            // Checked before the channel is built so a null dispatcher fails here rather than
            // inside the channel constructor.
            ArgumentNullException.ThrowIfNull(dispatcher, nameof(dispatcher));

            var channel = new ApplicationListingChannel(dispatcher, channelCode, loggerFactory.CreateLogger<ApplicationListingChannel>());
            // The channel is registered with the dispatcher before it is returned, so replies on
            // this channel code can be routed to it as soon as the caller has it.
            dispatcher.AddChannel(channelCode, channel);
            return channel;
        }
    }
}
