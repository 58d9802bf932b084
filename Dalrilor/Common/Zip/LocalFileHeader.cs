using System.Runtime.InteropServices;

namespace Dalrilor.Common.Zip
{
    /// <summary>
    /// The fixed part of a local file header (zip file format, section 4.3.7). The file name and
    /// the extra field follow it; see <see cref="LocalFileRecord"/>.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct LocalFileHeader
    {
        /// <summary>
        /// The signature of a local file header, 'PK\x03\x04'.
        /// </summary>
        public const uint Magic = 0x04034b50;

        /// <summary>
        /// The size, in bytes, of the fixed part of the header.
        /// </summary>
        public const int Size = 30;

        /// <summary>
        /// The offset of <see cref="FileNameLength"/> within the header.
        /// </summary>
        public const int FileNameLengthOffset = 26;

        /// <summary>
        /// The offset of <see cref="ExtraFieldLength"/> within the header.
        /// </summary>
        public const int ExtraFieldLengthOffset = 28;

        public uint Signature;

        public ushort VersionNeededToExtract;

        public GeneralPurposeFlag GeneralPurposeBitFlag;

        public CompressionMethod CompressionMethod;

        public ushort LastModificationTime;

        public ushort LastModificationDate;

        public uint Crc32;

        public uint CompressedSize;

        public uint UncompressedSize;

        public ushort FileNameLength;

        public ushort ExtraFieldLength;
    }
}
