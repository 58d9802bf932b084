using Claunia.PropertyList;
using Dalrilor.iOS.Instruments.Archives;
using Dalrilor.iOS.Instruments.Dtx;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalrilor.iOS.Instruments.Dispatcher
{
    /// <summary>
    /// Provides information about a method invoke request that was received.
    /// </summary>
    public class MethodInvokeRequestReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MethodInvokeRequestReceivedEventArgs"/> class.
        /// </summary>
        /// <param name="channelIndex">
        /// The index of the channel on which the request was received.
        /// </param>
        /// <param name="conversationIndex">
        /// The conversation index of the request.
        /// </param>
        /// <param name="name">
        /// The name of the request.
        /// </param>
        /// <param name="arguments">
        /// The arguments of the request.
        /// </param>
        public MethodInvokeRequestReceivedEventArgs(int channelIndex, int conversationIndex, string name, IReadOnlyList<object?> arguments)
        {
            // A request without a name is rejected, so FromMessage throws when the payload does
            // not unarchive to a string.
            if (name == null)
            {
                throw new System.ArgumentNullException(nameof(name));
            }

            if (arguments == null)
            {
                throw new System.ArgumentNullException(nameof(arguments));
            }

            this.ChannelIndex = channelIndex;
            this.ConversationIndex = conversationIndex;
            this.Name = name;
            this.Arguments = arguments;
        }

        /// <summary>
        /// Gets the index of the channel on which the request was received.
        /// </summary>
        public int ChannelIndex { get; private set; }

        /// <summary>
        /// Gets the index of the conversation.
        /// </summary>
        public int ConversationIndex { get; private set; }

        /// <summary>
        /// Gets the name of the request.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the arguments of the request.
        /// </summary>
        public IReadOnlyList<object?> Arguments { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether the method invoke request has been handled and no further action
        /// is required.
        /// </summary>
        public bool Handled { get; set; }

        /// <summary>
        /// Creates a <see cref="MethodInvokeRequestReceivedEventArgs"/> from a <see cref="DtxMessage"/>.
        /// </summary>
        /// <param name="message">
        /// The message from which to create the current <see cref="MethodInvokeRequestReceivedEventArgs"/> object.
        /// </param>
        /// <returns>
        /// A <see cref="MethodInvokeRequestReceivedEventArgs"/> object that provides additional information
        /// about the message that was received.
        /// </returns>
        public static MethodInvokeRequestReceivedEventArgs FromMessage(DtxMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            return new MethodInvokeRequestReceivedEventArgs(
                (int)message.Channel,
                (int)message.ConversationIndex,
                (string)NSKeyedUnarchiver.Unarchive(message.PayloadObject)!,
                message.AuxiliaryObjects.Select(m => m == null ? null : m is NSDictionary ? NSKeyedUnarchiver.Unarchive(m) : m.ToObject()).ToList());
        }

        /// <summary>
        /// Returns a <see langword="string"/> that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            return this.Name;
        }
    }
}
