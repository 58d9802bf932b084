using System;

namespace Dalrilor.Devices.iOS.Instruments
{
    /// <summary>
    /// Provides data for the <see cref="DtxWriter.MessageSent"/> event.
    /// </summary>
    public class MessageSentEventArgs : EventArgs
    {
        public MessageSentEventArgs(DtxMessage message)
        {
            // A sent event always carries the message, so handlers need no null check.
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            this.Message = message;
        }

        /// <summary>
        /// Gets the message that was send.
        /// </summary>
        public DtxMessage Message { get; private set; }
    }
}
