/*
 * Tracer calls Enter when it is created and Exit when it is disposed, and both write through the
 * one shared Logger at Trace level, so a scope leaves a matched pair of messages.
 */
using Microsoft.Extensions.Logging;

namespace Dalrilor.Common.Logging
{
    /// <summary>
    /// Logs the calls that a <see cref="Tracer"/> scopes. Single shared instance; nothing is
    /// logged until Logger is assigned.
    /// </summary>
    public class TracerEventSource
    {
        public static TracerEventSource Instance { get; private set; } = new TracerEventSource();

        public ILogger Logger { get; set; }

        public void Enter(string type, string method, string block)
        {
            if (this.IsEnabled(LogLevel.Trace))
            {
                this.Logger.LogTrace(new EventId(1, nameof(Enter)), "Entering {0}.{1} {2}", type, method, block);
            }
        }

        public void Exit(string type, string method, string block, long elapsedMilliseconds)
        {
            if (this.IsEnabled(LogLevel.Trace))
            {
                // Event id 2 sets exits apart from the entries with id 1, and a null block is
                // logged as empty.
                this.Logger.LogTrace(new EventId(2, nameof(Exit)), "Leaving {0}.{1} {2} after {3} ms", type, method, block, elapsedMilliseconds);
            }
        }

        /// <summary>
        /// The null check comes first and short-circuits, so IsEnabled is never called on a missing
        /// logger.
        /// </summary>
        private bool IsEnabled(LogLevel level) => this.Logger != null && this.Logger.IsEnabled(level);
    }
}
