namespace Dalrilor.iOS.Mach
{
    /// <summary>
    /// Subtype values are only meaningful together with CpuType.ARM64.
    /// </summary>
    public enum Arm64CpuSubType
    {
        All = 0,
        ARM64V8 = 1,

        /// <summary>
        /// The name the iOS package code uses for <see cref="All"/>.
        /// </summary>
        ARM64_ALL = All,

        /// <summary>
        /// The name the iOS package code uses for <see cref="ARM64V8"/>.
        /// </summary>
        ARM64_V8 = ARM64V8,
    }
}
