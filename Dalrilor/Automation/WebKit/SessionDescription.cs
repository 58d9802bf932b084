using Newtonsoft.Json;

namespace Dalrilor.Automation.WebKit
{
    /// <summary>
    /// Contains additional information about a <see cref="WebKitSession"/>.
    /// </summary>
    internal class SessionDescription
    {
        /// <summary>
        /// Gets or sets a value indicating whether the current <see cref="WebKitSession"/> is attached.
        /// </summary>
        [JsonProperty("attached")]
        public bool? Attached { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the current <see cref="WebKitSession"/> is empty.
        /// </summary>
        [JsonProperty("empty")]
        public bool? Empty { get; set; }

        /// <summary>
        /// Gets or sets the width of the <see cref="WebKitSession"/> on the screen.
        /// </summary>
        [JsonProperty("width")]
        public int? Width { get; set; }

        /// <summary>
        /// Gets or sets the height of the <see cref="WebKitSession"/> on the screen.
        /// </summary>
        [JsonProperty("height")]
        public int? Height { get; set; }

        /// <summary>
        /// Gets or sets the location of the <see cref="WebKitSession"/> on the screen.
        /// </summary>
        [JsonProperty("screenX")]
        public int? ScreenX { get; set; }

        /// <summary>
        /// Gets or sets the location of the <see cref="WebKitSession"/> on the screen.
        /// </summary>
        [JsonProperty("screenY")]
        public int? ScreenY { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the <see cref="WebKitSession"/> is visible to the user.
        /// </summary>
        [JsonProperty("visible")]
        public bool? Visible { get; set; }
    }
}
