namespace Dalrilor.WebDriver.Interpreters.Models
{
    using Newtonsoft.Json;

    /// <summary>
    /// Describes a rectangle response, which contains the <code>x,y</code>
    /// coordinates of the rectangle, and its size.
    /// </summary>
    public class RectResponse
    {
        /// <summary>
        /// Gets or sets the x-coordinate of the rectangle.
        /// </summary>
        [JsonProperty("x")]
        public int X { get; set; }

        /// <summary>
        /// Gets or sets the y-coordinate of the rectangle.
        /// </summary>
        [JsonProperty("y")]
        public int Y { get; set; }

        /// <summary>
        /// Gets or sets the width of the rectangle.
        /// </summary>
        [JsonProperty("width")]
        public int Width { get; set; }

        /// <summary>
        /// Gets or sets the height of the rectangle.
        /// </summary>
        [JsonProperty("height")]
        public int Height { get; set; }
    }
}
