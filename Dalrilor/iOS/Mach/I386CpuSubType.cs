/*
 * Lists i386 subtype codes that pair with CpuType.I386; several names share one value.
 */
namespace Dalrilor.iOS.Mach
{
    public enum I386CpuSubType
    {
        All = 3,
        /// <summary>
        /// Same value as All (and _586 matches Pentium), so formatting 3 may yield either name.
        /// </summary>
        _386 = 3,
        _486 = 4,
        _486SX = 132,
        _586 = 5,
        Pentium = 5,
        PentiumPro = 22,
        PentiumIIM3 = 54,
        PentiumIIM5 = 86,
        Celeron = 103,
        CeleronMobile = 119,
        Pentium3 = 8,
        Pentium3M = 24,
        Pentium3Xeon = 40,
        PentiumM = 9,
        Pentium4 = 10,
        Pentium4M = 26,
        Itanium = 11,
        Itanium2 = 27,
        Xeon = 12,
        XeonMP = 28
    }
}
