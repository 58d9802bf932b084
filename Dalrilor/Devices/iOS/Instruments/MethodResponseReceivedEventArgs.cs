using System;

namespace Dalrilor.Devices.iOS.Instruments
{
    /// <summary>
    /// Contains information about a method response which was received.
    /// </summary>
    public class MethodResponseReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Response may be null when the reply carried no payload.
        /// </summary>
        public MethodResponseReceivedEventArgs(int channelIndex, int messageSequence, object response)
        {
            this.ChannelIndex = channelIndex;
            this.MessageSequence = messageSequence;
            this.Response = response;
        }

        /// <summary>
        /// Gets the index of the channel on which the method invoke response was received.
        /// </summary>
        public int ChannelIndex { get; private set; }

        /// <summary>
        /// Gets the sequence number of the method response.
        /// </summary>
        public int MessageSequence { get; private set; }

        /// <summary>
        /// Gets the actual response received from the device.
        /// </summary>
        public object Response { get; private set; }
    }
}
