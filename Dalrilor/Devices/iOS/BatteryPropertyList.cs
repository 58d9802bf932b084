using Dalrilor.iOS.Apps;

namespace Dalrilor.Devices.iOS
{
    /// <summary>
    /// Represents battery information about an iOS device.
    /// </summary>
    internal class BatteryPropertyList : PropertyList
    {
        /// <summary>
        /// Initialize a new instance of the <see cref="BatteryPropertyList"/> class,
        /// </summary>
        /// <param name="xml">
        /// XML source text to be parsed.
        /// </param>
        public BatteryPropertyList(string xml)
            : base(xml)
        {
        }

        /// <summary>
        /// The battery current capcity.
        /// </summary>
        public int BatteryCurrentCapacity => this.GetInt16("BatteryCurrentCapacity");

        /// <summary>
        /// Gets a value indicating whether the battery is charging.
        /// </summary>
        public bool BatteryIsCharging => this.GetBoolean("BatteryIsCharging");

        /// <summary>
        /// Gets a value indicating whether the battery can be charged externally.
        /// </summary>
        public bool ExternalChargeCapable => this.GetBoolean("ExternalChargeCapable");

        /// <summary>
        /// Gets a value indicating whether the battery is connected externally.
        /// </summary>
        public bool ExternalConnected => this.GetBoolean("ExternalConnected");

        /// <summary>
        /// Gets a value indicating whether the battery is fully charged.
        /// </summary>
        public bool FullyCharged => this.GetBoolean("FullyCharged");

        /// <summary>
        /// Gets a value indicating whether the battery supports gas gauging.
        /// </summary>
        public bool GasGaugeCapability => this.GetBoolean("GasGaugeCapability");

        /// <summary>
        /// Gets a value indicating whether the device has any battery.
        /// </summary>
        public bool HasBattery => this.GetBoolean("HasBattery");
    }
}
