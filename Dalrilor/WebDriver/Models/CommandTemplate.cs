namespace Dalrilor.WebDriver.Models
{
    using Newtonsoft.Json;

    /// <summary>
    /// A command template that can be used to issue a command
    /// </summary>
    public class CommandTemplate
    {
        /// <summary>
        /// Gets or sets the expression language
        /// </summary>
        [JsonProperty("language")]
        public string Language { get; set; }

        /// <summary>
        /// Gets or sets the expression, split according to the expression language.
        /// </summary>
        [JsonProperty("expression")]
        public string[] Expression { get; set; }
    }
}
