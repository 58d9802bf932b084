/*
 * A JSON request body with a single url string, which is null when the field is missing.
 */
using Newtonsoft.Json;

namespace Dalrilor.WebDriver.Models
{
    public class UrlRequest
    {
        [JsonProperty("url")]
        public string Url { get; set; }
    }
}
