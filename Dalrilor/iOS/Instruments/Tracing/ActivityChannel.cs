/*
 * Wraps one DTX channel that starts and stops activity sampling for a process and reads the values
 * it reports.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Dalrilor.Devices.iOS;
using Dalrilor.Devices.iOS.Instruments;
using Dalrilor.iOS.Instruments.Dtx;

namespace Dalrilor.iOS.Instruments.Tracing;

internal class ActivityChannel : Channel
{
    public ActivityChannel(IDispatcher dispatcher, int channelIndex)
        : base(dispatcher, channelIndex)
    {
    }

    /// <summary>
    /// The trailing colon in the selector marks its single argument, pid.
    /// </summary>
    public Task StartSamplingWithPid(int pid, CancellationToken cancellationToken)
    {
        return InvokeAction("startSamplingWithPid:", cancellationToken, pid);
    }

    public Task StopSampling(CancellationToken cancellationToken)
    {
        return InvokeAction("stopSampling", cancellationToken);
    }

    public async Task<object?> ReadIntermediateResults(CancellationToken cancellationToken)
    {
        // The cast needs the concrete Dispatcher type. Any other IDispatcher implementation throws
        // InvalidCastException.
        var message = await ((Dispatcher)this.Dispatcher).ReadResponseMessage(cancellationToken, (uint)this.ChannelIndex, -1).ConfigureAwait(false);

        if (message == null)
        {
            return null;
        }

        // A MethodCompleted message is rejected here, and any other message has its value
        // extracted.
        if (message.MessageType == DtxMessageType.MethodCompleted)
        {
            throw new InstrumentsException("Unexpected DTX message type: MethodCompleted");
        }

        return message.ExtractResponseValue();
    }
}
