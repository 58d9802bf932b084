using System;

namespace Dalrilor.Common.WebSockets
{
    /// <summary>
    /// Carries a binary message received by an <see cref="IWebSocket"/>.
    /// </summary>
    public class WebSocketDataReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WebSocketDataReceivedEventArgs"/> class.
        /// </summary>
        /// <param name="data">The data that was received.</param>
        public WebSocketDataReceivedEventArgs(byte[] data)
        {
            this.Data = data;
        }

        /// <summary>
        /// Gets the data that was received.
        /// </summary>
        public byte[] Data { get; }
    }
}
