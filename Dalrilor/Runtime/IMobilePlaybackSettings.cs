using System;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Timing settings used while playing back a mobile test. WaitForReadyTimeout is a plain int in
    /// milliseconds, unlike the TimeSpan properties, so convert when comparing them.
    /// </summary>
    public interface IMobilePlaybackSettings
    {

        /// <summary>
        /// Gets or sets the maximum duration of the time spend trying to find a <see cref="IWidget"/>.
        /// </summary>
        TimeSpan SearchTimeout { get; set; }

        /// <summary>
        /// Gets or sets the duration to wait between actions.
        /// </summary>
        TimeSpan DelayBetweenActions { get; set; }

        /// <summary>
        /// Gets or sets the maximum duration to wait for the application to enter the 'Ready' state. Specified in milliseconds.
        /// </summary>
        int WaitForReadyTimeout { get; set; }
    }
}
