/*
 * Writes session lifecycle events as structured log entries through one static instance whose
 * Logger is assigned from outside. Each method writes only when that Logger is set and enabled for
 * the level the method uses.
 */
namespace Dalrilor.WebDriver.State
{
    using System;
    using Microsoft.Extensions.Logging;

    internal class SessionEventSource
    {
        /// <summary>
        /// Session.Start reports deploy failures here, and SessionFactory reports stop and delete
        /// events.
        /// </summary>
        public static SessionEventSource Instance { get; private set; } = new SessionEventSource();

        public ILogger Logger { get; set; }

        public void DeployFailed(string exception)
        {
            if (this.IsEnabled(LogLevel.Error))
            {
                // Event IDs 1 to 4 tag the four methods; the exception text comes from ToString
                // and so includes the stack trace.
                this.Logger.LogError(new EventId(1, nameof(this.DeployFailed)), "Failed to create a session. {0}", exception);
            }
        }

        public void DeleteSessionFailed(Guid id, string message, string stackTrace)
        {
            if (this.IsEnabled(LogLevel.Error))
            {
                this.Logger.LogError(new EventId(2, nameof(this.DeleteSessionFailed)), "Failed to delete session {0}. {1} {2}", id, message, stackTrace);
            }
        }

        public void StoppingSession(Guid id)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.LogInformation(new EventId(3, nameof(this.StoppingSession)), "Stopping session {0}.", id);
            }
        }

        public void StoppedSession(Guid id)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.LogInformation(new EventId(4, nameof(this.StoppedSession)), "Stopped session {0}.", id);
            }
        }

        private bool IsEnabled(LogLevel level)
        {
            // With no Logger assigned, every method returns without logging.
            return this.Logger != null && this.Logger.IsEnabled(level);
        }
    }
}
