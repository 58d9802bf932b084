using Newtonsoft.Json;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    /// <summary>
    /// Holds the App ID the portal created.
    /// </summary>
    internal class AddAppIdResponse : DeveloperCenterJsonResponse
    {
        [JsonProperty("appId")]
        public AppId AppId { get; set; }
    }
}
