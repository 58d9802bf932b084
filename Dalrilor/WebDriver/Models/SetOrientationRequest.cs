/*
 * A JSON request body naming a screen orientation; the converter writes the enum as its member
 * name instead of a number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Dalrilor.WebDriver.Models
{
    public class SetOrientationRequest
    {
        [JsonProperty("orientation")]
        [JsonConverter(typeof(StringEnumConverter))]
        public ScreenOrientation Orientation { get; set; }
    }
}
