namespace Dalrilor.iOS.Mach
{
    /// <summary>
    /// Subtype values are only meaningful together with CpuType.ARM64.
    /// </summary>
    public enum Arm64CpuSubType
    {
        All = 0,
        ARM64V8 = 1,
    }
}
