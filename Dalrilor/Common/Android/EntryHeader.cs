/*
 * The leading tag of a stored entry, marshaled as a four-byte integer and interpreted as an
 * EntryType.
 */
using Dalrilor.Common.IO;
using System.Runtime.InteropServices;

namespace Dalrilor.Common.Android
{
    [Endian(false)]
    internal struct EntryHeader
    {
        [MarshalAs(UnmanagedType.I4)]
        public EntryType Tag;
    }
}
