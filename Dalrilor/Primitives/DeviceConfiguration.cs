using System;

namespace Dalrilor.Primitives
{
    /// <summary>
    /// The operating system and processor of a device, or those an application package supports.
    /// </summary>
    public class DeviceConfiguration
    {
        /// <summary>
        /// Gets or sets the operating system.
        /// </summary>
        public MobileOperatingSystem OperatingSystem { get; set; }

        /// <summary>
        /// Gets or sets the version of the operating system; for a package, the lowest version
        /// it supports.
        /// </summary>
        public Version OperatingSystemVersion { get; set; }

        /// <summary>
        /// Gets or sets the processor architectures.
        /// </summary>
        public CpuType CpuType { get; set; }
    }
}
