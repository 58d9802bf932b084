/*
 * A string_id_item: file offset of the string data, a ULEB128 length followed by MUTF-8 bytes.
 */
using Dalrilor.Common.IO;
using System.Runtime.InteropServices;

namespace Dalrilor.Common.Android.Dex
{
    [Endian(true)]
    internal struct StringIdentifierItem
    {
        [MarshalAs(UnmanagedType.U4)]
        public uint StringDataOffset;
    }
}
