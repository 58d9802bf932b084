/*
 * Maps the JSON error body with message, error string, screenshot, class and stack frames; every
 * property is left out of serialized output when null.
 */
namespace Dalrilor.WebDriver.Models
{
    using Newtonsoft.Json;
    using System.Collections.ObjectModel;

    /// <summary>
    /// Describes an error returned by the device.
    /// </summary>
    public class Error
    {
        /// <summary>
        /// ErrorMessage maps to message and ErrorString to error; the C# names differ from the JSON
        /// keys.
        /// </summary>
        [JsonProperty("message", NullValueHandling = NullValueHandling.Ignore)]
        public string ErrorMessage { get; set; }

        [JsonProperty("error", NullValueHandling = NullValueHandling.Ignore)]
        public string ErrorString { get; set; }

        [JsonProperty("screen", NullValueHandling = NullValueHandling.Ignore)]
        public string Screenshot { get; set; }

        [JsonProperty("class", NullValueHandling = NullValueHandling.Ignore)]
        public string Class { get; set; }

        [JsonProperty("stackTrace", NullValueHandling = NullValueHandling.Ignore)]
        public Collection<StackFrame> StackTrace { get; set; }
    }
}
