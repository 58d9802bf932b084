using Newtonsoft.Json;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    /// <summary>
    /// An App ID of a team. Provisioning profiles refer to it by <see cref="AppIdId"/>.
    /// </summary>
    internal class AppId
    {
        /// <summary>
        /// Gets or sets the portal ID of the App ID.
        /// </summary>
        [JsonProperty("appIdId")]
        public string AppIdId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the App ID matches every bundle identifier of the team.
        /// </summary>
        [JsonProperty("isWildCard")]
        public bool IsWildCard { get; set; }
    }
}
