/*
 * One type_item of a DEX type_list: a 16-bit index into type_ids.
 */
using Dalrilor.Common.IO;
using System.Runtime.InteropServices;

namespace Dalrilor.Common.Android.Dex
{
    [Endian(true)]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct TypeItem
    {
        [MarshalAs(UnmanagedType.U2)]
        public ushort TypeIndex;
    }
}
