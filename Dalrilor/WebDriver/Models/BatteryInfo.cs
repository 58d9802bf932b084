namespace Dalrilor.WebDriver.Models
{
    using Newtonsoft.Json;
    using Dalrilor.Runtime;
    using System;

    /// <summary>
    /// Serialisable battery state returned by the server, built from an IBatteryInformation by
    /// CopyFrom.
    /// </summary>
    public class BatteryInfo : IBatteryInformation
    {
        /// <summary>
        /// Gets or sets the battery level, as a percentage.
        /// </summary>
        [JsonProperty("chargeLevel")]
        public int ChargeLevel { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the battery is charging.
        /// </summary>
        [JsonProperty("charging")]
        public bool Charging { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether an external power supply is connected.
        /// </summary>
        [JsonProperty("externalPower")]
        public bool ExternalPower { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the battery is present.
        /// </summary>
        [JsonProperty("present")]
        public bool Present { get; set; }

        /// <summary>
        /// Takes a snapshot: values are read once, so later changes to b are not reflected. A null
        /// source throws instead of yielding an empty BatteryInfo.
        /// </summary>
        public static BatteryInfo CopyFrom(IBatteryInformation b)
        {
            if (b == null)
            {
                throw new ArgumentNullException(nameof(b));
            }

            return new BatteryInfo()
            {
                ChargeLevel = b.ChargeLevel,
                Charging = b.Charging,
                ExternalPower = b.ExternalPower,
                Present = b.Present
            };
        }
    }
}
