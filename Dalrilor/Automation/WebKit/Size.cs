using Newtonsoft.Json;

namespace Dalrilor.Automation.WebKit
{
    /// <summary>
    /// Represents the width and height of a <see cref="SeleniumElement"/>
    /// </summary>
    internal class Size
    {
        /// <summary>
        /// Gets or sets the width of the element.
        /// </summary>
        [JsonProperty("width")]
        public double Width { get; set; }

        /// <summary>
        /// Gets or sets the height of the element.
        /// </summary>
        [JsonProperty("height")]
        public double Height { get; set; }
    }
}
