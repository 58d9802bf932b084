using Newtonsoft.Json;

namespace Dalrilor.WebDriver.Models
{
    /// <summary>
    /// Describes a response containing the location of something
    /// </summary>
    public class LocationResponse
    {
        /// <summary>
        /// Gets or sets the x-coordinate of a UI element.
        /// </summary>
        [JsonProperty("x")]
        public int X { get; set; }

        /// <summary>
        /// Gets or sets the y-coordinate of a UI element.
        /// </summary>
        [JsonProperty("y")]
        public int Y { get; set; }
    }
}
