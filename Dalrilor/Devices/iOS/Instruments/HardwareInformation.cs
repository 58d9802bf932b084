using Dalrilor.Devices.iOS.Webkit;
using Dalrilor.iOS.Mach;

namespace Dalrilor.Devices.iOS.Instruments
{
    /// <summary>
    /// Keys from the device's hardware dictionary are mapped to these properties by the names in
    /// the attributes.
    /// </summary>
    public class HardwareInformation
    {
        /// <summary>
        /// Gets or sets the number of physical CPUs.
        /// </summary>
        [MapperProperty("numberOfPhysicalCpus")]
        public int NumberOfPhysicalCpus { get; set; }

        /// <summary>
        /// Gets or sets the hardware CPU subtype.
        /// </summary>
        [MapperProperty("hwCPUsubtype")]
        public CpuSubType HardwareCpuSubtype { get; set; }

        /// <summary>
        /// Gets or sets the number of CPUs.
        /// </summary>
        [MapperProperty("numberOfCpus")]
        public int NumberOfCpus { get; set; }

        /// <summary>
        /// Gets or sets the speed of the CPUs.
        /// </summary>
        [MapperProperty("speedOfCpus")]
        public int SpeedOfCpus { get; set; }

        /// <summary>
        /// Gets or sets the hardware CPU type.
        /// </summary>
        [MapperProperty("hwCPUtype")]
        public CpuType HardwareCpuType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the hardware is 64 bit capable.
        /// </summary>
        [MapperProperty("hwCPU64BitCapable")]
        public int HardwareCpu64BitCapable { get; set; }
    }
}
