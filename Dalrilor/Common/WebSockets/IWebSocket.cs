using System;
using System.Net.WebSockets;
using System.Threading.Tasks;

namespace Dalrilor.Common.WebSockets
{
    /// <summary>
    /// Defines a common interface for WebSockets which offers support for
    /// sending and receiving text messages.
    /// </summary>
    public interface IWebSocket
    {
        /// <summary>
        /// Occurs when the <see cref="IWebSocket"/> is closed.
        /// </summary>
        event EventHandler Closed;

        /// <summary>
        /// Occurs when data is received on the <see cref="IWebSocket"/>. The data format may be text, binary or unknown.
        /// </summary>
        event EventHandler<WebSocketDataReceivedEventArgs> DataReceived;

        /// <summary>
        /// Occurs when there is an error communicating with the <see cref="IWebSocket"/>.
        /// </summary>
        event EventHandler<WebSocketErrorEventArgs> Error;

        /// <summary>
        /// Occurs when a message is received from the <see cref="IWebSocket"/>.
        /// </summary>
        event EventHandler<WebSocketMessageReceivedEventArgs> MessageReceived;

        /// <summary>
        /// Occurs when the <see cref="IWebSocket"/> is opened.
        /// </summary>
        event EventHandler Opened;

        /// <summary>
        /// Gets a value indicating the state of the <see cref="IWebSocket"/>.
        /// </summary>
        WebSocketState State { get; }

        /// <summary>
        /// Gets a value indicating the URI to which this <see cref="IWebSocket"/>
        /// is connected.
        /// </summary>
        string Uri { get; }

        /// <summary>
        /// Gets or sets a value indicating whether a automatic ping request should be sent to keep the web socket alive.
        /// </summary>
        bool EnableAutoSendPing { get; set; }

        /// <summary>
        /// Gets or sets the send web socket ping interval, unit: second.
        /// </summary>
        int AutoSendPingInterval { get; set; }

        /// <summary>
        /// Opens the web socket connection.
        /// </summary>
        /// <returns></returns>
        Task Open();

        /// <summary>
        /// Closes the web socket connection.
        /// </summary>
        /// <returns></returns>
        Task Close();
    }
}
