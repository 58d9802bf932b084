/*
 * Data carrier that Newtonsoft.Json fills from a method-call fault, mapping the JSON keys error,
 * methodName, receiverString and receiverClass to string properties.
 */
namespace Dalrilor.Automation.Calabash
{
    using Newtonsoft.Json;

    public class CalabashMethodFault
    {
        [JsonProperty("error")]
        public string Error { get; set; }

        [JsonProperty("methodName")]
        public string MethodName { get; set; }

        [JsonProperty("receiverString")]
        public string ReceiverString { get; set; }

        [JsonProperty("receiverClass")]
        public string ReceiverClass { get; set; }
    }
}
