/*
 * Request under prefix "type_into_keyboard" whose JSON field text_to_type carries the text to
 * enter.
 */
using Newtonsoft.Json;

namespace Dalrilor.Automation.Calabash
{
    internal class KeyboardRequest : FranklyRequest
    {
        public KeyboardRequest()
        {
            this.UrlPrefix = "type_into_keyboard";
        }

        [JsonProperty("text_to_type")]
        public string TextToType { get; set; }
    }
}
