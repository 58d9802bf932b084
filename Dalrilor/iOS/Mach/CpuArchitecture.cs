namespace Dalrilor.iOS.Mach
{
    /// <summary>
    /// The processor type and subtype of one Mach-O image, as listed in a fat header or in the
    /// image header itself.
    /// </summary>
    public class CpuArchitecture : ICpuArchitecture
    {
        /// <summary>
        /// Gets or sets the processor type.
        /// </summary>
        public CpuType CpuType { get; set; }

        /// <summary>
        /// Gets or sets the processor subtype.
        /// </summary>
        public CpuSubType CpuSubType { get; set; }
    }
}
