/*
 * Wraps the list of downloads returned in a Developer Center JSON response under the downloads
 * key.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    internal class ListDownloadsResponse : DeveloperCenterJsonResponse
    {
        [JsonProperty("downloads")]
        public IEnumerable<Download> Downloads { get; set; }
    }
}
