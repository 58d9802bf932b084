/*
 * JSON shape of an iOS point, with x and y read as floats.
 */
namespace Dalrilor.Automation.Frank
{
    using Newtonsoft.Json;

    internal class CGPoint
    {
        [JsonProperty(PropertyName = "x")]
        public float X { get; set; }

        [JsonProperty(PropertyName = "y")]
        public float Y { get; set; }
    }
}
