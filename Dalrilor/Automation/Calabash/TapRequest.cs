/*
 * Request under prefix "qmtap" that carries integer x and y coordinates for a tap.
 */
using Newtonsoft.Json;

namespace Dalrilor.Automation.Calabash
{
    internal class TapRequest : FranklyRequest
    {
        public TapRequest()
        {
            this.UrlPrefix = "qmtap";
        }

        [JsonProperty("x")]
        public int X { get; set; }

        [JsonProperty("y")]
        public int Y { get; set; }
    }
}
