namespace Dalrilor.WebDriver.Models
{
    using System;
    using Dalrilor.Primitives;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// The object model of a device, as reported with a session.
    /// </summary>
    public class Device
    {
        [JsonProperty("providerId")]
        public Guid ProviderId { get; set; }

        [JsonProperty("uniqueId")]
        public string UniqueId { get; set; }

        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("manufacturer")]
        public string Manufacturer { get; set; }

        [JsonProperty("model")]
        public string Model { get; set; }

        [JsonProperty("type")]
        [JsonConverter(typeof(StringEnumConverter))]
        public DeviceType Type { get; set; }

        [JsonProperty("state")]
        [JsonConverter(typeof(StringEnumConverter))]
        public DeviceState State { get; set; }

        [JsonProperty("configuration")]
        public DeviceConfiguration Configuration { get; set; }

        /// <summary>
        /// Copies the properties of a device into a new object model.
        /// </summary>
        /// <param name="device">
        /// The device to copy, or <see langword="null"/>.
        /// </param>
        /// <returns>
        /// The object model, or <see langword="null"/> when <paramref name="device"/> is <see langword="null"/>.
        /// </returns>
        public static Device CopyFrom(IDevice device)
        {
            if (device == null)
            {
                return null;
            }

            return new Device()
            {
                ProviderId = device.ProviderId,
                UniqueId = device.UniqueId,
                SerialNumber = device.SerialNumber,
                Name = device.Name,
                Manufacturer = device.Manufacturer,
                Model = device.Model,
                Type = device.Type,
                State = device.State,
                Configuration = device.Configuration,
            };
        }
    }
}
