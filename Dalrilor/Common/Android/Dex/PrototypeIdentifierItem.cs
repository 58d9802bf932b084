/*
 * A 12-byte proto_id_item: string index of the shorty descriptor, type index of the return type,
 * and offset of the parameter type_list, zero when there are no parameters.
 */
using Dalrilor.Common.IO;
using System.Runtime.InteropServices;

namespace Dalrilor.Common.Android.Dex
{
    [Endian(true)]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct PrototypeIdentifierItem
    {
        [MarshalAs(UnmanagedType.U4)]
        public uint ShortyIndex;

        [MarshalAs(UnmanagedType.U4)]
        public uint ReturntypeIndex;

        [MarshalAs(UnmanagedType.U4)]
        public uint ParametersOffset;
    }
}
