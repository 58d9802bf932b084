namespace Dalrilor.WebDriver.Models
{
    using Newtonsoft.Json;

    /// <summary>
    /// A command parameter
    /// </summary>
    public class CommandParameter
    {

        /// <summary>
        /// Gets or sets the UI-friendly display name
        /// </summary>
        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the parameter type
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the parameter ID
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

    }
}
