using Newtonsoft.Json;

namespace Dalrilor.Automation.WebKit
{
    /// <summary>
    /// Describes the WebKit debugging server, as it answers at <c>json/version</c>.
    /// </summary>
    public class WebKitDebuggerVersion
    {
        /// <summary>
        /// Gets or sets the name and version of the browser.
        /// </summary>
        [JsonProperty("Browser")]
        public string Browser { get; set; }

        /// <summary>
        /// Gets or sets the version of the debugging protocol.
        /// </summary>
        [JsonProperty("Protocol-Version")]
        public string ProtocolVersion { get; set; }

        /// <summary>
        /// Gets or sets the user agent of the browser.
        /// </summary>
        [JsonProperty("User-Agent")]
        public string UserAgent { get; set; }

        /// <summary>
        /// Gets or sets the version of the WebKit engine.
        /// </summary>
        [JsonProperty("WebKit-Version")]
        public string WebKitVersion { get; set; }
    }
}
