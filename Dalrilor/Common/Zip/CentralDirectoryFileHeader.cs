using System.Runtime.InteropServices;

namespace Dalrilor.Common.Zip
{
    /// <summary>
    /// The fixed part of a central directory file header (zip file format, section 4.3.12). The
    /// file name, extra field and file comment follow it; see <see cref="CentralDirectoryFileRecord"/>.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct CentralDirectoryFileHeader
    {
        /// <summary>
        /// The signature of a central directory file header, 'PK\x01\x02'.
        /// </summary>
        public const uint Magic = 0x02014b50;

        /// <summary>
        /// The size, in bytes, of the fixed part of the header.
        /// </summary>
        public const int Size = 46;

        public uint Signature;

        /// <summary>
        /// The lower byte of "version made by": the version of the zip specification.
        /// </summary>
        public byte VersionMadeBy;

        /// <summary>
        /// The upper byte of "version made by": the system which made the entry.
        /// </summary>
        public VersionMadeBy OperatingSystemMadeBy;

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

        public ushort FileCommentLength;

        public ushort DiskNumberStart;

        public InternalFileAttributes InternalFileAttributes;

        /// <summary>
        /// The external attributes; for entries made on Unix, the upper 16 bits hold the file mode.
        /// </summary>
        public uint ExternalFileAttributes;

        public uint LocalFileHeaderOffset;
    }
}
