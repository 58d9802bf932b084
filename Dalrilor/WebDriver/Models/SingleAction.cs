/*
 * An action identified only by the name in its actionName field.
 */
using Newtonsoft.Json;

namespace Dalrilor.WebDriver.Models
{
    public class SingleAction : IAction
    {
        [JsonProperty("actionName")]
        public ActionName ActionName { get; set; }
    }
}
