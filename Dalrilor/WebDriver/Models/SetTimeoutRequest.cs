using Newtonsoft.Json;

namespace Dalrilor.WebDriver.Models
{
    /// <summary>
    /// Describes the value, passed to the driver.timeout POST method.
    /// </summary>
    public class SetTimeoutRequest
    {
        /// <summary>
        /// Gets or sets the default value for a script's timeout.
        /// </summary>
        [JsonProperty("script")]
        public int? Script { get; set; }

        /// <summary>
        /// Gets or sets the default value for a page's load timeout.
        /// </summary>
        [JsonProperty("pageLoad")]
        public int? PageLoad { get; set; }

        /// <summary>
        /// Gets or sets the default value for the amount of time to implicitly wait for
        /// an element before search ends.
        /// </summary>
        [JsonProperty("implicit")]
        public int? Implicit { get; set; }

        /// <summary>
        /// Unlike the other fields, type and ms have no summary and are read alongside the per-kind
        /// timeouts.
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Nullable, so a request without "ms" leaves this as null instead of 0.
        /// </summary>
        [JsonProperty("ms")]
        public double? Milliseconds { get; set; }
    }
}
