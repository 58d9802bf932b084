namespace Dalrilor.iOS.Mach
{
    /// <summary>
    /// 64-bit variants set bit 24 on the 32-bit family, so ARM64 is 12 | 0x01000000, which is
    /// 0x0100000C.
    /// </summary>
    public enum CpuType
    {
        /// <summary>
        /// A 64-bit architecture that should be OR-ed with other <see cref="CpuType" /> values.
        /// </summary>
        Architecture64Bit = 0x01000000,
        None = 0,
        /// <summary>
        /// Any is -1, which reads as 0xffffffff on disk.
        /// </summary>
        Any = -1,
        VAX = 1,
        MC680x0 = 6,
        I386 = 7,
        X86_64 = 7 | Architecture64Bit,
        HPPA = 11,
        ARM = 12,
        //ARM64 is the value for ARMv8 64 bit mode
        ARM64 = 12 | Architecture64Bit,
        MC88000 = 13,
        SPARC = 14,
        I860 = 15,
        POWERPC = 18,
        POWERPC64 = 18 | Architecture64Bit,

        /// <summary>
        /// Marks a simulator build; no Mach-O header carries this value, it only has to differ
        /// from every real processor type.
        /// </summary>
        Simulator = -2,
    }
}
