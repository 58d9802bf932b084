using Microsoft.Extensions.Logging;
using Dalrilor.iOS.Instruments.RemoteServer;
using System;

namespace Dalrilor.iOS.Instruments.Channels.ProcessControl
{
    /// <summary>
    /// Provides the functionality to create a new <see cref="ProcessControlChannel"/>. Uses the
    /// <see cref="ProcessControlChannel"/> constructor to create the instance.
    /// </summary>
    public class ProcessControlChannelFactory : RemoteServerChannelFactory<ProcessControlChannel>
    {
        /// <summary>
        /// The logger factory which is used to create loggers for <see cref="ProcessControlChannel"/>s.
        /// </summary>
        private readonly ILoggerFactory loggerFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessControlChannelFactory"/> class.
        /// </summary>
        /// <param name="loggerFactory">
        /// A <see cref="ILoggerFactory"/> that can be used to create loggers for
        /// <see cref="ProcessControlChannel"/> instances.
        /// </param>
        public ProcessControlChannelFactory(ILoggerFactory loggerFactory)
        {
            // Fails at construction rather than on the first Create call.
            this.loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
        }

        /// <inheritdoc/>
        public override ProcessControlChannel Create(RemoteServerDispatcher dispatcher, uint channelCode)
        {
            // The dispatcher is required because the new channel is registered with it right away.
            ArgumentNullException.ThrowIfNull(dispatcher, nameof(dispatcher));

            // Create a process control channel and add it to the dispatcher.
            ProcessControlChannel channel = new ProcessControlChannel(dispatcher, channelCode, loggerFactory.CreateLogger<ProcessControlChannel>());
            // Registration under the same code the channel was built with is what routes incoming
            // messages to this instance; a channel that is created but not added never receives
            // callbacks.
            dispatcher.AddChannel(channelCode, channel);
            return channel;
        }
    }
}
