using Newtonsoft.Json;

namespace Dalrilor.WebDriver.Models
{
    /// <summary>
    /// Describes the value, passed to the driver.POST(Touch/Click) method.
    /// </summary>
    public class ClickByCoordinateRequest
    {
        /// <summary>
        /// Gets or sets the x-coordinate to click on.
        /// </summary>
        [JsonProperty("x")]
        public int X { get; set; }

        /// <summary>
        /// Gets or sets the y-coordinate to click on.
        /// </summary>
        [JsonProperty("y")]
        public int Y { get; set; }
    }
}
