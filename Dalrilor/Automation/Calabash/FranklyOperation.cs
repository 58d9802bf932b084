/*
 * One method call for the server to run on each matched view, serialized as method_name plus an
 * arguments list.
 */
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;

namespace Dalrilor.Automation.Calabash
{
    internal class FranklyOperation
    {
        public FranklyOperation()
        {
            // Starts with an empty list so callers can add arguments straight away.
            this.Arguments = new List<object>();
        }

        [JsonProperty("method_name")]
        public string MethodName { get; set; }

        [JsonProperty("arguments")]
        public IList Arguments { get; set; }
    }
}
