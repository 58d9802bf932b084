using Dalrilor.iOS.Instruments.Archives;
using System;

namespace Dalrilor.Devices.iOS.Instruments
{
    /// <summary>
    /// A message a UI automation script logs on the device.
    /// </summary>
    public class UIAutomationMessage
    {
        /// <summary>
        /// Gets or sets the text of the message.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Reads the message from a method result of the UI automation channel.
        /// </summary>
        public static UIAutomationMessage FromMessage(DtxMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            return new UIAutomationMessage() { Message = Convert.ToString(NSKeyedUnarchiver.Unarchive(message.PayloadObject)) };
        }

        /// <inheritdoc/>
        public override string ToString() => this.Message;
    }
}
