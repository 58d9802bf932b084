/*
 * The fixed xar archive header, 4 + 2 + 2 + 8 + 8 + 4 = 28 bytes; with Pack = 2 there is no
 * padding, so the 64-bit lengths sit at offsets 8 and 16.
 */
using Dalrilor.Common.IO;
using System.Runtime.InteropServices;

namespace Dalrilor.Common.Xar
{
    [Endian(false)]
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    struct XarHeader
    {
        public const uint Magic = 0x78617221;
        public const uint CurrentVersion = 1;

        public uint Signature;

        /// <summary>
        /// Header length in bytes; the compressed table of contents begins this many bytes into the
        /// file.
        /// </summary>
        public ushort Size;

        public ushort Version;

        public ulong TocLengthCompressed;

        public ulong TocLengthUncompressed;

        [MarshalAs(UnmanagedType.U4)]
        public XarChecksum ChecksumAlgorithm;
    }
}
