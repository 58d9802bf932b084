/*
 * A JSON request body for a reload; ignoreCache stays false when the field is absent.
 */
using Newtonsoft.Json;

namespace Dalrilor.WebDriver.Models
{
    public class ReloadRequest
    {
        [JsonProperty("ignoreCache")]
        public bool IgnoreCache { get; set; }
    }
}
