/*
 * A JSON request body with three double angles named alpha, beta and gamma; any missing field
 * deserializes as 0.
 */
using Newtonsoft.Json;

namespace Dalrilor.WebDriver.Models
{
    public class SetDeviceOrientationRequest
    {
        [JsonProperty("alpha")]
        public double Alpha { get; set; }

        [JsonProperty("beta")]
        public double Beta { get; set; }

        [JsonProperty("gamma")]
        public double Gamma { get; set; }
    }
}
