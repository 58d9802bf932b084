using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Dalrilor.Common.Licensing;

namespace Dalrilor.Runtime.Licensing
{
    /// <summary>
    /// The implementation of <see cref="IMonitoring"/> that sends telemetry to the
    /// Dalrilor data insights and analysis service.
    /// </summary>
    public class ApplicationInsightsMonitoring : IMonitoring, IDisposable
    {
        private readonly TelemetryClient client;

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationInsightsMonitoring"/> class.
        /// </summary>
        /// <param name="license">
        /// An instance of the <see cref="LicenseInformation"/> class that is used to track
        /// the license use.
        /// </param>
        public ApplicationInsightsMonitoring(LicenseInformation license)
        {
            if (license == null)
            {
                throw new ArgumentNullException(nameof(license));
            }

            TelemetryConfiguration configuration = TelemetryConfiguration.CreateDefault();
            this.client = new TelemetryClient(configuration);
            // Every telemetry item is sent under this instrumentation key.
            this.client.InstrumentationKey = "<instrumentation-key>";
            // The same computed machine id serves as both the device id and the role instance.
            this.client.Context.Device.Id = ComputerId.CalculateComputerId();
            // With no current license the user id stays null, and telemetry is sent without a
            // user.
            this.client.Context.User.Id = license.Current?.LicenseToken.ToString();
            this.client.Context.Cloud.RoleInstance = ComputerId.CalculateComputerId();
            this.client.Context.Cloud.RoleName = Environment.MachineName;
            this.client.Context.Device.OperatingSystem = RuntimeInformation.OSDescription;

            // The component version is read from the file version of this assembly on disk, not
            // from its assembly version.
            var version = System.Diagnostics.FileVersionInfo.GetVersionInfo(typeof(ApplicationInsightsMonitoring).GetTypeInfo().Assembly.Location);
            this.client.Context.Component.Version = version.FileVersion;
        }

        /// <summary>
        /// Tracks an exception.
        /// </summary>
        /// <param name="ex">The exception to track.</param>
        /// <param name="contextMessage">An additional context.</param>
        public void TrackException(Exception ex, string contextMessage)
        {
            // contextMessage is not sent; only the exception is tracked.
            this.client.TrackException(ex);
        }

        /// <summary>
        /// Tracks the invocation of a feature.
        /// </summary>
        /// <param name="featureName">The name of the feature to track.</param>
        public void TrackFeature(string featureName)
        {
            this.client.TrackEvent(featureName);
        }

        /// <summary>
        /// Tracks an integer value.
        /// </summary>
        /// <param name="featureName">The name of the value to track.</param>
        /// <param name="value">The integer value to track.</param>
        public void TrackFeatureValue(string featureName, long value)
        {
            this.client.TrackMetric(featureName, value);
        }

        /// <summary>
        /// Tracks the duration of a call.
        /// </summary>
        /// <param name="name">The name of the call.</param>
        /// <param name="startTime">The time when the call started.</param>
        /// <param name="duration">The duration of the call.</param>
        /// <param name="responseCode">A string, such as "OK" that indicates the result of the call.</param>
        /// <param name="success">A value indicating whether the call was successful.</param>
        public void TrackRequest(string name, DateTimeOffset startTime, TimeSpan duration, string responseCode, bool success)
        {
            this.client.TrackRequest(name, startTime, duration, responseCode, success);
        }

        /// <summary>
        /// Flushes the telemetry that has not been sent yet.
        /// </summary>
        public void Dispose()
        {
            // Dispose only flushes the buffered telemetry so it is sent before shutdown; the
            // client itself is not disposed.
            this.client.Flush();
        }
    }
}
