using Newtonsoft.Json;

namespace Dalrilor.Automation.WebKit
{
    /// <summary>
    /// Represents the X, Y coordinates of an element.
    /// </summary>
    internal class Point
    {
        /// <summary>
        /// Gets or sets the X position.
        /// </summary>
        [JsonProperty("x")]
        public double X { get; set; }

        /// <summary>
        /// Gets or sets the Y position.
        /// </summary>
        [JsonProperty("y")]
        public double Y { get; set; }
    }
}
