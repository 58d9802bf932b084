namespace Dalrilor.iOS.Mach
{
    /// <summary>
    /// Subtype values are only meaningful together with CpuType.ARM.
    /// </summary>
    public enum ArmCpuSubType
    {
        All = 0,
        V4T = 5,
        V6 = 6,
        V5TEJ = 7,
        XSCALE = 8,
        V7 = 9,
        V7F = 10,
        V7S = 11,
        V7K = 12,
        V8 = 13,
        V6M = 14,
        V7M = 15,
        V7EM = 16,
    }
}
