/*
 * Page request under prefix "qmspy" whose JSON holds a selector engine, a view and an operations
 * collection; the collection starts empty and is replaced only inside the class, and replies parse
 * as SpyResponse.
 */
using Newtonsoft.Json;
using System.Collections.ObjectModel;

namespace Dalrilor.Automation.Calabash
{
    internal class SpyRequest : FranklyPageRequest
    {
        public SpyRequest()
        {
            this.ResponseType = typeof(SpyResponse);
            this.Operations = new Collection<FranklyOperation>();

            this.UrlPrefix = "qmspy";
        }

        [JsonProperty("selector_engine")]
        public string SelectorEngine { get; set; }

        [JsonProperty("view")]
        public string View { get; set; }

        [JsonProperty("operations")]
        public Collection<FranklyOperation> Operations { get; private set; }
    }
}
