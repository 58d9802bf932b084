using System;
using System.Collections.Generic;
using System.Linq;
using Dalrilor.iOS.Instruments.Archives;

namespace Dalrilor.Devices.iOS.Instruments
{
    /// <summary>
    /// Contains information about a method invoke request which was received.
    /// </summary>
    public class MethodInvokeRequestReceivedEventArgs : EventArgs
    {
        public MethodInvokeRequestReceivedEventArgs(int channelIndex, int conversationIndex, string name, IReadOnlyList<object> arguments)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            if (arguments == null)
            {
                throw new ArgumentNullException(nameof(arguments));
            }

            this.ChannelIndex = channelIndex;
            this.ConversationIndex = conversationIndex;
            this.Name = name;
            this.Arguments = arguments;
        }

        /// <summary>
        /// Gets or sets the index of the channel on which the method invoke request was received.
        /// </summary>
        public int ChannelIndex { get; private set; }

        public int ConversationIndex { get; private set; }

        public string Name { get; private set; }

        public IReadOnlyList<object> Arguments { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="MethodInvokeRequestReceivedEventArgs"/> has been
        /// handled by an event handler.
        /// </summary>
        public bool Handled { get; set; }

        /// <summary>
        /// The payload unarchives to the method name; dictionary arguments are unarchived too, null
        /// arguments stay null and others convert directly.
        /// </summary>
        public static MethodInvokeRequestReceivedEventArgs FromMessage(DtxMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            return new MethodInvokeRequestReceivedEventArgs(
                (int)message.Channel,
                (int)message.ConversationIndex,
                (string)NSKeyedUnarchiver.Unarchive(message.PayloadObject),
                message.AuxiliaryObjects.Select(m => m == null ? null : m is Claunia.PropertyList.NSDictionary ? NSKeyedUnarchiver.Unarchive(m) : m.ToObject()).ToList());
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
