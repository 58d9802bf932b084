using Newtonsoft.Json;
using System.Collections.Generic;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    /// <summary>
    /// Device list response. Its Devices feed the provisioning profile updates in
    /// DeveloperProfilePackageManager.
    /// </summary>
    internal class DeviceList : DeveloperCenterJsonResponse
    {
        [JsonProperty("devices")]
        public IEnumerable<Device> Devices
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the number of remaining device slots which can be added.
        /// </summary>
        [JsonProperty("deviceBenefits")]
        public IEnumerable<DeviceBenefit> DeviceBenifits
        {
            get;
            set;
        }
    }
}
