/*
 * Deserialises information about an element inside a web view: id, text content, node name and
 * type, class, HTML and its rectangle, each of which may be null in the JSON.
 */
namespace Dalrilor.Automation.Calabash
{
    using Newtonsoft.Json;

    internal class WebWidgetInformation
    {
        internal WebWidgetInformation()
        {
        }

        [JsonProperty("id", Required = Required.AllowNull)]
        public string Id { get; set; }

        [JsonProperty("textContent", Required = Required.AllowNull)]
        public string TextContent { get; set; }

        [JsonProperty("nodeName", Required = Required.AllowNull)]
        public string NodeName { get; set; }

        [JsonProperty("class", Required = Required.AllowNull)]
        public string Class { get; set; }

        [JsonProperty("html", Required = Required.AllowNull)]
        public string Html { get; set; }

        [JsonProperty("nodeType", Required = Required.AllowNull)]
        public string NodeType { get; set; }

        [JsonProperty("rect", Required = Required.AllowNull)]
        public WidgetRectangle Rectangle { get; set; }

        /// <summary>
        /// Unlike the other fields, webView is Required.Always, so Json.NET throws during
        /// deserialisation when it is missing or null.
        /// </summary>
        [JsonProperty("webView", Required = Required.Always)]
        public string WebView { get; set; }
    }
}
