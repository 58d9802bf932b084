/*
 * Reads disk-usage figures from an XML property list, exposing each one as a 64-bit value looked
 * up through the PropertyList base class.
 */
using Dalrilor.iOS.Apps;

namespace Dalrilor.Devices.iOS
{
    internal class DiskUsagePropertyList : PropertyList
    {
        public DiskUsagePropertyList(string xml)
            : base(xml)
        {
        }

        /// <summary>
        /// Each getter looks up the key produced by nameof, so renaming a property also changes the
        /// key it reads; GetInt64 is called again on every access.
        /// </summary>
        public long AmountDataAvailable { get => this.GetInt64(nameof(AmountDataAvailable)); }

        public long AmountDataReserved { get => this.GetInt64(nameof(AmountDataReserved)); }

        public long TotalDataAvailable { get => this.GetInt64(nameof(TotalDataAvailable)); }

        public long TotalDataCapacity { get => this.GetInt64(nameof(TotalDataCapacity)); }

        public long TotalDiskCapacity { get => this.GetInt64(nameof(TotalDiskCapacity)); }

        public long TotalSystemAvailable { get => this.GetInt64(nameof(TotalSystemAvailable)); }

        public long TotalSystemCapacity { get => this.GetInt64(nameof(TotalSystemCapacity)); }
    }
}
