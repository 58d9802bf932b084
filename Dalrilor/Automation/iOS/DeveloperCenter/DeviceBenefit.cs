/*
 * Holds one entry of a device-benefit list, read from JSON by Newtonsoft.Json. Each camel-case key
 * maps onto a typed property, and the class has no logic of its own.
 */
using Newtonsoft.Json;

namespace Dalrilor.Automation.iOS.DeveloperCenter
{
    internal class DeviceBenefit
    {
        [JsonProperty("benefitId")]
        public int BenefitId
        {
            get;
            set;
        }

        [JsonProperty("deviceClass")]
        public string DeviceClass
        {
            get;
            set;
        }

        [JsonProperty("maxQuantity")]
        public int MaxQuantity
        {
            get;
            set;
        }

        /// <summary>
        /// Deserialized as an int, so a missing key leaves it at zero, the same as MaxQuantity.
        /// </summary>
        [JsonProperty("availableQuantity")]
        public int AvailableQuantity
        {
            get;
            set;
        }

        [JsonProperty("platform")]
        public string Platform
        {
            get;
            set;
        }
    }
}
