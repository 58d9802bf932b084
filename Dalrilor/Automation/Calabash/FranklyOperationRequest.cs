/*
 * Request that runs one operation on the views matched by a query, with an optional view and
 * selector engine.
 */
using Newtonsoft.Json;

namespace Dalrilor.Automation.Calabash
{
    internal class FranklyOperationRequest : FranklyPageRequest
    {
        public FranklyOperationRequest()
            : base()
        {
            // Created up front so callers can set Operation.MethodName and add arguments without
            // building the object first.
            this.Operation = new FranklyOperation();
        }

        /// <summary>
        /// Always serialized, even when null, unlike View and SelectorEngine, which are left out
        /// when null.
        /// </summary>
        [JsonProperty("query")]
        public string Query
        {
            get;
            set;
        }

        [JsonProperty("view", NullValueHandling = NullValueHandling.Ignore)]
        public string View
        {
            get;
            set;
        }

        [JsonProperty("operation")]
        public FranklyOperation Operation
        {
            get;
            set;
        }
        
        [JsonProperty("selector_engine", NullValueHandling = NullValueHandling.Ignore)]
        public string SelectorEngine
        {
            get;
            set;
        }
    }
}
