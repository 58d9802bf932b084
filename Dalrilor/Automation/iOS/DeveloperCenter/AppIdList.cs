using Newtonsoft.Json;
using System.Collections.Generic;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    /// <summary>
    /// Response listing a team's App IDs.
    /// </summary>
    internal class AppIdList : DeveloperCenterJsonResponse
    {
        [JsonProperty("appIds")]
        public IEnumerable<AppId> AppIds { get; set; }
    }
}
