/*
 * x86-64 subtype codes for CpuType.X86_64; All equals I386CpuSubType.All.
 */
namespace Dalrilor.iOS.Mach
{
    public enum X8664CpuSubType
    {
        All = 3,
        Haswell = 8
    }
}
