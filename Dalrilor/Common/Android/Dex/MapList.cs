/*
 * Header of a DEX map_list: the number of 12-byte map_item entries stored right after it.
 */
using Dalrilor.Common.IO;
using System.Runtime.InteropServices;

namespace Dalrilor.Common.Android.Dex
{
    [Endian(true)]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct MapList
    {
        [MarshalAs(UnmanagedType.U4)]
        public uint Count;
    }
}
