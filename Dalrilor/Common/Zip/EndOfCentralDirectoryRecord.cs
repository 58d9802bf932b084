using System.IO;

namespace Dalrilor.Common.Zip
{
    /// <summary>
    /// The end of central directory record (zip file format, section 4.3.16): the
    /// <see cref="EndOfCentralDirectoryHeader"/>, the comment length and the comment.
    /// </summary>
    internal class EndOfCentralDirectoryRecord
    {
        /// <summary>
        /// The size of the fixed part of the record, including the comment length.
        /// </summary>
        private const int FixedSize = 22;

        /// <summary>
        /// Gets or sets the fixed fields of the record.
        /// </summary>
        public EndOfCentralDirectoryHeader Header { get; set; }

        /// <summary>
        /// Gets or sets the zip file comment, or <c>null</c> for none.
        /// </summary>
        public string Comment { get; set; }

        /// <summary>
        /// Gets the size of the record, in bytes, as written.
        /// </summary>
        public int Size
        {
            get { return FixedSize + this.GetCommentBytes().Length; }
        }

        /// <summary>
        /// Reads an end of central directory record.
        /// </summary>
        /// <param name="reader">A reader positioned at the signature of the record.</param>
        /// <returns>The record.</returns>
        public static EndOfCentralDirectoryRecord Read(BinaryReader reader)
        {
            var header = new EndOfCentralDirectoryHeader()
            {
                Signature = reader.ReadUInt32(),
                DiskNumber = reader.ReadUInt16(),
                CentralDirectoryStartDiskNumber = reader.ReadUInt16(),
                CentralDirectoryRecordsOnDisk = reader.ReadUInt16(),
                CentralDirectoryRecords = reader.ReadUInt16(),
                Size = reader.ReadUInt32(),
                CentralDirectoryOffset = reader.ReadUInt32()
            };

            if (header.Signature != EndOfCentralDirectoryHeader.Magic)
            {
                throw new InvalidDataException("Invalid end of central directory signature.");
            }

            ushort commentLength = reader.ReadUInt16();
            var comment = reader.ReadBytes(commentLength);

            if (comment.Length != commentLength)
            {
                throw new InvalidDataException("The zip file comment extends beyond the end of the file.");
            }

            return new EndOfCentralDirectoryRecord()
            {
                Header = header,
                Comment = ZipEncoding.Default.GetString(comment)
            };
        }

        /// <summary>
        /// Writes the record.
        /// </summary>
        /// <param name="writer">The writer to write to.</param>
        public void Write(BinaryWriter writer)
        {
            var comment = this.GetCommentBytes();
            var header = this.Header;

            writer.Write(header.Signature);
            writer.Write(header.DiskNumber);
            writer.Write(header.CentralDirectoryStartDiskNumber);
            writer.Write(header.CentralDirectoryRecordsOnDisk);
            writer.Write(header.CentralDirectoryRecords);
            writer.Write(header.Size);
            writer.Write(header.CentralDirectoryOffset);
            writer.Write((ushort)comment.Length);
            writer.Write(comment);
        }

        private byte[] GetCommentBytes()
        {
            return string.IsNullOrEmpty(this.Comment) ? new byte[0] : ZipEncoding.Default.GetBytes(this.Comment);
        }
    }
}
