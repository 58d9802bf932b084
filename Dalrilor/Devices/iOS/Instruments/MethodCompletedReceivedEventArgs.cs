using System;

namespace Dalrilor.Devices.iOS.Instruments
{
    /// <summary>
    /// Contains information about a method completed message which was received.
    /// </summary>
    public class MethodCompletedReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Identifies which pending call completed by channel and sequence number.
        /// </summary>
        public MethodCompletedReceivedEventArgs(int channelIndex, int messageSequence)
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
