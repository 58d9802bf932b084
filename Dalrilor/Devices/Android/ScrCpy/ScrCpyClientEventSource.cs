namespace Dalrilor.Devices.Android.ScrCpy
{
    using Microsoft.Extensions.Logging;

    /// <summary>
    /// A single shared instance logs the events of the scrcpy clients.
    /// </summary>
    internal class ScrCpyClientEventSource
    {
        static ScrCpyClientEventSource()
        {
            Instance = new ScrCpyClientEventSource();
        }

        /// <summary>
        /// Gets the shared instance; DevicesEventSources.Initialize sets its logger.
        /// </summary>
        public static ScrCpyClientEventSource Instance { get; private set; }

        /// <summary>
        /// Gets or sets the logger for the current object.
        /// </summary>
        public ILogger Logger { get; set; }
    }
}
