/*
 * Drives one dtx channel for activity trace tapping. SetConfig sends an archived
 * ActivityTraceTapConfig, Start sends a bare start call, and ReadIntermediateResults pulls each
 * later message addressed to this channel index.
 */
using Claunia.PropertyList;
using Dalrilor.Devices.iOS.Instruments;
using Dalrilor.iOS.Instruments.Dtx;
using Dalrilor.Devices.iOS.Webkit;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.iOS.Instruments.Tracing
{
    public class ActivityTraceTapChannel : Channel
    {
        public ActivityTraceTapChannel(IDispatcher dispatcher, int channelIndex)
            : base(dispatcher, channelIndex)
        {
        }

        public Task SetConfig(ActivityTraceTapConfig config, CancellationToken cancellationToken)
        {
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }
            NSDictionary configNSDict = config.Serialize();
            // The trailing colon in the selector matches the one argument passed, which is the
            // keyed-archive dictionary.
            return InvokeMethod("setConfig:", cancellationToken, configNSDict);
        }

        public Task Start(CancellationToken cancellationToken)
        {
            return InvokeMethod("start", cancellationToken);
        }

        public async Task<object> ReadIntermediateResults(CancellationToken cancellationToken)
        {
            // The cast requires the concrete Dispatcher type, so any other IDispatcher fails here
            // with InvalidCastException.
            var responseMessage = await ((Dispatcher)this.Dispatcher).ReadResponseMessage(cancellationToken, (uint)ChannelIndex).ConfigureAwait(false);

            // End of stream reaches the caller as null, not as an exception.
            if (responseMessage == null)
            {
                return null;
            }

            if (!Enum.IsDefined(responseMessage.MessageType))
            {
                throw new InstrumentsException();
            }

            return responseMessage.ExtractResponseValue();
        }
    }
}
