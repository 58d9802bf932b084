/*
 * JSON shape of an iOS rectangle, an origin point plus a size, read by Newtonsoft.Json.
 */
namespace Dalrilor.Automation.Frank
{
    using Newtonsoft.Json;

    /// <summary>
    /// Represents an iOS CGRect
    /// </summary>
    internal class CGRect
    {
        /// <summary>
        /// Maps the JSON key origin.
        /// </summary>
        [JsonProperty(PropertyName = "origin")]

        public CGPoint Origin { get; set; }

        [JsonProperty(PropertyName = "size")]
        public CGSize Size { get; set; }
    }
}
