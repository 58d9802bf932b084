/*
 * Extends SourceElement with the extra fields that both the UI Automator and XCUI wrappers fill,
 * under the JSON names set by the Newtonsoft JsonProperty attributes.
 */
using Newtonsoft.Json;
using Dalrilor.Runtime;
using Dalrilor.WebDriver.Models;

namespace Dalrilor.WebDriver.Interpreters.Interpreters
{
    internal class WebDriverAgentSourceElement : Dalrilor.WebDriver.Models.SourceElement
    {
        [JsonProperty("value")]
        public string Value { get; set; }

        /// <summary>
        /// Unlike the other keys here, this one is serialized in PascalCase as ContentDescription.
        /// </summary>
        [JsonProperty("ContentDescription")]
        public string ContentDescription { get; set; }

        [JsonProperty("enabled")]
        public bool Enabled { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("label")]
        public string Label { get; set; }

        [JsonProperty("nativeClass")]
        public string NativeClassName { get; set; }
    }
}
