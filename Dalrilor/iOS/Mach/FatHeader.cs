/*
 * Fixed header at the start of a fat, multi-architecture Mach-O file, two 32-bit fields.
 */
using System.Runtime.InteropServices;
using Dalrilor.Common.IO;

namespace Dalrilor.iOS.Mach
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    [Endian(false)]
    struct FatHeader
    {
        [MarshalAs(UnmanagedType.U4)]
        public uint Magic;

        /// <summary>
        /// Count of per-architecture entries that follow this header.
        /// </summary>
        [MarshalAs(UnmanagedType.U4)]
        public uint NumberOfFatArchitectures;
    }
}
