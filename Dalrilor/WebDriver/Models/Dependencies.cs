/*
 * Records, as JSON, whether the LibMobileDevice dependency is installed and a list of installed
 * developer disk strings.
 */
namespace Dalrilor.WebDriver.Models
{
    using Newtonsoft.Json;
    using System.Collections.Generic;

    public class Dependencies
    {
        [JsonProperty("libMobileDeviceInstalled")]
        public bool LibMobileDeviceInstalled { get; set; }

        [JsonProperty("installedDeveloperDisks")]
        public IEnumerable<string> InstalledDeveloperDisks { get; set; }
    }
}
