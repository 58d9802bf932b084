/*
 * Carries the key strings to send, under the JSON key value.
 */
namespace Dalrilor.WebDriver.Models
{
    using Newtonsoft.Json;
    using System.Collections.Generic;

    public class KeysRequest
    {
        [JsonProperty("value")]
        public IEnumerable<string> Value { get; set; }
    }
}
