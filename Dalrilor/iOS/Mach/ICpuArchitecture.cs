/*
 * Pairs a Mach-O processor type with its subtype for one architecture.
 */
using Dalrilor.Common.IO;

namespace Dalrilor.iOS.Mach
{
    public interface ICpuArchitecture
    {
        CpuType CpuType { get; set; }
        CpuSubType CpuSubType { get; set; }
    }
}
