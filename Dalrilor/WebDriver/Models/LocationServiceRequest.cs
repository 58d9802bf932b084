namespace Dalrilor.WebDriver.Models
{
    using Newtonsoft.Json;
    using Dalrilor.Runtime;

    /// <summary>
    /// Contains a list of location services that should be enabled on the device.
    /// </summary>
    public class LocationServiceRequest
    {
        /// <summary>
        /// The JSON name uses an underscore, unlike the camelCase names elsewhere.
        /// </summary>
        [JsonProperty("location_services")]
        public LocationService[] EnabledLocationServices { get; set; }
    }
}
