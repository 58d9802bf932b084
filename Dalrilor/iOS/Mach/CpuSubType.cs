namespace Dalrilor.iOS.Mach
{
    /// <summary>
    /// Generic subtypes shared by all processor families, and Multiple is -1, read as 0xffffffff.
    /// </summary>
    public enum CpuSubType
    {
        All = 0,
        Multiple = -1,

        /// <summary>
        /// The generic i386 and x86-64 subtype (3).
        /// </summary>
        X86_ALL = 3
    }
}
