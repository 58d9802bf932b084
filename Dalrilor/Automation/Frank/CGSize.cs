/*
 * JSON shape of an iOS size, width and height as floats, used inside the rectangle type.
 */
namespace Dalrilor.Automation.Frank
{
    using Newtonsoft.Json;

    /// <summary>
    /// Represents an iOS CGSize
    /// </summary>
    internal class CGSize
    {
        [JsonProperty(PropertyName = "width")]
        public float Width { get; set; }

        [JsonProperty(PropertyName = "height")]
        public float Height { get; set; }
    }
}
