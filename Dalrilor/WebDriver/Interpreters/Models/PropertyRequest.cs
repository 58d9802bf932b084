namespace Dalrilor.WebDriver.Interpreters.Models
{
    using Newtonsoft.Json;

    /// <summary>
    /// Describes an execute property request.
    /// </summary>
    public class PropertyRequest
    {
        /// <summary>
        /// Gets or sets the name of the property to set.
        /// </summary>
        [JsonProperty("propertyName")]
        public string PropertyName { get; set; }

        /// <summary>
        /// Gets or sets the value of the property to set.
        /// </summary>
        [JsonProperty("propertyValue")]
        public object PropertyValue { get; set; }
    }
}
