using Newtonsoft.Json;

namespace Dalrilor.Automation.WebKit
{
    /// <summary>
    /// Describes an error that occurred in a Selenium WebDriver call.
    /// </summary>
    internal class SeleniumError
    {
        /// <summary>
        /// Gets or sets the message associated with the error.
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets a screenshot of the error.
        /// </summary>
        [JsonProperty("screen")]
        public string Screen { get; set; }

        /// <summary>
        /// Gets or sets the type of error.
        /// </summary>
        [JsonProperty("class")]
        public string Class { get; set; }
    }
}
