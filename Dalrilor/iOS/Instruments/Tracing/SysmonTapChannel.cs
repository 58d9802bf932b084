namespace Dalrilor.iOS.Instruments.Tracing
{
    using Claunia.PropertyList;
    using Microsoft.Extensions.Logging;
    using Dalrilor.Devices.iOS.Instruments;
    using Dalrilor.iOS.Instruments.Dtx;
    using System;
    using System.Collections.ObjectModel;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Represents a <see cref="Channel"/> that exposes additional channel-specific methods
    /// that allow you to set up system profiling and get process and system performance data.
    /// </summary>
    internal class SysmonTapChannel : Channel
    {
        /// <summary>
        /// channelIndex must match the index granted for this service on the control channel.
        /// </summary>
        public SysmonTapChannel(IDispatcher dispatcher, int channelIndex)
            : base(dispatcher, channelIndex)
        {
        }

        /// <summary>
        /// Defines the system monitoring parameters.
        /// </summary>
        /// <param name="config">
        /// The <see cref="SysmonTapConfig"/> that defines the behavior of the DTSysmonTap service.
        /// Use <see cref="SysmonTapConfig.Default"/> if you want to get reasonable default values.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the asynchronous operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public Task SetConfig(SysmonTapConfig config, CancellationToken cancellationToken)
        {
            // config must not be null. No reply is awaited, so a rejected configuration is not
            // reported here.
            NSDictionary configDictionary = config.Serialize();
            return this.InvokeMethod("setConfig:", new object[] { configDictionary }, expectsReply: false, cancellationToken);
        }

        /// <summary>
        /// Start collecting performance statistics. In order to read performance statistics,
        /// use the <see cref="ReadIntermediateResults(CancellationToken)"/> method.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the asynchronous operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public Task<Collection<object>> Start(CancellationToken cancellationToken)
        {
            // Sent without expecting a reply. The samples themselves arrive later through
            // ReadIntermediateResults.
            return this.InvokeMultipartMethod("start", Array.Empty<object>(), expectsReply: false, cancellationToken);
        }

        /// <summary>
        /// Stops collecting performance statistics.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the asynchronous operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public async Task<Collection<object>> Stop(CancellationToken cancellationToken)
        {
            return await this.InvokeMultipartMethod("stop", Array.Empty<object>(), expectsReply: false, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads process and system performance statistics.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the asynchronous operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public async Task<object> ReadIntermediateResults(CancellationToken cancellationToken)
        {
            // Returns null when no message is available on this channel, and throws
            // InstrumentsException on an error reply. Otherwise it returns the decoded payload
            // unconverted.
            DtxMessage dtxMessage = await ((Dispatcher)this.Dispatcher).ReadResponseMessage(cancellationToken, (uint)ChannelIndex).ConfigureAwait(false);

            if (dtxMessage == null)
            {
                return null;
            }

            if (dtxMessage.MessageType == DtxMessageType.Error)
            {
                throw new InstrumentsException();
            }

            return dtxMessage.ExtractResponseValue();
        }
    }
}
