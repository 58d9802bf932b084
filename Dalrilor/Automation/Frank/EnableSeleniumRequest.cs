/*
 * Request that sends a selector engine name and a query under the JSON keys selector_engine and
 * query.
 */
namespace Dalrilor.Automation.Frank
{
    using Dalrilor.Automation.Calabash;
    using Newtonsoft.Json;

    internal class EnableSeleniumRequest : FranklyRequest
    {
        public EnableSeleniumRequest()
        {
            // Gives this request its own URL prefix in place of the inherited setting.
            this.UrlPrefix = "qmselenium";
        }

        [JsonProperty("selector_engine")]
        public string SelectorEngine { get; set; }

        [JsonProperty("query")]
        public string Query { get; set; }
    }
}
