namespace Dalrilor.WebDriver.Models
{
    using Newtonsoft.Json;

    /// <summary>
    /// Represents a request to create a session
    /// </summary>
    public class CreateSessionRequest
    {
        /// <summary>
        /// Gets the desired behaviors / capabilities of the session.
        /// </summary>
        [JsonProperty("desiredCapabilities")]
        public Capabilities DesiredCapabilities { get; set; }

        /// <summary>
        /// Gets the required behaviors / capabilities of the session.
        /// </summary>
        [JsonProperty("requiredCapabilities")]
        public Capabilities RequiredCapabilities { get; set; }
    }
}
