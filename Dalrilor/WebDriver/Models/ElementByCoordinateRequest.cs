namespace Dalrilor.WebDriver.Models
{
    using Newtonsoft.Json;

    /// <summary>
    /// Represents a request to GetElementByCoordinate
    /// </summary>
    public class ElementByCoordinateRequest
    {
        /// <summary>
        /// A missing x or y in the JSON is read as 0.
        /// </summary>
        [JsonProperty("x")]
        public int X { get; set; }

        [JsonProperty("y")]
        public int Y { get; set; }
    }
}
