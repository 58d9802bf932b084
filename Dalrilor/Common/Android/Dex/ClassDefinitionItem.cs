/*
 * One class_def_item of a DEX file: eight 32-bit fields in file order, 32 bytes in all, laid out
 * sequentially so the struct matches the table entry byte for byte.
 */
using Dalrilor.Common.IO;
using System.Runtime.InteropServices;

namespace Dalrilor.Common.Android.Dex
{
    [Endian(true)]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct ClassDefinitionItem
    {
        [MarshalAs(UnmanagedType.U4)]
        public uint ClassIndex;

        [MarshalAs(UnmanagedType.U4)]
        public AccessFlags AccessFlags;

        /// <summary>
        /// Index into type_ids; the DEX format stores NO_INDEX (0xFFFFFFFF) here for a class that
        /// has no superclass.
        /// </summary>
        [MarshalAs(UnmanagedType.U4)]
        public uint SuperClassIndex;

        [MarshalAs(UnmanagedType.U4)]
        public uint InterfacesOffset;

        [MarshalAs(UnmanagedType.U4)]
        public uint SourceFileIndex;

        [MarshalAs(UnmanagedType.U4)]
        public uint AnnotationsOffset;

        [MarshalAs(UnmanagedType.U4)]
        public uint ClassDataOffset;

        [MarshalAs(UnmanagedType.U4)]
        public uint StaticValuesOffset;
    }
}
