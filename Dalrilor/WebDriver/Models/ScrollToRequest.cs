using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Dalrilor.Runtime;

namespace Dalrilor.WebDriver.Models
{
    /// <summary>
    /// Describes the value, passed to the driver.ScrollTo POST method.
    /// </summary>
    public class ScrollToRequest
    {
        /// <summary>
        /// Gets or sets the strategy to use when selecting a widget.
        /// </summary>
        [JsonProperty("using")]
        [JsonConverter(typeof(StringEnumConverter))]
        public LocatorStrategy Using { get; set; }

        /// <summary>
        /// Gets or sets the value specific to the strategy.
        /// </summary>
        [JsonProperty("value")]
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets the scroll direction.
        /// </summary>
        [JsonProperty("direction")]
        [JsonConverter(typeof(StringEnumConverter))]
        public Direction Direction { get; set; }

        /// <summary>
        /// Gets or sets the maximum amount of time to scroll.
        /// </summary>
        [JsonProperty("scrollTimeout")]
        public int ScrollTimeout { get; set; }
    }
}
