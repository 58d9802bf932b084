/*
 * Response holding the application's width and height, parsed from JSON.
 */
using Newtonsoft.Json;

namespace Dalrilor.Automation.Calabash
{
    internal class ApplicationInfoResponse : FranklyResponse
    {
        [JsonProperty("width")]
        public double Width { get; set; }

        [JsonProperty("height")]
        public double Height { get; set; }

        /// <summary>
        /// Hides the base static FromJson with new, so this version runs only when callers name
        /// this type; the result is returned as the base type.
        /// </summary>
        public new static FranklyResponse FromJson(string value)
        {
            return JsonConvert.DeserializeObject<ApplicationInfoResponse>(value);
        }
    }
}
