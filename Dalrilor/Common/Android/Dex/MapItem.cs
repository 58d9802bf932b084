/*
 * One 12-byte map_item of a DEX map list: the item type, two padding bytes, then the number of
 * items and their offset in the file.
 */
using Dalrilor.Common.IO;
using System.Runtime.InteropServices;

namespace Dalrilor.Common.Android.Dex
{
    [Endian(true)]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct MapItem
    {
        [MarshalAs(UnmanagedType.U2)]
        public ItemType Type;

        [MarshalAs(UnmanagedType.U2)]
        public ushort Unused;

        [MarshalAs(UnmanagedType.U4)]
        public uint Size;

        [MarshalAs(UnmanagedType.U4)]
        public uint Offset;
    }
}
