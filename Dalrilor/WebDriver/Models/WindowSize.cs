using Newtonsoft.Json;

namespace Dalrilor.WebDriver.Models
{
    /// <summary>
    /// Describes a window definition, including its size and position.
    /// </summary>
    public class WindowSize
    {
        /// <summary>
        /// Gets or sets the width value of a window definition.
        /// </summary>
        [JsonProperty("width")]
        public int Width { get; set; }

        /// <summary>
        /// Gets or sets the height value of a window definition.
        /// </summary>
        [JsonProperty("height")]
        public int Height { get; set; }

        /// <summary>
        /// Gets or sets the x-coordinate value of a window definition.
        /// </summary>
        [JsonProperty("x")]
        public int X { get; set; }

        /// <summary>
        /// Gets or sets the y-coordinate value of a window definition.
        /// </summary>
        [JsonProperty("y")]
        public int Y { get; set; }
    }
}
