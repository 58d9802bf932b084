namespace Dalrilor.WebDriver.Models
{
    using Newtonsoft.Json;

    /// <summary>
    /// Provides information about the build of the server
    /// </summary>
    /// <remarks>
    /// https://w3c.github.io/webdriver/webdriver-spec.html#dfn-build-object
    /// </remarks>    
    public class Build
    {
        /// <summary>
        /// The build version (per semver)
        /// </summary>
        [JsonProperty("version")]
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the build fileversion Number.
        /// </summary>
        [JsonProperty("fileVersion")]
        public string FileVersion { get; set; }

        /// <summary>
        /// Gets or sets the build revision.
        /// </summary>
        [JsonProperty("revision")]
        public string Revision { get; set; }

        /// <summary>
        /// Gets or sets the build date/time.
        /// </summary>
        [JsonProperty("time")]
        public System.DateTime Time { get; set; }
    }
}
