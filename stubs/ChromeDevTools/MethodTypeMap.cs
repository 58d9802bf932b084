// Stand-in for MasterDevs.ChromeDevTools (not served by NuGet here): the map from protocol method
// names to the classes of this assembly. Written from the project's callers only.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace MasterDevs.ChromeDevTools
{
    /// <summary>
    /// Finds the class for a protocol method.
    /// </summary>
    public interface IMethodTypeMap
    {
        /// <summary>
        /// Finds the command class of <paramref name="method"/>.
        /// </summary>
        bool TryGetCommandType(string method, out Type type);

        /// <summary>
        /// Finds the response class of <paramref name="method"/>.
        /// </summary>
        bool TryGetCommandResponseType(string method, out Type type);

        /// <summary>
        /// Finds the event class of <paramref name="method"/>.
        /// </summary>
        bool TryGetEventType(string method, out Type type);
    }

    /// <summary>
    /// Builds the map from the classes under <c>MasterDevs.ChromeDevTools.Protocol.{alias}</c>.
    /// </summary>
    public class MethodTypeMap : IMethodTypeMap
    {
        private readonly Dictionary<string, Type> commands = new Dictionary<string, Type>();
        private readonly Dictionary<string, Type> responses = new Dictionary<string, Type>();
        private readonly Dictionary<string, Type> events = new Dictionary<string, Type>();

        /// <summary>
        /// Initializes a new instance of the <see cref="MethodTypeMap"/> class.
        /// </summary>
        /// <param name="alias">
        /// The protocol flavour, such as <c>Chrome</c>.
        /// </param>
        public MethodTypeMap(string alias)
        {
            if (alias == null)
            {
                throw new ArgumentNullException(nameof(alias));
            }

            string prefix = typeof(MethodTypeMap).Namespace + ".Protocol." + alias + ".";

            foreach (var type in typeof(MethodTypeMap).Assembly.GetTypes())
            {
                if (type.Namespace == null || !(type.Namespace + ".").StartsWith(prefix, StringComparison.Ordinal))
                {
                    continue;
                }

                var command = type.GetCustomAttribute<CommandAttribute>();
                if (command != null)
                {
                    this.commands[command.MethodName] = type;
                }

                var response = type.GetCustomAttribute<CommandResponseAttribute>();
                if (response != null)
                {
                    this.responses[response.MethodName] = type;
                }

                var @event = type.GetCustomAttribute<EventAttribute>();
                if (@event != null)
                {
                    this.events[@event.MethodName] = type;
                }
            }
        }

        /// <inheritdoc/>
        public bool TryGetCommandType(string method, out Type type)
        {
            return this.commands.TryGetValue(method, out type);
        }

        /// <inheritdoc/>
        public bool TryGetCommandResponseType(string method, out Type type)
        {
            return this.responses.TryGetValue(method, out type);
        }

        /// <inheritdoc/>
        public bool TryGetEventType(string method, out Type type)
        {
            return this.events.TryGetValue(method, out type);
        }
    }
}
