using System;

namespace Dalrilor.Common.WebSockets
{
    /// <summary>
    /// Carries a text message received by an <see cref="IWebSocket"/>.
    /// </summary>
    public class WebSocketMessageReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WebSocketMessageReceivedEventArgs"/> class.
        /// </summary>
        /// <param name="message">The message that was received.</param>
        public WebSocketMessageReceivedEventArgs(string message)
        {
            this.Message = message;
        }

        /// <summary>
        /// Gets the message that was received.
        /// </summary>
        public string Message { get; }
    }
}
