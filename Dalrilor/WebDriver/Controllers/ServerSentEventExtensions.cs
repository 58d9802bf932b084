namespace Dalrilor.WebDriver.Controllers
{
    using System;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;

    /// <summary>
    /// Writes server-sent events (<c>text/event-stream</c>) to the response of a controller.
    /// </summary>
    public static class ServerSentEventExtensions
    {
        /// <summary>
        /// Writes one event to the response and flushes it, so the client receives it at once.
        /// </summary>
        /// <param name="controller">The controller whose response carries the event stream.</param>
        /// <param name="data">The data of the event; each line becomes a <c>data:</c> line.</param>
        /// <param name="id">The event ID, or <see langword="null"/>.</param>
        /// <param name="eventType">The event type, or <see langword="null"/> for a plain message.</param>
        /// <param name="isComment"><see langword="true"/> to write the data as a comment, which clients ignore (for instance to keep the connection alive).</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> which can be used to cancel the write.</param>
        /// <returns>A task which completes when the event has been written.</returns>
        public static async Task SendEvent(this Controller controller, string data, string id, string eventType, bool isComment, CancellationToken cancellationToken)
        {
            if (controller == null)
            {
                throw new ArgumentNullException(nameof(controller));
            }

            var builder = new StringBuilder();

            if (id != null)
            {
                builder.Append("id: ").Append(id).Append('\n');
            }

            if (eventType != null)
            {
                builder.Append("event: ").Append(eventType).Append('\n');
            }

            foreach (var line in (data ?? string.Empty).Split('\n'))
            {
                builder.Append(isComment ? ": " : "data: ").Append(line.TrimEnd('\r')).Append('\n');
            }

            builder.Append('\n');

            var bytes = Encoding.UTF8.GetBytes(builder.ToString());
            var body = controller.Response.Body;
            await body.WriteAsync(bytes, 0, bytes.Length, cancellationToken).ConfigureAwait(false);
            await body.FlushAsync(cancellationToken).ConfigureAwait(false);
        }
    }
}
