using Microsoft.Extensions.Logging;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Emits detailed logs about the process of setting up an application
    /// for automated interaction.
    /// </summary>
    public class AutomationOrchestratorEventSource
    {
        /// <summary>
        /// Gets or sets the <see cref="ILogger"/> the <see cref="AutomationOrchestratorEventSource"/>
        /// uses to log events.
        /// </summary>
        public ILogger Logger { get; set; }

        /// <summary>
        /// Gets the default <see cref="AutomationOrchestratorEventSource"/> instance.
        /// </summary>
        public static AutomationOrchestratorEventSource Instance { get; private set; } = new AutomationOrchestratorEventSource();

        /// <summary>
        /// Logs a <see cref="AutomationOrchestratorEventSource"/> event which indicates
        /// that the Dalrilor Runtime has started preparing an application for testing.
        /// </summary>
        /// <param name="path">
        /// The path to the application.
        /// </param>
        public void PreparingApp(string path)
        {
            // No logging happens until Logger is set on the shared Instance. Each method checks
            // this before formatting its message.
            if (this.IsEnabled(LogLevel.Information))
            {
                // The event IDs 1 to 6 and 8 identify events in the logs, so changing them breaks
                // log filters that rely on them.
                this.Logger.Log(LogLevel.Information, new EventId(1, nameof(PreparingApp)), "Preparing the app {0}", path);
            }
        }

        /// <summary>
        /// Logs a <see cref="AutomationOrchestratorEventSource"/> event which indicates
        /// that the Dalrilor Runtime has completed preparing an application for testing.
        /// </summary>
        /// <param name="path">
        /// The path to the application.
        /// </param>
        public void AppPrepared(string path)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(2, nameof(AppPrepared)), "Saved the prepared app to {0}", path);
            }
        }

        /// <summary>
        /// Logs a <see cref="AutomationOrchestratorEventSource"/> event which indicates
        /// that the Dalrilor Runtime has started deploying an application to a device.
        /// </summary>
        /// <param name="app">
        /// The path to the application.
        /// </param>
        /// <param name="device">
        /// The serial number of the target device.
        /// </param>
        public void DeployingApp(string app, string device)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(3, nameof(DeployingApp)), "Deploying app {0} to device {1}", app, device);
            }
        }

        /// <summary>
        /// Logs a <see cref="AutomationOrchestratorEventSource"/> event which indicates
        /// that the Dalrilor Runtime has completed deploying an application to a device.
        /// </summary>
        /// <param name="app">
        /// The path to the application.
        /// </param>
        /// <param name="device">
        /// The serial number of the target device.
        /// </param>
        public void DeployedApp(string app, string device)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(4, nameof(DeployedApp)), "Deployed app {0} to device {1}", app, device);
            }
        }

        /// <summary>
        /// Logs a <see cref="AutomationOrchestratorEventSource"/> event which indicates
        /// that the Dalrilor Runtime has started launching an application on a device.
        /// </summary>
        /// <param name="app">
        /// The path to the application.
        /// </param>
        /// <param name="device">
        /// The serial number of the target device.
        /// </param>
        public void LaunchingApp(string app, string device)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(5, nameof(LaunchingApp)), "Launching app {0} on device {1}", app, device);
            }
        }

        /// <summary>
        /// Logs a <see cref="AutomationOrchestratorEventSource"/> event which indicates
        /// that the Dalrilor Runtime has launched an application on a device.
        /// </summary>
        /// <param name="app">
        /// The path to the application.
        /// </param>
        /// <param name="device">
        /// The serial number of the target device.
        /// </param>
        /// <param name="endPoint">
        /// The end point at which the application can be reached.
        /// </param>
        public void LaunchedApp(string app, string device, string endPoint)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(6, nameof(LaunchedApp)), "Launched app {0} on device {1}; endpoint = {2}", app, device, endPoint);
            }
        }

        /// <summary>
        /// Logs a <see cref="AutomationOrchestratorEventSource"/> event which indicates
        /// that the Dalrilor Runtime is ready to communicate with a device.
        /// </summary>
        /// <param name="device">
        /// The serial number of the device which should be automated.
        /// </param>
        public void NativeTestServerReady(string device)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(8, nameof(NativeTestServerReady)), "The native test server is ready on device {0}", device);
            }
        }

        private bool IsEnabled(LogLevel level)
        {
            // A null Logger means logging is disabled. Callers never need to check it themselves.
            return this.Logger != null && this.Logger.IsEnabled(level);
        }
    }
}
