using System;

namespace Dalrilor.iOS.Instruments.Dispatcher
{
    /// <summary>
    /// Carries one method result. MessageSequence holds the conversation index of the response.
    /// </summary>
    public class MethodResponseReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MethodResponseReceivedEventArgs" /> class.
        /// </summary>
        /// <param name="channelIndex">The index of the channel on which the response was received.</param>
        /// <param name="messageSequence">The conversation index of the response.</param>
        /// <param name="response">The value of the response.</param>
        public MethodResponseReceivedEventArgs(int channelIndex, int messageSequence, object? response)
        {
            ChannelIndex = channelIndex;
            MessageSequence = messageSequence;
            Response = response;
        }

        public int ChannelIndex { get; private set; }

        public int MessageSequence { get; private set; }

        public object? Response { get; private set; }
    }
}
