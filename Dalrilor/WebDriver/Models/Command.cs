namespace Dalrilor.WebDriver.Models
{
    using Newtonsoft.Json;
    using System.Collections.Generic;

    /// <summary>
    /// A command that can be issued to the test suite
    /// </summary>
    public class Command
    {
        /// <summary>
        /// Gets or sets the UI-friendly display name
        /// </summary>
        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the UI-friendly label
        /// </summary>
        [JsonProperty("label")]
        public string Label { get; set; }

        /// <summary>
        /// Gets or sets the command ID
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets a list of access parameters
        /// </summary>
        [JsonProperty("parameters")]
        public List<CommandParameter> Parameters { get; set; } = new List<CommandParameter>();

        /// <summary>
        /// Gets or sets a list of expression templates
        /// </summary>
        [JsonProperty("templates")]
        public List<CommandTemplate> Templates { get; set; } = new List<CommandTemplate>();
    }
}
