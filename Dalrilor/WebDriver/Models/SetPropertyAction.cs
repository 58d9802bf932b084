/*
 * Sets a named property on an element to any JSON value. ActionName always returns SetProperty and
 * has no setter, so it is written to JSON but never read back.
 */
using Newtonsoft.Json;

namespace Dalrilor.WebDriver.Models
{
    public class SetPropertyAction : IAction
    {
        [JsonProperty("actionName")]
        public ActionName ActionName => new ActionName("SetProperty");

        [JsonProperty("element")]
        public SourceElement Element { get; set; }

        [JsonProperty("propertyValue")]
        public object PropertyValue { get; set; }

        [JsonProperty("propertyName")]
        public string PropertyName { get; set; }
    }
}
