/*
 * The fixed DEX file header, whose sequential fields add up to 8 + 4 + 20 + 20 × 4 = 112 bytes,
 * the 0x70 header size the DEX format defines. Its size and offset pairs locate each identifier
 * table, the class definitions, the map and the data section, whose entries the other Dex structs
 * model one item at a time.
 */
using Dalrilor.Common.IO;
using System.Runtime.InteropServices;

namespace Dalrilor.Common.Android.Dex
{
    [Endian(true)]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct DexHeader
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8, ArraySubType = UnmanagedType.U1)]
        public byte[] Magic;

        /// <summary>
        /// Adler-32 over the file from the byte after this field to its end, as the DEX format
        /// defines it.
        /// </summary>
        [MarshalAs(UnmanagedType.U4)]
        public uint Checksum;

        /// <summary>
        /// SHA-1 over the file from the byte after this field to its end.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20, ArraySubType = UnmanagedType.U1)]
        public byte[] Signature;

        [MarshalAs(UnmanagedType.U4)]
        public uint FileSize;

        [MarshalAs(UnmanagedType.U4)]
        public uint HeaderSize;

        [MarshalAs(UnmanagedType.U4)]
        public uint EndianTag;

        [MarshalAs(UnmanagedType.U4)]
        public uint LinkSize;

        [MarshalAs(UnmanagedType.U4)]
        public uint LinkOffset;

        [MarshalAs(UnmanagedType.U4)]
        public uint MapOffset;

        [MarshalAs(UnmanagedType.U4)]
        public uint StringIdentifiersSize;

        [MarshalAs(UnmanagedType.U4)]
        public uint StringIdentifiersOffset;

        [MarshalAs(UnmanagedType.U4)]
        public uint TypeIdentifiersSize;

        [MarshalAs(UnmanagedType.U4)]
        public uint TypeIdsOffset;

        /// <summary>
        /// This field and the two other Size fields below have no MarshalAs, but a uint marshals as
        /// four bytes by default, so the layout stays the same.
        /// </summary>
        public uint PrototypeIdentifiersSize;

        [MarshalAs(UnmanagedType.U4)]
        public uint PrototypeIdentifiersOffset;

        public uint FieldIdentifiersSize;

        [MarshalAs(UnmanagedType.U4)]
        public uint FieldIdentifiersOffset;

        public uint MethodIdentifiersSize;

        [MarshalAs(UnmanagedType.U4)]
        public uint MethodIdentifiersOffset;

        [MarshalAs(UnmanagedType.U4)]
        public uint ClassDefinitionsSize;

        [MarshalAs(UnmanagedType.U4)]
        public uint ClassDefinitionsOffset;

        [MarshalAs(UnmanagedType.U4)]
        public uint DataSize;

        [MarshalAs(UnmanagedType.U4)]
        public uint DataOffset;
    }
}
