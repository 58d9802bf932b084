/*
 * Pairs a validation key with its user-facing message, read from the validationKey and
 * validationUserMessage JSON fields.
 */
using Newtonsoft.Json;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    internal class ValidationMessage
    {
        [JsonProperty("validationKey")]
        public string ValidationKey { get; set; }

        [JsonProperty("validationUserMessage")]
        public string ValidationUserMessage { get; set; }
    }
}
