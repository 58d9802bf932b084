using System;

namespace Dalrilor.Common.WebSockets
{
    /// <summary>
    /// Carries an error raised by an <see cref="IWebSocket"/>.
    /// </summary>
    public class WebSocketErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WebSocketErrorEventArgs"/> class.
        /// </summary>
        /// <param name="exception">The error that occurred.</param>
        public WebSocketErrorEventArgs(Exception exception)
        {
            this.Exception = exception;
        }

        /// <summary>
        /// Gets the error that occurred.
        /// </summary>
        public Exception Exception { get; }
    }
}
