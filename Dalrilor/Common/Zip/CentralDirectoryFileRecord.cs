using Dalrilor.Common.Unix;
using System;
using System.IO;
using System.Text;

namespace Dalrilor.Common.Zip
{
    /// <summary>
    /// An entry of the central directory (zip file format, section 4.3.12): the
    /// <see cref="CentralDirectoryFileHeader"/>, the file name, the extra field and the comment.
    /// </summary>
    internal class CentralDirectoryFileRecord
    {
        private CentralDirectoryFileHeader header;
        private byte[] fileNameBytes;
        private byte[] extraField = new byte[0];
        private byte[] fileComment = new byte[0];

        /// <summary>
        /// Gets or sets the fixed fields of the record.
        /// </summary>
        public CentralDirectoryFileHeader Header
        {
            get { return this.header; }
            set { this.header = value; }
        }

        /// <summary>
        /// Gets the name of the entry.
        /// </summary>
        public string FileName { get; private set; }

        /// <summary>
        /// Gets or sets the extra field; setting it also updates the length in <see cref="Header"/>.
        /// </summary>
        public byte[] ExtraField
        {
            get
            {
                return this.extraField;
            }

            set
            {
                this.extraField = value ?? new byte[0];
                this.header.ExtraFieldLength = (ushort)this.extraField.Length;
            }
        }

        /// <summary>
        /// Gets the size of the record, in bytes, as written.
        /// </summary>
        public int Size
        {
            get { return CentralDirectoryFileHeader.Size + this.fileNameBytes.Length + this.extraField.Length + this.fileComment.Length; }
        }

        /// <summary>
        /// Gets the name of the entry as stored, in the encoding the flags of the header tell.
        /// </summary>
        internal byte[] FileNameBytes
        {
            get { return this.fileNameBytes; }
        }

        /// <summary>
        /// Creates the record of a new entry, which has no data yet: its local header offset is
        /// <see cref="uint.MaxValue"/>. A name ending with '/' makes a directory entry.
        /// </summary>
        /// <param name="fileName">The name of the entry.</param>
        /// <param name="lastModified">The modification time of the entry.</param>
        /// <returns>The record.</returns>
        public static CentralDirectoryFileRecord Create(string fileName, DateTime lastModified)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            bool isDirectory = fileName.EndsWith("/", StringComparison.Ordinal);
            var mode = isDirectory
                ? AttributeParser.Compute(FileType.S_IFDIR, (Permissions)0x1ED /* 0755 */)
                : AttributeParser.Compute(FileType.S_IFREG, (Permissions)0x1A4 /* 0644 */);

            var result = new CentralDirectoryFileRecord()
            {
                FileName = fileName,
                fileNameBytes = Encoding.UTF8.GetBytes(fileName)
            };

            result.header = new CentralDirectoryFileHeader()
            {
                Signature = CentralDirectoryFileHeader.Magic,
                VersionMadeBy = 20,
                OperatingSystemMadeBy = VersionMadeBy.Unix,
                VersionNeededToExtract = (ushort)VersionNeeded.Deflate,
                GeneralPurposeBitFlag = GeneralPurposeFlag.LanguageEncodingFlag,
                CompressionMethod = CompressionMethod.Deflate,
                LastModificationTime = ToDosTime(lastModified),
                LastModificationDate = ToDosDate(lastModified),
                FileNameLength = (ushort)result.fileNameBytes.Length,

                // The MS-DOS directory attribute (0x10) sits in the low byte, the Unix mode in the
                // upper 16 bits.
                ExternalFileAttributes = (mode << 16) | (isDirectory ? 0x10u : 0u),
                LocalFileHeaderOffset = uint.MaxValue
            };

            return result;
        }

        /// <summary>
        /// Reads a central directory record.
        /// </summary>
        /// <param name="reader">A reader positioned at the signature of the record.</param>
        /// <param name="forceCP437AsUTF8">Whether names not flagged as UTF-8 are read as UTF-8 all the same.</param>
        /// <returns>The record.</returns>
        public static CentralDirectoryFileRecord Read(BinaryReader reader, bool forceCP437AsUTF8)
        {
            var header = new CentralDirectoryFileHeader()
            {
                Signature = reader.ReadUInt32(),
                VersionMadeBy = reader.ReadByte(),
                OperatingSystemMadeBy = (VersionMadeBy)reader.ReadByte(),
                VersionNeededToExtract = reader.ReadUInt16(),
                GeneralPurposeBitFlag = (GeneralPurposeFlag)reader.ReadUInt16(),
                CompressionMethod = (CompressionMethod)reader.ReadInt16(),
                LastModificationTime = reader.ReadUInt16(),
                LastModificationDate = reader.ReadUInt16(),
                Crc32 = reader.ReadUInt32(),
                CompressedSize = reader.ReadUInt32(),
                UncompressedSize = reader.ReadUInt32(),
                FileNameLength = reader.ReadUInt16(),
                ExtraFieldLength = reader.ReadUInt16(),
                FileCommentLength = reader.ReadUInt16(),
                DiskNumberStart = reader.ReadUInt16(),
                InternalFileAttributes = (InternalFileAttributes)reader.ReadUInt16(),
                ExternalFileAttributes = reader.ReadUInt32(),
                LocalFileHeaderOffset = reader.ReadUInt32()
            };

            if (header.Signature != CentralDirectoryFileHeader.Magic)
            {
                throw new InvalidDataException("Invalid central directory file header signature.");
            }

            var result = new CentralDirectoryFileRecord()
            {
                header = header,
                fileNameBytes = ReadExactly(reader, header.FileNameLength),
                extraField = ReadExactly(reader, header.ExtraFieldLength),
                fileComment = ReadExactly(reader, header.FileCommentLength)
            };

            result.FileName = DecodeName(result.fileNameBytes, header.GeneralPurposeBitFlag, forceCP437AsUTF8);
            return result;
        }

        /// <summary>
        /// Writes the record; the lengths written are those of the name, extra field and comment held.
        /// </summary>
        /// <param name="writer">The writer to write to.</param>
        public void Write(BinaryWriter writer)
        {
            var h = this.header;
            writer.Write(h.Signature);
            writer.Write(h.VersionMadeBy);
            writer.Write((byte)h.OperatingSystemMadeBy);
            writer.Write(h.VersionNeededToExtract);
            writer.Write((ushort)h.GeneralPurposeBitFlag);
            writer.Write((short)h.CompressionMethod);
            writer.Write(h.LastModificationTime);
            writer.Write(h.LastModificationDate);
            writer.Write(h.Crc32);
            writer.Write(h.CompressedSize);
            writer.Write(h.UncompressedSize);
            writer.Write((ushort)this.fileNameBytes.Length);
            writer.Write((ushort)this.extraField.Length);
            writer.Write((ushort)this.fileComment.Length);
            writer.Write(h.DiskNumberStart);
            writer.Write((ushort)h.InternalFileAttributes);
            writer.Write(h.ExternalFileAttributes);
            writer.Write(h.LocalFileHeaderOffset);
            writer.Write(this.fileNameBytes);
            writer.Write(this.extraField);
            writer.Write(this.fileComment);
        }

        /// <summary>
        /// Decodes a stored entry name: as UTF-8 when the header flags it so (or when forced), else
        /// as code page 437.
        /// </summary>
        internal static string DecodeName(byte[] name, GeneralPurposeFlag flags, bool forceCP437AsUTF8)
        {
            if ((flags & GeneralPurposeFlag.LanguageEncodingFlag) != 0 || forceCP437AsUTF8)
            {
                return Encoding.UTF8.GetString(name);
            }

            return ZipEncoding.Default.GetString(name);
        }

        /// <summary>
        /// Reads exactly <paramref name="count"/> bytes, or throws when the data ends before.
        /// </summary>
        internal static byte[] ReadExactly(BinaryReader reader, int count)
        {
            var result = reader.ReadBytes(count);

            if (result.Length != count)
            {
                throw new InvalidDataException("The zip record extends beyond the end of the file.");
            }

            return result;
        }

        private static ushort ToDosTime(DateTime value)
        {
            return (ushort)((value.Hour << 11) | (value.Minute << 5) | (value.Second / 2));
        }

        private static ushort ToDosDate(DateTime value)
        {
            // MS-DOS dates count years from 1980.
            int year = Math.Max(value.Year - 1980, 0);
            return (ushort)((year << 9) | (value.Month << 5) | value.Day);
        }
    }
}
