using System;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// The mobile playback settings.
    /// </summary>
    public class MobilePlaybackSettings : IMobilePlaybackSettings
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MobilePlaybackSettings"/> class.
        /// </summary>
        public MobilePlaybackSettings()
        {
            this.SearchTimeout = Timeouts.SearchTimeout;
            this.DelayBetweenActions = TimeSpan.FromMilliseconds(10);
            // This is a bare integer with no unit in its type. Whatever reads it decides how it is
            // interpreted, unlike the TimeSpan settings above.
            this.WaitForReadyTimeout = 5;
        }

        /// <summary>
        /// Gets or sets the amount of time to wait to find a device.
        /// </summary>
        public TimeSpan SearchTimeout { get; set; }

        /// <summary>
        /// Gets or sets the amount of time to wait between actions while recording.
        /// </summary>
        public TimeSpan DelayBetweenActions { get; set; }

        /// <summary>
        /// Gets or sets the amount of time to wait for the application to be in an idle state.
        /// </summary>
        public int WaitForReadyTimeout { get; set; }
    }
}
