/*
 * Describes a device model for JSON exchange: its name, hardware details, form factor, physical
 * size, display and release date, keyed by Id.
 */
namespace Dalrilor.WebDriver.Models
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using System;

    public class DeviceModel
    {
        [JsonProperty("friendlyName")]
        public string FriendlyName { get; set; }

        [JsonProperty("processor")]
        public string Processor { get; set; }

        [JsonProperty("memory")]
        public string Memory { get; set; }

        /// <summary>
        /// StringEnumConverter writes the enum member name rather than its number, and reads names
        /// back.
        /// </summary>
        [JsonProperty("formFactor")]
        [JsonConverter(typeof(StringEnumConverter))]
        public FormFactor FormFactor { get; set; }

        [JsonProperty("dimensions")]
        public Dimensions Dimensions { get; set; }

        [JsonProperty("display")]
        public Display Display { get; set; }

        [JsonProperty("released")]
        public DateTime Released { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Returns FriendlyName, so null when it is unset.
        /// </summary>
        public override string ToString()
        {
            return this.FriendlyName;
        }
    }
}
