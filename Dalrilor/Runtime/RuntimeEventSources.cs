using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics.Tracing;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Contains the event sources defined inside Dalrilor.Runtime
    /// </summary>
    public static class RuntimeEventSources
    {
        /// <summary>
        /// Gets a list of all the <see cref="EventSource"/> in this library.
        /// </summary>
        public static IEnumerable<EventSource> All { get; private set; } = Array.Empty<EventSource>();

        /// <summary>
        /// Initializes the Runtime event sources, configuring event sources to use the supplied
        /// <see cref="ILoggerFactory"/> for logging.
        /// </summary>
        /// <param name="loggerFactory">
        /// The ,<see cref="ILoggerFactory"/> to use when forwarding events.
        /// </param>
        public static void Initialize(ILoggerFactory loggerFactory)
        {
            // Must run before logging is expected. Until then each event source's Logger is null
            // and its events are dropped.
            if (loggerFactory == null)
            {
                throw new ArgumentNullException(nameof(loggerFactory));
            }

            // Each source gets a logger whose category is its own type name. Calling Initialize
            // again replaces the loggers.
            AutomationOrchestratorEventSource.Instance.Logger = loggerFactory.CreateLogger<AutomationOrchestratorEventSource>();
            DeviceEventSource.Instance.Logger = loggerFactory.CreateLogger<DeviceEventSource>();
            DeviceProviderFactoryEventSource.Instance.Logger = loggerFactory.CreateLogger<DeviceProviderFactoryEventSource>();
            ObservableDeviceCollectionEventSource.Instance.Logger = loggerFactory.CreateLogger<ObservableDeviceCollectionEventSource>();
            TestServerClientEventSource.Instance.Logger = loggerFactory.CreateLogger<TestServerClientEventSource>();
        }
    }
}
