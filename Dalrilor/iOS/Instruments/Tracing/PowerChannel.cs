namespace Dalrilor.iOS.Instruments.Tracing
{
    using Claunia.PropertyList;
    using Microsoft.Extensions.Logging;
    using Dalrilor.Devices.iOS.Instruments;
    using Dalrilor.iOS.Instruments.Archives;
    using Dalrilor.iOS.Instruments.Dtx;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Represents a <see cref="Channel"/> that exposes additional channel-specific methods
    /// that allow you to read power measurements from an iOS device.
    /// </summary>
    internal class PowerChannel : Channel
    {
        /// <summary>
        /// channelIndex must be the index already granted on the control channel, because replies
        /// are matched on it.
        /// </summary>
        public PowerChannel(IDispatcher dispatcher, int channelIndex)
            : base(dispatcher, channelIndex)
        {
        }

        /// <summary>
        /// Opens a stream for a specific measurement.
        /// </summary>
        /// <param name="path">
        /// The path to the measurement.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the asynchronous operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public async virtual Task<int> OpenStreamForPath(string path, CancellationToken cancellationToken)
        {
            // The device replies with a number that identifies this path's data in every later
            // StreamData message. It must be unboxed as int.
            return (int)await this.InvokeMethod("openStreamForPath:", cancellationToken, new object[] { path }).ConfigureAwait(false);
        }

        /// <summary>
        /// Starts a power measurement.
        /// </summary>
        /// <param name="streamId">
        /// The position of the power measurement source whose values should be read.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the asynchronous operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public virtual Task StartStreamTransfer(int streamId, CancellationToken cancellationToken)
        {
            // The id is sent as a keyed archive and no reply is awaited. The task completes once
            // the message is sent, not when the device starts streaming.
            return this.InvokeMethod("startStreamTransfer:", new object[] { NSKeyedArchiver.FromObject(streamId, order: NSKeyedArchiveOrder.Default) }, expectsReply: false, cancellationToken);
        }

        /// <summary>
        /// Stops a power measurement.
        /// </summary>
        /// <param name="streamId">
        /// The position of the power measurement source whose values should be read.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the asynchronous operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public virtual Task EndStreamTransfer(int streamId, CancellationToken cancellationToken)
        {
            return this.InvokeMethod("endStreamTransfer:", new object[] { NSKeyedArchiver.FromObject(streamId, order: NSKeyedArchiveOrder.Default) }, expectsReply: false, cancellationToken);
        }

        /// <summary>
        /// Returns null when the dispatcher yields no message, which the caller treats as a
        /// disconnect. An error reply throws InstrumentsException.
        /// </summary>
        public async virtual Task<StreamData> ReadStreamData(CancellationToken cancellationToken)
        {
            DtxMessage dtxMessage = await ((Dispatcher)this.Dispatcher).ReadResponseMessage(cancellationToken, (uint)ChannelIndex).ConfigureAwait(false);

            if (dtxMessage == null)
            {
                return null;
            }

            if (dtxMessage.MessageType == DtxMessageType.Error)
            {
                throw new InstrumentsException();
            }

            StreamData streamData;

            try
            {
                streamData = new StreamData((Dictionary<string, object>)dtxMessage.ExtractResponseValue());
            }
            catch (Exception ex)
            {
                // The payload is logged as an XML property list before rethrowing, so malformed
                // messages can be inspected.
                DispatcherEventSource.Instance.Logger.LogError(ex, "Failed to create a StreamData object from the payload data.{0}Payload data:{0}{1}{0}", Environment.NewLine, dtxMessage.PayloadObject.ToXmlPropertyList());
                throw;
            }

            return streamData;
        }
    }
}
