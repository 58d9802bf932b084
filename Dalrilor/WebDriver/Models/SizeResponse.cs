using Newtonsoft.Json;

namespace Dalrilor.WebDriver.Models
{
    /// <summary>
    /// Describes a response containing the size of something
    /// </summary>
    public class SizeResponse
    {
        /// <summary>
        /// Gets or sets the width of a UI element.
        /// </summary>
        [JsonProperty("width")]
        public int Width { get; set; }

        /// <summary>
        /// Gets or sets the height of a UI element.
        /// </summary>
        [JsonProperty("height")]
        public int Height { get; set; }
        
    }
}
