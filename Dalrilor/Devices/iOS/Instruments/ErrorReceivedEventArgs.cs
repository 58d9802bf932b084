using System;

namespace Dalrilor.Devices.iOS.Instruments
{
    /// <summary>
    /// Contains information about an error which was received.
    /// </summary>
    public class ErrorReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Carries the channel and sequence of an error message so handlers can match it to the
        /// request that failed.
        /// </summary>
        public ErrorReceivedEventArgs(int channelIndex, int messageSequence)
        {
            this.ChannelIndex = channelIndex;
            this.MessageSequence = messageSequence;
        }

        /// <summary>
        /// Gets the index of the channel on which the method invoke response was received.
        /// </summary>
        public int ChannelIndex { get; private set; }

        /// <summary>
        /// Gets the sequence number of the method response.
        /// </summary>
        public int MessageSequence { get; private set; }
    }
}
