using Microsoft.Extensions.Logging;

namespace Dalrilor.Automation.Recorder
{
    /// <summary>
    /// Writes diagnostic messages about the recorder socket clients to an <see cref="ILogger"/>.
    /// </summary>
    internal class RecorderSocketClientEventSource
    {
        /// <summary>
        /// One shared instance, so setting Logger affects every recorder socket client in the process.
        /// </summary>
        public static RecorderSocketClientEventSource Instance { get; private set; } = new RecorderSocketClientEventSource();

        /// <summary>
        /// Gets or sets the <see cref="ILogger"/> used to write log messages; AutomationEventSources.Initialize sets it.
        /// </summary>
        public ILogger Logger { get; set; }
    }
}
