// Stand-in for MasterDevs.ChromeDevTools (not served by NuGet here): builds commands and reads
// replies and events from the JSON the browser sends. Written from the project's callers only.
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MasterDevs.ChromeDevTools
{
    /// <summary>
    /// Builds commands with fresh ids.
    /// </summary>
    public interface ICommandFactory
    {
        /// <summary>
        /// Builds a command of type T that has no parameters.
        /// </summary>
        Command Create<T>();

        /// <summary>
        /// Builds a command that sends <paramref name="parameter"/> as its parameters.
        /// </summary>
        Command Create<T>(T parameter);
    }

    /// <summary>
    /// Reads a command reply; gives null for anything that is not one.
    /// </summary>
    public interface ICommandResponseFactory
    {
        ICommandResponse Create(byte[] responseBytes);

        ICommandResponse Create(string responseText);
    }

    /// <summary>
    /// Reads an event; gives null for anything that is not one.
    /// </summary>
    public interface IEventFactory
    {
        IEvent Create(byte[] eventBytes);

        IEvent Create(string eventText);
    }

    /// <summary>
    /// Numbers commands from 1 and remembers the method of each id until its reply is read.
    /// </summary>
    public class CommandFactory : ICommandFactory
    {
        private readonly ConcurrentDictionary<long, string> pending = new ConcurrentDictionary<long, string>();
        private long lastId;

        /// <inheritdoc/>
        public Command Create<T>()
        {
            return this.Register(new Command(), typeof(T));
        }

        /// <inheritdoc/>
        public Command Create<T>(T parameter)
        {
            return this.Register(new Command<T>() { Params = parameter }, parameter?.GetType() ?? typeof(T));
        }

        /// <summary>
        /// Takes the method of the command with <paramref name="id"/>, once.
        /// </summary>
        internal bool TryTakeMethod(long id, out string method)
        {
            return this.pending.TryRemove(id, out method);
        }

        private Command Register(Command command, Type type)
        {
            var attribute = type.GetCustomAttribute<CommandAttribute>();
            if (attribute == null)
            {
                throw new ArgumentException($"{type.FullName} is not a protocol command.");
            }

            command.Id = System.Threading.Interlocked.Increment(ref this.lastId);
            command.Method = attribute.MethodName;
            this.pending[command.Id] = command.Method;
            return command;
        }
    }

    /// <summary>
    /// Reads <c>{"id", "result"}</c> into <see cref="CommandResponse{T}"/> of the command's response
    /// class, and <c>{"id", "error"}</c> into <see cref="ErrorResponse"/>.
    /// </summary>
    public class CommandResponseFactory : ICommandResponseFactory
    {
        private readonly IMethodTypeMap methodTypeMap;
        private readonly ICommandFactory commandFactory;

        public CommandResponseFactory(IMethodTypeMap methodTypeMap, ICommandFactory commandFactory)
        {
            this.methodTypeMap = methodTypeMap ?? throw new ArgumentNullException(nameof(methodTypeMap));
            this.commandFactory = commandFactory ?? throw new ArgumentNullException(nameof(commandFactory));
        }

        /// <inheritdoc/>
        public ICommandResponse Create(byte[] responseBytes)
        {
            return responseBytes == null ? null : this.Create(Encoding.UTF8.GetString(responseBytes));
        }

        /// <inheritdoc/>
        public ICommandResponse Create(string responseText)
        {
            var message = Json.ParseObject(responseText);
            if (message == null || message["id"] == null || message["id"].Type != JTokenType.Integer)
            {
                return null;
            }

            long id = message.Value<long>("id");
            string method = null;
            (this.commandFactory as CommandFactory)?.TryTakeMethod(id, out method);

            if (message["error"] is JObject error)
            {
                return new ErrorResponse() { Id = id, Error = error.ToObject<Error>() };
            }

            Type resultType = typeof(JToken);
            if (method != null && this.methodTypeMap.TryGetCommandResponseType(method, out Type type))
            {
                resultType = type;
            }

            var response = (ICommandResponse)Activator.CreateInstance(typeof(CommandResponse<>).MakeGenericType(resultType));
            var responseType = response.GetType();
            responseType.GetProperty(nameof(CommandResponse<object>.Id)).SetValue(response, id);
            responseType.GetProperty(nameof(CommandResponse<object>.Method)).SetValue(response, method);
            var result = message["result"] ?? new JObject();
            responseType.GetProperty(nameof(CommandResponse<object>.Result)).SetValue(response, resultType == typeof(JToken) ? result : result.ToObject(resultType));
            return response;
        }
    }

    /// <summary>
    /// Reads <c>{"method", "params"}</c> without an id into <see cref="Event{T}"/> of the method's
    /// event class, or into a plain <see cref="Event"/> when there is none.
    /// </summary>
    public class EventFactory : IEventFactory
    {
        private readonly IMethodTypeMap methodTypeMap;

        public EventFactory(IMethodTypeMap methodTypeMap)
        {
            this.methodTypeMap = methodTypeMap ?? throw new ArgumentNullException(nameof(methodTypeMap));
        }

        /// <inheritdoc/>
        public IEvent Create(byte[] eventBytes)
        {
            return eventBytes == null ? null : this.Create(Encoding.UTF8.GetString(eventBytes));
        }

        /// <inheritdoc/>
        public IEvent Create(string eventText)
        {
            var message = Json.ParseObject(eventText);
            if (message == null || message["id"] != null || message["method"]?.Type != JTokenType.String)
            {
                return null;
            }

            string method = message.Value<string>("method");
            if (!this.methodTypeMap.TryGetEventType(method, out Type type))
            {
                return new Event() { Method = method };
            }

            var @event = (Event)Activator.CreateInstance(typeof(Event<>).MakeGenericType(type));
            @event.Method = method;
            @event.GetType().GetProperty(nameof(Event<object>.Params)).SetValue(@event, (message["params"] ?? new JObject()).ToObject(type));
            return @event;
        }
    }

    /// <summary>
    /// Parses protocol text.
    /// </summary>
    internal static class Json
    {
        /// <summary>
        /// Gives the JSON object in <paramref name="text"/>, or null if it holds none.
        /// </summary>
        public static JObject ParseObject(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            try
            {
                return JToken.Parse(text) as JObject;
            }
            catch (JsonReaderException)
            {
                return null;
            }
        }
    }
}
