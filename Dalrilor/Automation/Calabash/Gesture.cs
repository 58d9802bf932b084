/*
 * Holds one gesture for JSON: a query string naming the target and a list of touches, which starts
 * empty.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Dalrilor.Automation.Calabash
{
    internal class Gesture
    {
        public Gesture()
        {
            this.Touches = new List<Touch>();
        }

        [JsonProperty("query_string")]
        public string Query { get; set; }

        [JsonProperty("touches")]
        public IList<Touch> Touches { get; set; }
    }
}
