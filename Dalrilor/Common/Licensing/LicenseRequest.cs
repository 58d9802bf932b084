using Newtonsoft.Json;

namespace Dalrilor.Common.Licensing
{
    /// <summary>
    /// A request to the licence server for a licence for this machine.
    /// </summary>
    public class LicenseRequest
    {
        /// <summary>
        /// Gets or sets the identifier of the machine the licence is requested for.
        /// </summary>
        [JsonProperty("machineId")]
        public string MachineId { get; set; }
    }
}
