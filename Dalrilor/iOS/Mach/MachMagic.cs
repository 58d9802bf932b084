namespace Dalrilor.iOS.Mach
{
    /// <summary>
    /// Reversed values are the same magic read with the opposite byte order, for example 0xfeedface
    /// read as 0xcefaedfe.
    /// </summary>
    public enum MachMagic : uint
    {
        /// <summary>
        /// The 32-bit mach-o magic marker.
        /// </summary>
        MachHeader = 0xfeedface,

        /// <summary>
        /// The byte-swapped 32-bit Mach-O magic. Mach-O files with this
        /// magic value can be read, but are in the wrong endianness
        /// for the current platform.
        /// </summary>
        MachHeaderReversed = 0xcefaedfe,

        /// <summary>
        /// The 64-bit mach-o magic marker.
        /// </summary>
        MachHeader64 = 0xfeedfacf,

        /// <summary>
        /// The byte-swapped 64-bit Mach-O magic. Mach-O files with this
        /// magic value can be read, but are in the wrong endianness
        /// for the current platform.
        /// </summary>
        MachHeader64Reversed = 0xcffaedfe,

        /// <summary>
        /// The magic marker for a fat Mach-O binary.
        /// </summary>
        FatMagic = 0xcafebabe,

        /// <summary>
        /// The byte-swapped magic marker for the fat Mach-O binary.
        /// Fat Mach-O binaries with this magic value can be read, but
        /// are in the wrong endianness for the current platform.
        /// </summary>
        FatMagicReversed = 0xbebafeca,
    }
}
