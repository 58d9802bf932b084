namespace Dalrilor.WebDriver.Models
{
    using Newtonsoft.Json;
    using System;

    /// <summary>
    /// Represents an action that was or can be performed in the app under test
    /// </summary>
    /// <remarks>
    /// https://code.google.com/p/selenium/wiki/AndroidDriver#Recording_visual_actions
    /// </remarks>
    public class NewSessionAction : IAction
    {
        /// <summary>
        /// Always the shared NewSession instance. It is read-only, so deserializing cannot change
        /// it. The JSON names appId and appVersion differ from the property names.
        /// </summary>
        [JsonProperty("actionName")]
        public ActionName ActionName => ActionName.NewSession;

        /// <summary>
        /// Gets or sets the app ID.
        /// </summary>
        [JsonProperty("appId")]
        public string ApplicationId { get; set; }

        /// <summary>
        /// Gets or sets the app version.
        /// </summary>
        [JsonProperty("appVersion")]
        public string ApplicationVersion { get; set; }

        /// <summary>
        /// Gets or sets the device ID.
        /// </summary>
        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }
    }
}
