using Newtonsoft.Json;

namespace Dalrilor.Common
{
    /// <summary>
    /// Stores a geographic location.
    /// </summary>
    public class GeoLocation
    {
        /// <summary>
        /// Gets or sets the latitude.
        /// </summary>
        [JsonProperty("latitude")]
        public double Latitude { get; set; }

        /// <summary>
        /// Gets or sets the longitude.
        /// </summary>
        [JsonProperty("longitude")]
        public double Longitude { get; set; }
    }
}
