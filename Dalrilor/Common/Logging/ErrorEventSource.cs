using System;
using Microsoft.Extensions.Logging;

namespace Dalrilor.Common.Logging
{
    /// <summary>
    /// Logs the errors nobody handled. Single shared instance; nothing is logged until Logger is
    /// assigned.
    /// </summary>
    public class ErrorEventSource
    {
        private static bool initialized;

        public static ErrorEventSource Instance { get; private set; } = new ErrorEventSource();

        public ILogger Logger { get; set; }

        /// <summary>
        /// Logs every exception that is not handled in this process. Calling it again changes
        /// nothing.
        /// </summary>
        public static void Initialize()
        {
            if (!initialized)
            {
                initialized = true;
                AppDomain.CurrentDomain.UnhandledException += (sender, e) => Instance.UnhandledException(e.ExceptionObject as Exception);
            }
        }

        public void UnhandledException(Exception exception)
        {
            if (this.IsEnabled(LogLevel.Critical))
            {
                this.Logger.LogCritical(
                    new EventId(1, nameof(UnhandledException)),
                    exception,
                    "An unhandled exception occurred. {0}",
                    exception?.Message);
            }
        }

        /// <summary>
        /// A null Logger turns every event into a no-op instead of throwing.
        /// </summary>
        private bool IsEnabled(LogLevel level) => this.Logger != null && this.Logger.IsEnabled(level);
    }
}
