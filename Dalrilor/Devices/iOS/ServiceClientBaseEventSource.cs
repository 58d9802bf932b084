/*
 * Writes Information-level log entries for service client creation and disposal through an
 * optional ILogger held on a shared static instance. Each public method checks IsEnabled first, so
 * nothing is written while Logger is null or Information is filtered out.
 */
using Microsoft.Extensions.Logging;

namespace Dalrilor.Devices.iOS
{
    internal class ServiceClientBaseEventSource
    {
        /// <summary>
        /// A single shared instance; setting its Logger turns logging on for every caller that goes
        /// through Instance.
        /// </summary>
        public static ServiceClientBaseEventSource Instance { get; private set; } = new ServiceClientBaseEventSource();

        public ILogger Logger
        {
            get;
            set;
        }

        public void CreatingServiceClientBase(string serviceName, bool ownsLockdown)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                // Each method uses its own fixed event id, from 1 to 5, so entries can be filtered
                // by event.
                this.Logger.Log(LogLevel.Information, new EventId(1, nameof(CreatingServiceClientBase)), "Creating a service client for service {0}, owning lockdown: {1}", serviceName, ownsLockdown);
            }
        }

        public void CreatingServiceClientBaseFromHandle(string serviceName, bool ownsHandle)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(2, nameof(CreatingServiceClientBaseFromHandle)), "Creating a service client for service {0} from an existing handle; owning handle: {1}", serviceName, ownsHandle);
            }
        }

        public void Disposing(string typeName)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(3, nameof(Disposing)), "Disposing service client {0}", typeName);
            }
        }

        public void DisposingLockdown(string typeName)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(4, nameof(DisposingLockdown)), "Disposing lockdown owned by service client {0}", typeName);
            }
        }

        public void DisposingHandle(string typeName)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(5, nameof(DisposingHandle)), "Disposing service client handle owned by service client {0}", typeName);
            }
        }

        /// <summary>
        /// Returns false when no logger is set, so the callers above never dereference a null
        /// Logger.
        /// </summary>
        private bool IsEnabled(LogLevel level)
        {
            return this.Logger != null && this.Logger.IsEnabled(level);
        }
    }
}
