/*
 * Builds a request with URL prefix "gesture" whose JSON carries a list of gestures, which starts
 * empty, and a query timeout that defaults to 5.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Dalrilor.Automation.Calabash
{
    internal class GestureRequest : FranklyRequest
    {
        public GestureRequest()
        {
            this.UrlPrefix = "gesture";
            this.Gestures = new List<Gesture>();

            this.QueryTimeout = 5f;
        }

        /// <summary>
        /// Gets or sets the query timeout.
        /// </summary>
        [JsonProperty("query_timeout")]
        public float QueryTimeout { get; set; }

        [JsonProperty("gestures")]
        public IList<Gesture> Gestures { get; set; }
    }
}
