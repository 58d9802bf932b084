/*
 * An action applied to one element, with optional extra data as free-form values keyed by name.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Dalrilor.WebDriver.Models
{
    public class SingleElementAction : IAction
    {
        [JsonProperty("actionName")]
        public ActionName ActionName { get; set; }

        [JsonProperty("element")]
        public SourceElement Element { get; set; }

        [JsonProperty("actionData")]
        public Dictionary<string, object> ActionData { get; set; }
    }
}
