using System;

namespace Dalrilor.Runtime.Licensing
{
    /// <summary>
    /// A monitoring producer that does not produce any results.
    /// </summary>
    public class NoOpMonitoring : IMonitoring, IDisposable
    {
        /// <summary>
        /// Tracks an exception.
        /// </summary>
        /// <param name="ex">The exception to track.</param>
        /// <param name="contextMessage">An additional context.</param>
        public void TrackException(Exception ex, string contextMessage)
        {
            // This block is intentionally left empty.
        }

        /// <summary>
        /// Tracks the invocation of a feature.
        /// </summary>
        /// <param name="featureName">The name of the feature to track.</param>
        public void TrackFeature(string featureName)
        {
            // This block is intentionally left empty.
        }

        /// <summary>
        /// Tracks an integer value.
        /// </summary>
        /// <param name="featureName">The name of the value to track.</param>
        /// <param name="value">The integer value to track.</param>
        public void TrackFeatureValue(string featureName, long value)
        {
            // This block is intentionally left empty.
        }

        /// <summary>
        /// Tracks the duration of a call.
        /// </summary>
        /// <param name="name">The name of the call.</param>
        /// <param name="startTime">The time when the call started.</param>
        /// <param name="duration">The duration of the call.</param>
        /// <param name="responseCode">A string that indicates the result of the call.</param>
        /// <param name="success">A value indicating whether the call was successful.</param>
        public void TrackRequest(string name, DateTimeOffset startTime, TimeSpan duration, string responseCode, bool success)
        {
            // This block is intentionally left empty.
        }

        /// <summary>
        /// Releases the resources used by this object.
        /// </summary>
        public void Dispose()
        {
            // This block is intentionally left empty.
        }
    }
}
