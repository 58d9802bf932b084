using System;

namespace Dalrilor.Primitives
{
    /// <summary>
    /// The processor architectures a device has or an application supports. It is a set of
    /// flags: an application package ORs together the architectures of its binaries, and a
    /// device the architectures it can run. Several callers name one architecture differently
    /// (for example <see cref="ARMv7"/>, <see cref="ArmV7"/> and <see cref="ARM32v7"/>); such
    /// names share one value. This is not the Mach-O CPU type of <c>Dalrilor.iOS.Mach</c>.
    /// </summary>
    [Flags]
    public enum CpuType
    {
        /// <summary>
        /// No architecture.
        /// </summary>
        None = 0,

        /// <summary>
        /// The architecture could not be determined.
        /// </summary>
        Unknown = None,

        /// <summary>
        /// 32-bit ARM up to ARMv6 (ARMv5TEJ instruction set).
        /// </summary>
        ARM32v5TEJ = 1,

        /// <summary>
        /// 32-bit ARM, the same as <see cref="ARM32v5TEJ"/>.
        /// </summary>
        ARM = ARM32v5TEJ,

        /// <summary>
        /// 32-bit ARM, the same as <see cref="ARM32v5TEJ"/>.
        /// </summary>
        Arm = ARM32v5TEJ,

        /// <summary>
        /// 32-bit ARMv7.
        /// </summary>
        ARM32v7 = 2,

        /// <summary>
        /// 32-bit ARMv7, the same as <see cref="ARM32v7"/>.
        /// </summary>
        ARMv7 = ARM32v7,

        /// <summary>
        /// 32-bit ARMv7, the same as <see cref="ARM32v7"/>.
        /// </summary>
        ArmV7 = ARM32v7,

        /// <summary>
        /// 64-bit ARM.
        /// </summary>
        ARM64 = 4,

        /// <summary>
        /// 64-bit ARM, the same as <see cref="ARM64"/>.
        /// </summary>
        Arm64 = ARM64,

        /// <summary>
        /// 64-bit ARM with pointer authentication (Apple A12 and later).
        /// </summary>
        ARM64e = 8,

        /// <summary>
        /// 64-bit ARM with pointer authentication, the same as <see cref="ARM64e"/>.
        /// </summary>
        Arm64e = ARM64e,

        /// <summary>
        /// 32-bit Intel.
        /// </summary>
        x86_32 = 16,

        /// <summary>
        /// 32-bit Intel, the same as <see cref="x86_32"/>.
        /// </summary>
        x86 = x86_32,

        /// <summary>
        /// 32-bit Intel, the same as <see cref="x86_32"/>.
        /// </summary>
        X86 = x86_32,

        /// <summary>
        /// 64-bit Intel.
        /// </summary>
        x86_64 = 32,

        /// <summary>
        /// 64-bit Intel, the same as <see cref="x86_64"/>.
        /// </summary>
        X86_64 = x86_64,

        /// <summary>
        /// Every architecture.
        /// </summary>
        All = ARM32v5TEJ | ARM32v7 | ARM64 | ARM64e | x86_32 | x86_64,

        /// <summary>
        /// Every architecture (a package with no native code), the same as <see cref="All"/>.
        /// </summary>
        Universal = All,
    }
}
