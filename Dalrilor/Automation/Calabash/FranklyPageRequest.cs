/*
 * Adds a from/to result range to a request so large result sets can be fetched page by page.
 */
using Newtonsoft.Json;

namespace Dalrilor.Automation.Calabash
{
    internal class FranklyPageRequest : FranklyRequest
    {
        /// <summary>
        /// Both values are non-nullable ints, so Ignore never leaves them out; they are always
        /// written to the JSON.
        /// </summary>
        [JsonProperty("from", NullValueHandling = NullValueHandling.Ignore)]
        public int From
        {
            get;
            set;
        }

        [JsonProperty("to", NullValueHandling = NullValueHandling.Ignore)]
        public int To
        {
            get;
            // A request that does not set a range sends from 0 to int.MaxValue.
            set;
        } = int.MaxValue;
    }
}
