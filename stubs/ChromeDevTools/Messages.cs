// Stand-in for MasterDevs.ChromeDevTools (not served by NuGet here): the command, response and
// event envelopes of the DevTools protocol. Written from the project's callers only.
using Newtonsoft.Json;

namespace MasterDevs.ChromeDevTools
{
    /// <summary>
    /// A protocol request: <c>{"id": …, "method": …, "params": …}</c>.
    /// </summary>
    public class Command
    {
        /// <summary>
        /// Gets or sets the id that the reply carries back.
        /// </summary>
        [JsonProperty("id")]
        public long Id { get; set; }

        /// <summary>
        /// Gets or sets the protocol method, such as <c>DOM.getDocument</c>.
        /// </summary>
        [JsonProperty("method")]
        public string Method { get; set; }
    }

    /// <summary>
    /// A protocol request with parameters.
    /// </summary>
    /// <typeparam name="T">
    /// The command class that holds the parameters.
    /// </typeparam>
    public class Command<T> : Command
    {
        /// <summary>
        /// Gets or sets the parameters, sent as <c>params</c>.
        /// </summary>
        [JsonProperty("params")]
        public T Params { get; set; }
    }

    /// <summary>
    /// A reply to a command, matched to it by <see cref="Id"/>.
    /// </summary>
    public interface ICommandResponse
    {
        /// <summary>
        /// Gets the id of the command this replies to.
        /// </summary>
        long Id { get; }
    }

    /// <summary>
    /// A successful reply: <c>{"id": …, "result": …}</c>.
    /// </summary>
    /// <typeparam name="T">
    /// The response class the result is read into.
    /// </typeparam>
    public class CommandResponse<T> : ICommandResponse
    {
        /// <inheritdoc/>
        public long Id { get; set; }

        /// <summary>
        /// Gets or sets the method of the command this replies to.
        /// </summary>
        public string Method { get; set; }

        /// <summary>
        /// Gets or sets the result.
        /// </summary>
        public T Result { get; set; }
    }

    /// <summary>
    /// A failed reply: <c>{"id": …, "error": {"code": …, "message": …}}</c>.
    /// </summary>
    public class ErrorResponse : ICommandResponse
    {
        /// <inheritdoc/>
        public long Id { get; set; }

        /// <summary>
        /// Gets or sets the error the browser reported.
        /// </summary>
        public Error Error { get; set; }
    }

    /// <summary>
    /// The <c>error</c> member of a failed reply.
    /// </summary>
    public class Error
    {
        /// <summary>
        /// Gets or sets the error code.
        /// </summary>
        public long Code { get; set; }

        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the extra data, if any.
        /// </summary>
        public string Data { get; set; }
    }

    /// <summary>
    /// A notification the browser sends without a request: <c>{"method": …, "params": …}</c>.
    /// </summary>
    public interface IEvent
    {
        /// <summary>
        /// Gets the protocol method of the event.
        /// </summary>
        string Method { get; }
    }

    /// <summary>
    /// An event whose method has no event class here; its parameters are dropped.
    /// </summary>
    public class Event : IEvent
    {
        /// <inheritdoc/>
        public string Method { get; set; }
    }

    /// <summary>
    /// An event read into its event class.
    /// </summary>
    /// <typeparam name="T">
    /// The event class.
    /// </typeparam>
    public class Event<T> : Event
    {
        /// <summary>
        /// Gets or sets the event parameters.
        /// </summary>
        public T Params { get; set; }
    }
}
