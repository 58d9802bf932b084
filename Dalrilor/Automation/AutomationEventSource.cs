/*
 * Forwards automation events to an ILogger as log entries with fixed event ids 2 through 10,
 * through one shared static Instance whose Logger AutomationEventSources.Initialize sets from a
 * logger factory. Until a logger is assigned, every method writes nothing, because IsEnabled
 * checks for null first. Each method checks its level before calling Log, so a filtered level
 * costs no formatting.
 */
using Microsoft.Extensions.Logging;
using System;

namespace Dalrilor.Automation
{
    internal class AutomationEventSource
    {
        /// <summary>
        /// Gets the default instance of the automation event source.
        /// </summary>
        public static AutomationEventSource Instance { get; private set; } = new AutomationEventSource();

        /// <summary>
        /// The logger which receives the events.
        /// </summary>
        public ILogger Logger { get; set; }

        /// <summary>
        /// Logged at Information with event id 2; the {0} and {1} placeholders take system and
        /// message in order, so "Android" and "ready" give "Initialising system Android: ready".
        /// </summary>
        public void Initialize(string system, string message)
        {
            if (IsEnabled(LogLevel.Information))
            {
                Logger.Log(LogLevel.Information, new EventId(2, "Initialize"), "Initialising system {0}: {1}", system, message);
            }
        }

        public void BeginAction(string widgetdefinition, string action)
        {
            if (IsEnabled(LogLevel.Information))
            {
                Logger.Log(LogLevel.Information, new EventId(3, "BeginAction"), "Action started", widgetdefinition, action);
            }
        }

        public void BeginActionMessage(string widgetdefinition, string action, string message)
        {
            if (IsEnabled(LogLevel.Information))
            {
                Logger.Log(LogLevel.Information, new EventId(4, "BeginActionMessage"), "Action started", widgetdefinition, action, message);
            }
        }

        public void EndAction(string widgetdefinition, string action)
        {
            if (IsEnabled(LogLevel.Information))
            {
                Logger.Log(LogLevel.Information, new EventId(5, "EndAction"), "Action finished", widgetdefinition, action);
            }
        }

        public void EndActionMessage(string widgetdefinition, string action, string message)
        {
            if (IsEnabled(LogLevel.Information))
            {
                Logger.Log(LogLevel.Information, new EventId(6, "EndActionMessage"), "Action finished", widgetdefinition, action, message);
            }
        }

        /// <summary>
        /// The event name comes from nameof, so renaming this method also changes the name recorded
        /// with event id 7.
        /// </summary>
        public void PerformingAction(string widgetdefinition, string action, string message)
        {
            if (IsEnabled(LogLevel.Information))
            {
                Logger.Log(LogLevel.Information, new EventId(7, nameof(PerformingAction)), "Action performing", widgetdefinition, action, message);
            }
        }

        /// <summary>
        /// Logged at Debug, and to and urlPrefix are written back to back with no separator, so the
        /// caller must supply any slash between them.
        /// </summary>
        public void SendFranklyRequest(string to, string urlPrefix, string message)
        {
            if (IsEnabled(LogLevel.Debug))
            {
                Logger.Log(LogLevel.Debug, new EventId(8, nameof(SendFranklyRequest)), "Sending request to {0}{1}: {2}", to, urlPrefix, message);
            }
        }

        public void ReceiveFranklyResponse(string to, string urlPrefix, string message)
        {
            if (IsEnabled(LogLevel.Debug))
            {
                Logger.Log(LogLevel.Debug, new EventId(9, nameof(ReceiveFranklyResponse)), "Receiving response from {0}{1}: {2}", to, urlPrefix, message);
            }
        }

        /// <summary>
        /// Logged at Error, so this entry still appears when Debug and Information are filtered
        /// out.
        /// </summary>
        public void ReceiveFranklyError(string to, string urlPrefix, string exception)
        {
            if (IsEnabled(LogLevel.Error))
            {
                Logger.Log(LogLevel.Error, new EventId(10, nameof(ReceiveFranklyError)), "An error occurred while sending a request to {0}{1}: {2}", to, urlPrefix, exception);
            }
        }

        /// <summary>
        /// Gets a value indicating whether log messages of the specified <paramref name="level"/> are logged.
        /// </summary>
        /// <param name="level">The log level to query.</param>
        /// <returns><c>true</c> if the specified <paramref name="level"/> is logged; otherwise, <c>false</c>.</returns>
        private bool IsEnabled(LogLevel level)
        {
            // Testing for null first lets calls made before a logger is assigned return false
            // instead of throwing.
            return this.Logger != null && this.Logger.IsEnabled(level);
        }
    }
}
