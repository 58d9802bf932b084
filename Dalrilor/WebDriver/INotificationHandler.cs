namespace Dalrilor.WebDriver
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Http;

    /// <summary>
    /// Represents a class which handles WebSocket notifications.
    /// </summary>
    public interface INotificationHandler
    {
        /// <summary>
        /// Sends data to the websocket.
        /// </summary>
        /// <param name="buffer">
        /// The data to send.
        /// </param>
        /// <returns>
        /// A task which completes when the data has been sent.
        /// </returns>
        Task SendAsync(ArraySegment<byte> buffer);

        /// <summary>
        /// Listens to data sent by the client, and closes the connection
        /// when the client requests that.
        /// </summary>
        /// <param name="context">
        /// An HTTP context which indicates the WebSocket connection.
        /// </param>
        /// <returns>
        /// A task realized when the websocket connection was closed.
        /// </returns>
        Task Listen(HttpContext context);
    }
}
