/*
 * An 8-byte method_id_item: 16-bit indexes into type_ids and proto_ids, then a 32-bit index into
 * string_ids for the method name.
 */
using Dalrilor.Common.IO;
using System.Runtime.InteropServices;

namespace Dalrilor.Common.Android.Dex
{
    [Endian(true)]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct MethodIdentifierItem
    {
        [MarshalAs(UnmanagedType.U2)]
        public ushort ClassIndex;

        [MarshalAs(UnmanagedType.U2)]
        public ushort ProtoTypeIndex;

        [MarshalAs(UnmanagedType.U4)]
        public uint NameIndex;
    }
}
