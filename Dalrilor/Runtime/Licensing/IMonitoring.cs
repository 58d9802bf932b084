/*
 * Declares tracking for features, feature values, exceptions with a context message, and timed
 * requests with a response code and success flag, and is disposable.
 */
using System;

namespace Dalrilor.Runtime.Licensing
{
    public interface IMonitoring : System.IDisposable
    {
        void TrackFeature(string featureName);
        void TrackFeatureValue(string featureName, long value);
        void TrackException(Exception ex, string contextMessage);
        void TrackRequest(string name, DateTimeOffset startTime, TimeSpan duration, string responseCode, bool success);
    }
}
