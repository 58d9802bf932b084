using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Dalrilor.Automation.Calabash
{
    /// <summary>
    /// Both orientation keys arrive as strings and are matched to enum members by name. A name with
    /// no matching member makes deserialization throw.
    /// </summary>
    internal class GetOrientationResponse : FranklyResponse
    {
        /// <summary>
        /// Gets the device orientation.
        /// </summary>
        [JsonProperty("detailed_orientation")]
        [JsonConverter(typeof(StringEnumConverter))]
        public FranklyDetailedOrientation DetailedOrientation { get; set; }

        /// <summary>
        /// Gets the device orientation.
        /// </summary>
        [JsonProperty("orientation")]
        [JsonConverter(typeof(StringEnumConverter))]
        public FranklyOrientation Orientation { get; set; }

        /// <summary>
        /// Parses a JSON representation of <see cref="GetOrientationResponse"/>.
        /// </summary>
        /// <param name="value">
        /// A JSON representation of <see cref="GetOrientationResponse"/>.
        /// </param>
        /// <returns>
        /// A <see cref="FranklyResponse"/>.
        /// </returns>
        public static new FranklyResponse FromJson(string value)
        {
            // 'new' hides the base FromJson. A call made through the FranklyResponse type binds
            // statically to the base version, not to this one.
            return JsonConvert.DeserializeObject<GetOrientationResponse>(value);
        }
    }
}
