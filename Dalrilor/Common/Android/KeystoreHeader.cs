/*
 * Magic number, format version and entry count read from the start of a keystore file.
 */
using Dalrilor.Common.IO;

namespace Dalrilor.Common.Android
{
    [Endian(false)]
    internal struct KeystoreHeader
    {
        public uint Magic;
        public int Version;
        public int Count;
    }
}
