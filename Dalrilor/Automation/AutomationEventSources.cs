using Microsoft.Extensions.Logging;
using Dalrilor.Automation.Calabash.Android;
using Dalrilor.Automation.iOS.DeveloperCenter;
using Dalrilor.Automation.Recorder;
using Dalrilor.Automation.WebKit;
using System;

namespace Dalrilor.Automation
{

    /// <summary>
    /// Exposes methods to initialize the event source objects contained
    /// in the Dalrilor Automation libraries.
    /// </summary>
    public static class AutomationEventSources
    {
        /// <summary>
        /// Initializes the event source objects contained in the Dalrilor
        /// Automation libraries.
        /// </summary>
        /// <param name="loggerFactory">
        /// A <see cref="ILoggerFactory"/> which can be used by the Dalrilor Automation
        /// libraries to create loggers.
        /// </param>
        public static void Initialize(ILoggerFactory loggerFactory)
        {
            // The null check comes before any assignment, so a null factory leaves every event
            // source's logger unchanged.
            if (loggerFactory == null)
            {
                throw new ArgumentNullException(nameof(loggerFactory));
            }

            // Each event source gets a logger whose category is its own type name. Calling
            // Initialize again replaces all five loggers.
            OrchestratorEventSource.Instance.Logger = loggerFactory.CreateLogger<OrchestratorEventSource>();
            DeveloperCenterClientEventSource.Instance.Logger = loggerFactory.CreateLogger<DeveloperCenterClientEventSource>();
            RecorderSocketClientEventSource.Instance.Logger = loggerFactory.CreateLogger<RecorderSocketClientEventSource>();
            AutomationEventSource.Instance.Logger = loggerFactory.CreateLogger<AutomationEventSource>();
            AndroidDebuggerSessionEventSource.Instance.Logger = loggerFactory.CreateLogger<AndroidDebuggerSessionEventSource>();
        }
    }
}
