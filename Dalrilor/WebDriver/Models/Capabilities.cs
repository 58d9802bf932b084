namespace Dalrilor.WebDriver.Models
{
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// Represents the capabilities a client asks of a session: the device and app to run on, and
    /// how the session is started.
    /// </summary>
    public class Capabilities
    {
        /// <summary>
        /// Gets or sets the unique ID of the device on which to run the session.
        /// </summary>
        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }

        /// <summary>
        /// Gets or sets the ID of the device provider of the device. When not set, the device is
        /// looked up by its unique ID across all providers.
        /// </summary>
        [JsonProperty("providerId")]
        public Guid? ProviderId { get; set; }

        /// <summary>
        /// Gets or sets the ID of the app to run.
        /// </summary>
        [JsonProperty("appId")]
        public string AppId { get; set; }

        /// <summary>
        /// Gets or sets the version of the app to run.
        /// </summary>
        [JsonProperty("appVersion")]
        public string AppVersion { get; set; }

        /// <summary>
        /// Gets or sets the type of application (native app, web app, device) to run.
        /// </summary>
        [JsonProperty("applicationType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public ApplicationType ApplicationType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a running session with compatible capabilities
        /// is returned instead of creating a new one.
        /// </summary>
        [JsonProperty("reuseExistingSession")]
        public bool ReuseExistingSession { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the request to create the session only returns
        /// once the session has started.
        /// </summary>
        [JsonProperty("waitForReady")]
        public bool WaitForReady { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the session takes screenshots.
        /// </summary>
        [JsonProperty("takesScreenshot")]
        public bool TakesScreenshot { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the application data is cleared before the
        /// application is launched.
        /// </summary>
        [JsonProperty("clearApplicationSettings")]
        public bool ClearApplicationSettings { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the application is restarted when it is
        /// already running.
        /// </summary>
        [JsonProperty("restartApplication")]
        public bool RestartApplication { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the application is reinstalled before it is
        /// launched.
        /// </summary>
        [JsonProperty("reinstallApplication")]
        public bool ReinstallApplication { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether recording starts before the application is
        /// launched.
        /// </summary>
        [JsonProperty("recordingPrestart")]
        public bool RecordingPrestart { get; set; }

        /// <summary>
        /// Gets or sets the provisioning profile preferred for signing the app (iOS).
        /// </summary>
        [JsonProperty("preferredAppProvisioningProfileId")]
        public Guid PreferredAppProvisioningProfileId { get; set; }

        /// <summary>
        /// Gets or sets the thumbprint of the certificate preferred for signing the app (iOS).
        /// </summary>
        [JsonProperty("preferredAppCertificateThumbprint")]
        public string PreferredAppCertificateThumbprint { get; set; }

        /// <summary>
        /// Gets or sets the provisioning profile preferred for signing the device agent (iOS).
        /// </summary>
        [JsonProperty("preferredAgentProvisioningProfileId")]
        public Guid PreferredAgentProvisioningProfileId { get; set; }

        /// <summary>
        /// Gets or sets the thumbprint of the certificate preferred for signing the device agent (iOS).
        /// </summary>
        [JsonProperty("preferredAgentCertificateThumbprint")]
        public string PreferredAgentCertificateThumbprint { get; set; }

        /// <summary>
        /// Determines whether a session started with these capabilities can serve a request for
        /// other capabilities: the same device, provider, app, app version and application type.
        /// </summary>
        /// <param name="other">
        /// The capabilities that are requested.
        /// </param>
        /// <returns>
        /// <see langword="true"/> if the capabilities are compatible.
        /// </returns>
        public bool AreCompatible(Capabilities other)
        {
            return other != null
                && this.DeviceId == other.DeviceId
                && (this.ProviderId ?? Guid.Empty) == (other.ProviderId ?? Guid.Empty)
                && this.AppId == other.AppId
                && this.AppVersion == other.AppVersion
                && this.ApplicationType == other.ApplicationType;
        }
    }
}
