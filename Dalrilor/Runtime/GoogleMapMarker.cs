using Newtonsoft.Json;
using Dalrilor.Common;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Represents a <b>GoogleMaps.Marker</b> object.
    /// </summary>
    public class GoogleMapMarker
    {
        /// <summary>
        /// Gets or sets the opacity of the marker, between 0.0 and 1.0.
        /// </summary>
        [JsonProperty("alpha")]
        public double Alpha { get; set; }

        /// <summary>
        /// Gets or sets an identifier for the marker object.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the position of the marker.
        /// </summary>
        [JsonProperty("position")]
        public GeoLocation Position { get; set; }

        /// <summary>
        /// Gets or sets the angle of the marker. Default is 0 (degrees, clockwise).
        /// </summary>
        [JsonProperty("rotation")]
        public double Rotation { get; set; }

        /// <summary>
        /// Gets or sets the snippet that will be displayed in an info window when users tap on the marker.
        /// </summary>
        [JsonProperty("snippet")]
        public string Snippet { get; set; }

        /// <summary>
        /// Gets or sets an object on the marker.
        /// </summary>
        [JsonProperty("tag")]
        public object Tag { get; set; }

        /// <summary>
        /// Gets or sets the title of the marker.
        /// </summary>
        [JsonProperty("title")]
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the level of a marker as ordered on a z-axis. For two markers that overlap, the marker with a larger zIndex appear over the one with a smaller zIndex.
        /// </summary>
        [JsonProperty("zindex")]
        public double ZIndex { get; set; }

        /// <summary>
        /// Gets or sets a value which indicates whether this marker can be dragged to a new position by the user.
        /// https://developers.google.com/android/reference/com/google/android/gms/maps/model/MarkerOptions
        /// </summary>
        [JsonProperty("draggable")]
        public bool Draggable { get; set; }

        /// <summary>
        /// Gets or sets a value which indicates whether the marker should be drawn flat against the surface of the Earth (<c>true</c>), or whether it should automatically face the camera (<c>false</c>).
        /// https://developers.google.com/android/reference/com/google/android/gms/maps/model/MarkerOptions
        /// </summary>
        [JsonProperty("flat")]
        public bool Flat { get; set; }

        /// <summary>
        /// Determines whether the info window of this <see cref="GoogleMapMarker"/> is shown.
        /// </summary>
        [JsonProperty("infoWindowShown")]
        public bool InfoWindowShown { get; set; }

        /// <summary>
        /// Gets or sets a value which indicates whether the marker is visible.
        /// </summary>
        [JsonProperty("visible")]
        public bool Visible { get; set; }
    }
}
