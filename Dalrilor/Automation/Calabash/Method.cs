/*
 * Pairs a method name with its argument list, serialised as method_name and arguments inside
 * operation payloads.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Dalrilor.Automation.Calabash
{
    internal class Method
    {
        [JsonProperty("method_name")]
        public string Name { get; set; }

        [JsonProperty("arguments")]
        public IList<object> Arguments { get; set; }
    }
}
