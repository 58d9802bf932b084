using System;
using System.IO;
using System.Linq;

namespace Dalrilor.Common.Zip
{
    /// <summary>
    /// A local file header with its file name and extra field (zip file format, section 4.3.7).
    /// The entry data follows it.
    /// </summary>
    internal class LocalFileRecord
    {
        private LocalFileHeader header;
        private byte[] fileNameBytes;
        private byte[] extraField = new byte[0];

        /// <summary>
        /// Gets or sets the fixed fields of the record.
        /// </summary>
        public LocalFileHeader Header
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
        /// Gets the size of the record, in bytes, as written (without the entry data).
        /// </summary>
        public int Size
        {
            get { return LocalFileHeader.Size + this.fileNameBytes.Length + this.extraField.Length; }
        }

        /// <summary>
        /// Creates the local record which goes with a central directory record.
        /// </summary>
        /// <param name="entry">The central directory record.</param>
        /// <returns>The local record.</returns>
        public static LocalFileRecord Create(CentralDirectoryFileRecord entry)
        {
            if (entry == null)
            {
                throw new ArgumentNullException(nameof(entry));
            }

            var central = entry.Header;

            return new LocalFileRecord()
            {
                FileName = entry.FileName,
                fileNameBytes = (byte[])entry.FileNameBytes.Clone(),
                extraField = (byte[])entry.ExtraField.Clone(),
                header = new LocalFileHeader()
                {
                    Signature = LocalFileHeader.Magic,
                    VersionNeededToExtract = central.VersionNeededToExtract,
                    GeneralPurposeBitFlag = central.GeneralPurposeBitFlag,
                    CompressionMethod = central.CompressionMethod,
                    LastModificationTime = central.LastModificationTime,
                    LastModificationDate = central.LastModificationDate,
                    Crc32 = central.Crc32,
                    CompressedSize = central.CompressedSize,
                    UncompressedSize = central.UncompressedSize,
                    FileNameLength = (ushort)entry.FileNameBytes.Length,
                    ExtraFieldLength = (ushort)entry.ExtraField.Length
                }
            };
        }

        /// <summary>
        /// Reads a local file record.
        /// </summary>
        /// <param name="reader">A reader positioned at the signature of the record.</param>
        /// <param name="forceCP437AsUTF8">Whether names not flagged as UTF-8 are read as UTF-8 all the same.</param>
        /// <returns>The record.</returns>
        public static LocalFileRecord Read(BinaryReader reader, bool forceCP437AsUTF8)
        {
            var header = new LocalFileHeader()
            {
                Signature = reader.ReadUInt32(),
                VersionNeededToExtract = reader.ReadUInt16(),
                GeneralPurposeBitFlag = (GeneralPurposeFlag)reader.ReadUInt16(),
                CompressionMethod = (CompressionMethod)reader.ReadInt16(),
                LastModificationTime = reader.ReadUInt16(),
                LastModificationDate = reader.ReadUInt16(),
                Crc32 = reader.ReadUInt32(),
                CompressedSize = reader.ReadUInt32(),
                UncompressedSize = reader.ReadUInt32(),
                FileNameLength = reader.ReadUInt16(),
                ExtraFieldLength = reader.ReadUInt16()
            };

            if (header.Signature != LocalFileHeader.Magic)
            {
                throw new InvalidDataException("Invalid local file header signature.");
            }

            var result = new LocalFileRecord()
            {
                header = header,
                fileNameBytes = CentralDirectoryFileRecord.ReadExactly(reader, header.FileNameLength),
                extraField = CentralDirectoryFileRecord.ReadExactly(reader, header.ExtraFieldLength)
            };

            result.FileName = CentralDirectoryFileRecord.DecodeName(result.fileNameBytes, header.GeneralPurposeBitFlag, forceCP437AsUTF8);
            return result;
        }

        /// <summary>
        /// Writes the record; the lengths written are those of the name and extra field held.
        /// </summary>
        /// <param name="writer">The writer to write to.</param>
        public void Write(BinaryWriter writer)
        {
            var h = this.header;
            writer.Write(h.Signature);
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
            writer.Write(this.fileNameBytes);
            writer.Write(this.extraField);
        }

        /// <summary>
        /// Checks that this record describes the same entry as a central directory record.
        /// </summary>
        /// <param name="entry">The central directory record.</param>
        /// <param name="ignoreExtraField"><c>false</c> to require the extra fields to be equal as well.</param>
        /// <returns><c>true</c> if the records agree.</returns>
        public bool Matches(CentralDirectoryFileRecord entry, bool ignoreExtraField)
        {
            if (entry == null)
            {
                return false;
            }

            var central = entry.Header;

            // With a data descriptor, the local CRC and sizes may be zero; only the central ones count.
            bool sizesInDescriptor = (this.header.GeneralPurposeBitFlag & GeneralPurposeFlag.CrcAndSizeZeroInLocalFileHeader) != 0;

            return this.FileName == entry.FileName
                && this.header.CompressionMethod == central.CompressionMethod
                && (sizesInDescriptor
                    || (this.header.Crc32 == central.Crc32
                        && this.header.CompressedSize == central.CompressedSize
                        && this.header.UncompressedSize == central.UncompressedSize))
                && (ignoreExtraField || this.extraField.SequenceEqual(entry.ExtraField));
        }
    }
}
