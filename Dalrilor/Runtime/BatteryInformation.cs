namespace Dalrilor.Runtime
{
    /// <summary>
    /// Contains information about a native device battery.
    /// </summary>
    public class BatteryInformation : IBatteryInformation
    {
        /// <summary>
        /// Gets or sets the battery charge level (0-100).
        /// </summary>
        public int ChargeLevel { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the battery is charging.
        /// </summary>
        public bool Charging { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the device is connected to an external power source (charger, USB).
        /// </summary>
        public bool ExternalPower { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a battery is present.
        /// </summary>
        public bool Present { get; set; }
    }
}
