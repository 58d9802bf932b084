/*
 * Maps one category object of a download from JSON. Id and SortOrder are integers, and ToString
 * gives the Name so categories print by name.
 */
using Newtonsoft.Json;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    internal class DownloadCategory
    {
        [JsonProperty("id")]
        public int Id
        {
            get;
            set;
        }

        [JsonProperty("name")]
        public string Name
        {
            get;
            set;
        }

        [JsonProperty("sortOrder")]
        public int SortOrder
        {
            get;
            set;
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
