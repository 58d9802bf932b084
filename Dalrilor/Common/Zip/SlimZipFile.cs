using Dalrilor.Common.IO;
using Dalrilor.Common.Unix;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using static Dalrilor.Common.IO.StreamExtensions;

namespace Dalrilor.Common.Zip
{
    /// <summary>
    /// A fast .Net lite zip file component.
    /// </summary>
    public class SlimZipFile : IDisposable
    {
        /// <summary>
        /// Entries are keyed by file name; reading the central directory rejects an archive with
        /// two entries of the same name, so every key is unique.
        /// </summary>
        private readonly Dictionary<string, CentralDirectoryFileRecord> centralDirectory;
        private readonly bool leaveOpen;
        /// <summary>
        /// Scratch buffer reused by GetLocalFileRecordSize to read just the fixed part of a local
        /// header; it is only touched inside a lock on the stream.
        /// </summary>
        private readonly byte[] localFileHeader = new byte[LocalFileHeader.Size];
        private bool disposed;
        private bool isDirty;
        private static readonly Encoding CP437 = Encoding.GetEncoding(437);

        /// <summary>
        /// Initializes a new instance of the <see cref="SlimZipFile"/> class.
        /// </summary>
        /// <param name="stream">Backing stream for zip file.</param>
        /// <param name="readOnly">Whether the file is opened in read only mode, <c>false</c> allows read write.</param>
        /// <param name="leaveOpen">Whether to dispose the attached stream when the <see cref="SlimZipFile"/> is disposed.</param>
        /// <param name="forceCP437AsUTF8">Whether to read CP437-encoded entry names as UTF-8.</param>
        public SlimZipFile(Stream stream, bool readOnly, bool leaveOpen, bool forceCP437AsUTF8 = true)
        {
            // The central directory is read immediately, so the stream must be seekable and
            // readable even in read-only mode.
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            if (!stream.CanRead || !stream.CanSeek)
            {
                throw new ArgumentOutOfRangeException("stream");
            }

            // A writer is only created for writable archives; any write path in read-only mode
            // would have no writer to use.
            if (!readOnly && !stream.CanWrite)
            {
                throw new ArgumentOutOfRangeException("stream");
            }

            this.Stream = stream;
            this.Reader = new BinaryReader(this.Stream, Encoding.UTF8, true);
            if (!readOnly)
            {
                this.Writer = new BinaryWriter(this.Stream, Encoding.UTF8, true);
            }

            this.leaveOpen = leaveOpen;
            this.ReadOnly = readOnly;
            this.ForceCP437AsUTF8 = forceCP437AsUTF8;
            // Reading the central directory last means all fields it depends on, such as
            // ForceCP437AsUTF8 and the reader, are already set.
            this.centralDirectory = this.ReadCentralDirectory();
        }

        /// <summary>
        /// Gets a value indicating whether to force the CP437 name encoding to remain the same also when decoding as UTF-8.
        /// </summary>
        /// <value>
        ///   <c>true</c> If the default encoding for the platform is UTF8, sets the required value to set the encoding to CP437; <c>false</c> otherwise.
        /// </value>
        public bool ForceCP437AsUTF8 { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the <see cref="SlimZipFile"/> is in read only mode.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is read only; otherwise, <c>false</c>.
        /// </value>
        public bool ReadOnly { get; private set; }

        /// <summary>
        /// Gets the underlying stream.
        /// </summary>
        public Stream Stream { get; private set; }

        /// <summary>
        /// Gets or sets the default compression method.
        /// </summary>
        /// <value>
        /// The default compression method.
        /// </value>
        public CompressionMethod DefaultCompressionMethod { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to compact the zip archive when saving.
        /// </summary>
        public bool CompactOnSave { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to always align to 4 bytes when saving.
        /// If this value is set to false, alignment to 4 bytes still happens when the compression method for an individual
        /// file is not compressed. This value only has effect when saving; we force an
        /// align if the backing stream needs to be resized.
        /// </summary>
        public bool AlwaysAlign { get; set; }

        /// <summary>
        /// Gets the names of the entries in the zip file.
        /// </summary>
        /// <value>
        /// The file names.
        /// </value>
        public IEnumerable<string> EntryNames
        {
            get
            {
                this.EnsureNotDisposed();
                return this.centralDirectory.Keys;
            }
        }

        private BinaryReader Reader { get; set; }

        private BinaryWriter Writer { get; set; }

        /// <summary>
        /// Creates an empty <see cref="SlimZipFile"/> on the given stream.
        /// </summary>
        /// <param name="stream">Stream on which to create the <see cref="SlimZipFile"/>.</param>
        public static void CreateEmpty(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            if (!stream.CanSeek || !stream.CanWrite)
            {
                throw new ArgumentOutOfRangeException("stream", "The stream must be seekable and writable");
            }

            // Writing starts at offset zero and the stream is truncated after the record, so any
            // previous content is discarded and the result holds only an empty end of central
            // directory record.
            stream.Seek(0, SeekOrigin.Begin);

            var endOfCentralDirectoryHeader = new EndOfCentralDirectoryHeader()
            {
                CentralDirectoryOffset = 0,
                CentralDirectoryRecords = 0,
                CentralDirectoryRecordsOnDisk = 0,
                CentralDirectoryStartDiskNumber = 0,
                Signature = EndOfCentralDirectoryHeader.Magic,
                DiskNumber = 0,
                Size = 0
            };

            var endOfCentralDirectoryRecord = new EndOfCentralDirectoryRecord()
            {
                Header = endOfCentralDirectoryHeader
            };

            using (var backingStreamWriter = new BinaryWriter(stream, ZipEncoding.Default, true))
            {
                endOfCentralDirectoryRecord.Write(backingStreamWriter);
            }

            // Truncating at the current position drops any bytes that followed the record in a
            // reused stream.
            stream.SetLength(stream.Position);
        }

        /// <summary>
        /// Disposes the zip file, and its attached stream.
        /// </summary>
        public void Dispose()
        {
            if (this.disposed)
            {
                return;
            }

            // Deferred saves only mark the archive dirty, so the pending compaction and central
            // directory write happen here. With CompactOnSave every change has already been fully
            // saved, so nothing is pending.
            if (!this.ReadOnly && !this.CompactOnSave && this.isDirty)
            {
                this.Save(true);
            }

            if (!this.leaveOpen)
            {
                this.Stream.Dispose();
            }

            this.disposed = true;
        }

        /// <summary>
        /// Gets the size of the zip entry.
        /// </summary>
        /// <param name="name">The name of the entry to get the size for.</param>
        /// <returns>The size of the entry.</returns>
        public int GetSize(string name)
        {
            // The uncompressed size is stored as a 32-bit unsigned value; sizes above int.MaxValue
            // wrap to a negative result on this cast.
            return (int)this.GetEntry(name).Header.UncompressedSize;
        }

        /// <summary>
        /// Gets the CRC-32 checksum of the entry.
        /// </summary>
        /// <param name="name">The name of the entry.</param>
        /// <returns>The CRC-32 checksum of the entry.</returns>
        public uint GetCrc32(string name)
        {
            return this.GetEntry(name).Header.Crc32;
        }

        /// <summary>
        /// Gets the target file name of the symlink given by the entry.
        /// </summary>
        /// <param name="name">Name of the entry</param>
        /// <returns>
        /// <c>Nil</c> if the object is not a symlink, and the target if
        /// the object is a symlink.
        /// </returns>
        public string GetSymlinkTarget(string name)
        {
            var entry = this.GetEntry(name);

            // Unix file types are only meaningful when the archive was made on Unix, so entries
            // from other systems are never reported as symlinks.
            if (entry.Header.OperatingSystemMadeBy != VersionMadeBy.Unix)
            {
                return null;
            }

            Unix.FileType fileType;
            Unix.Permissions permissions;

            // The Unix mode sits in the upper 16 bits of the external attributes, so it is shifted
            // down before parsing.
            Dalrilor.Common.Unix.AttributeParser.Parse(entry.Header.ExternalFileAttributes >> 16, out fileType, out permissions);

            if (fileType != FileType.S_IFLNK)
            {
                return null;
            }

            // A symlink entry stores its target path as the entry content, read here as UTF-8
            // text.
            using (var stream = this.GetContent(entry))
            {
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Gets the contents of an entry.
        /// </summary>
        /// <param name="name">The name of the entry to get contents for.</param>
        /// <returns>The content of the zip file.</returns>
        public Stream GetContent(string name)
        {
            var entry = this.GetEntry(name);
            return this.GetContent(entry);
        }

        /// <summary>
        /// Sets the contents of an entry.
        /// </summary>
        /// <param name="name">The name of the entry to set contents for.</param>
        /// <param name="content">The contents to set.</param>
        public void SetContent(string name, Stream content)
        {
            // The entry must already exist; Add is the method that creates missing entries.
            var entry = this.GetEntry(name);

            if (this.ReadOnly)
            {
                throw new InvalidOperationException("Modifying content is not allowed in read-only mode.");
            }

            if (content == null)
            {
                throw new ArgumentNullException("content");
            }

            if (!content.CanSeek || !content.CanRead)
            {
                throw new ArgumentOutOfRangeException("content", "The content stream must be seekable and readable");
            }

            this.SetContent(entry, content);
        }

        /// <summary>
        /// Sets the contents of an entry. Creates the entry if it does not yet exist.
        /// </summary>
        /// <param name="fileName">Name of the entry to set contents for.</param>
        /// <param name="content">The contents to set.</param>
        public void Add(string fileName, Stream content)
        {
            this.EnsureNotDisposed();
            if (this.ReadOnly)
            {
                throw new InvalidOperationException("Modifying content is not allowed in read-only mode.");
            }

            if (fileName == null)
            {
                throw new ArgumentNullException("fileName");
            }

            // A null content stream is only accepted for directory entries, whose names end with a
            // slash.
            if (content == null && !fileName.EndsWith("/"))
            {
                throw new InvalidOperationException("content can only be null when adding directories, and directory names must end with a /");
            }

            if (content != null && !content.CanRead)
            {
                throw new ArgumentOutOfRangeException("content", "The content stream must be readable");
            }

            // New entries start with an offset of uint.MaxValue, which SetContent treats as "no
            // data yet", so there is nothing to zero out.
            if (!this.centralDirectory.ContainsKey(fileName))
            {
                var newEntry = CentralDirectoryFileRecord.Create(fileName, DateTime.Now);
                var localFileRecord = LocalFileRecord.Create(newEntry);

                this.centralDirectory.Add(newEntry.FileName, newEntry);
                this.SetContent(newEntry, localFileRecord, content);
                return;
            }

            var entry = this.centralDirectory[fileName];
            this.SetContent(entry, content);
        }

        /// <summary>
        /// Deletes an entry.
        /// </summary>
        /// <param name="name">The name of the entry to delete.</param>
        public void Delete(string name)
        {
            var entry = this.GetEntry(name);

            if (this.ReadOnly)
            {
                throw new InvalidOperationException("Modifying content is not allowed in read-only mode.");
            }

            // The local record is read before the entry leaves the dictionary, since the size
            // calculation needs both records.
            var localFileRecord = this.GetLocalFileRecord(entry);

            int start = (int)entry.Header.LocalFileHeaderOffset;
            // The conservative size is used so that the zeroed range never runs past this entry
            // into the next one.
            int length = (int)this.LocalFileSize(localFileRecord, entry, true);

            this.Stream.ZeroOut(start, length);

            this.centralDirectory.Remove(entry.FileName);
            // Deleting only rewrites the central directory; the freed space stays zeroed until the
            // next compaction.
            this.Save(false);
        }

        /// <summary>
        /// Flushes changes to the zip file to the backing stream.
        /// </summary>
        public void Save()
        {
            this.Save(true);
        }

        /// <summary>
        /// Writes all changes to the backing stream.
        /// </summary>
        /// <param name="closingOrExplicitRequest">Whether this is an explicit save request, or upon zip file disposal.</param>
        protected void Save(bool closingOrExplicitRequest)
        {
            // Compaction only runs on explicit saves, on dispose, or when CompactOnSave is set;
            // otherwise the archive is left dirty so Dispose will compact it later.
            if (closingOrExplicitRequest || this.CompactOnSave)
            {
                this.Compact();
                this.isDirty = false;
            }
            else
            {
                this.isDirty = true;
            }

            if (this.AlwaysAlign)
            {
                this.Align();
            }

            this.WriteCentralDirectory();
            // The stream position is reset so callers reading the backing stream after a save
            // start at the beginning.
            this.Stream.Position = 0;
        }

        private CentralDirectoryFileRecord GetEntry(string name)
        {
            this.EnsureNotDisposed();

            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            var cd = this.centralDirectory.GetValueOrNull(name);

            if (cd == null)
            {
                throw new ArgumentOutOfRangeException("name", "There is no entry named " + name + " in this zip file.");
            }

            return cd;
        }

        private void SetContent(CentralDirectoryFileRecord entry, Stream content)
        {
            var localFileRecord = this.GetLocalFileRecord(entry);
            this.SetContent(entry, localFileRecord, content);
        }

        private void SetContent(CentralDirectoryFileRecord entry, LocalFileRecord localFileRecord, Stream content)
        {
            this.SetContent(entry, localFileRecord, content, this.DefaultCompressionMethod);
        }

        private void SetContent(CentralDirectoryFileRecord entry, LocalFileRecord localFileRecord, Stream content, CompressionMethod compressionMethod = CompressionMethod.Deflate)
        {
            // New data is always appended after the last local record; the old record is zeroed
            // rather than reused, and compaction later reclaims the gap.
            int offset = this.GetFirstAvailableByte();
            uint compressedSize = 0;
            uint uncompressedSize = 0;
            uint crc32 = 0;

            // An offset of uint.MaxValue means the entry has no local data yet.
            if (entry.Header.LocalFileHeaderOffset != uint.MaxValue)
            {
                // Remove the existing data and free up the space.
                int start = (int)entry.Header.LocalFileHeaderOffset;
                int length = (int)this.LocalFileSize(localFileRecord, entry, true);
                this.Stream.ZeroOut(start, length);
            }

            if (content != null)
            {
                int compressedContentStart = offset + localFileRecord.Size;
                this.Stream.Seek(compressedContentStart, SeekOrigin.Begin);

                using (var compressorStream = this.GetCompressorStream(compressionMethod))
                {
                    // An 80 KiB buffer is used, shrunk to the content length for seekable sources.
                    // For example, a 100-byte file rents at least 100 bytes.
                    int defaultBufferSize = 1024 * 80;

                    if (content.CanSeek)
                    {
                        defaultBufferSize = (int)Math.Min(content.Length, defaultBufferSize);
                        content.Seek(0, SeekOrigin.Begin);
                    }

                    // The running CRC is kept inverted between calls and flipped at the end,
                    // matching the standard CRC-32 pre- and post-inversion.
                    crc32 = uint.MaxValue;
                    byte[] buffer = null;
                    try
                    {
                        buffer = ArrayPool<byte>.Shared.Rent(defaultBufferSize);

                        int count;
                        // The loop also runs once with a count of zero, which adds nothing to the
                        // CRC or to the sizes.
                        do
                        {
                            count = content.Read(buffer, 0, buffer.Length);

                            crc32 = ~DamienG.Security.Cryptography.Crc32.Compute(0xEDB88320, crc32, buffer, 0, count);

                            compressorStream.Write(buffer, 0, count);
                            uncompressedSize += (uint) count;
                        } while (count > 0);

                        crc32 = ~crc32;
                    }
                    finally
                    {
                        if (buffer != null)
                        {
                            ArrayPool<byte>.Shared.Return(buffer);
                        }
                    }
                }

                // The compressed size is measured from the stream position. This only holds once
                // the compressor has been disposed and has flushed its final block.
                compressedSize = (uint)(this.Stream.Position - compressedContentStart);
            }

            var localHeader = localFileRecord.Header;
            localHeader.CompressedSize = compressedSize;
            localHeader.Crc32 = crc32;
            localHeader.CompressionMethod = compressionMethod;
            localHeader.UncompressedSize = uncompressedSize;
            // Sizes and CRC are now known up front, so the data-descriptor flag is cleared in both
            // headers and no descriptor is written.
            localHeader.GeneralPurposeBitFlag &= ~GeneralPurposeFlag.CrcAndSizeZeroInLocalFileHeader;
            localFileRecord.Header = localHeader;

            var centralHeader = entry.Header;
            centralHeader.GeneralPurposeBitFlag &= ~GeneralPurposeFlag.CrcAndSizeZeroInLocalFileHeader;
            centralHeader.CompressedSize = compressedSize;
            centralHeader.Crc32 = crc32;
            centralHeader.CompressionMethod = compressionMethod;
            centralHeader.UncompressedSize = uncompressedSize;
            centralHeader.LocalFileHeaderOffset = (uint)offset;
            entry.Header = centralHeader;

            // Write the local file header.
            this.Stream.Seek(offset, SeekOrigin.Begin);
            // The local header is written after the data because its sizes and CRC are only known
            // once compression has finished.
            localFileRecord.Write(this.Writer);

            this.Save(false);
        }

        private Stream GetCompressorStream(CompressionMethod compressionMethod)
        {
            switch (compressionMethod)
            {
                case CompressionMethod.NoCompression:
                    // The wrapper keeps the backing stream open when the compressor is disposed,
                    // in the same way that leaveOpen does for the deflate stream.
                    return new UndisposableStream(this.Stream);

                case CompressionMethod.Deflate:
                    return new DeflateStream(this.Stream, CompressionMode.Compress, true);
            }

            throw new ArgumentOutOfRangeException("compressionMethod", string.Format("The compression method {0} is not supported", compressionMethod));
        }

        private void Compact()
        {
            // Entries are processed in file order so that each move only shifts data left, into
            // space already vacated.
            var entries = this.centralDirectory.Values.OrderBy(e => e.Header.LocalFileHeaderOffset).ToArray();
            uint position = 0;

            for (int i = 0; i < entries.Length; i++)
            {
                var entry = entries[i];

                var localFileRecord = this.GetLocalFileRecord(entry);
                bool headerNeedsUpdate = false;

                // Entries that carry a data descriptor get their missing CRC and sizes copied from
                // it into the local header, so the descriptor can be dropped during the move.
                if ((localFileRecord.Header.GeneralPurposeBitFlag & GeneralPurposeFlag.CrcAndSizeZeroInLocalFileHeader) != 0)
                {
                    var localHeader = localFileRecord.Header;

                    if (localFileRecord.Header.Crc32 == 0 || localFileRecord.Header.CompressedSize == 0 || localFileRecord.Header.UncompressedSize == 0)
                    {
                        // The data descriptor follows the compressed data, so it is located
                        // through the central directory's compressed size.
                        this.Stream.Seek(entry.Header.LocalFileHeaderOffset + localFileRecord.Size + entry.Header.CompressedSize, SeekOrigin.Begin);
                        var dataDescriptor = DataDescriptorHeader.Read(this.Reader);

                        if (localHeader.Crc32 == 0)
                        {
                            localHeader.Crc32 = dataDescriptor.Crc32;
                        }

                        if (localHeader.CompressedSize == 0)
                        {
                            localHeader.CompressedSize = dataDescriptor.CompressedSize;
                        }

                        if (localHeader.UncompressedSize == 0)
                        {
                            localHeader.UncompressedSize = dataDescriptor.UncompressedSize;
                        }
                    }

                    localHeader.GeneralPurposeBitFlag &= ~GeneralPurposeFlag.CrcAndSizeZeroInLocalFileHeader;
                    localFileRecord.Header = localHeader;

                    var centralHeader = entry.Header;
                    centralHeader.GeneralPurposeBitFlag &= ~GeneralPurposeFlag.CrcAndSizeZeroInLocalFileHeader;
                    entry.Header = centralHeader;

                    headerNeedsUpdate = true;
                }

                // The size is computed after the flag has been cleared, so the data descriptor is
                // excluded and is overwritten by the next entry.
                var fileSize = this.LocalFileSize(localFileRecord, entry);

                if (entry.Header.LocalFileHeaderOffset > position)
                {
                    // Move the data to the left of the stream, and zero out the rest
                    this.Stream.Move(
                        (int)entry.Header.LocalFileHeaderOffset,
                        (int)position,
                        (int)fileSize,
                        false);

                    var movedHeader = entry.Header;
                    movedHeader.LocalFileHeaderOffset = position;
                    entry.Header = movedHeader;
                }

                if (headerNeedsUpdate)
                {
                    // Rewriting the header after the move puts the updated fields at the entry's
                    // new offset.
                    this.Stream.Seek(entry.Header.LocalFileHeaderOffset, SeekOrigin.Begin);
                    localFileRecord.Write(this.Writer);
                }

                position += fileSize;
            }
        }

        private void Align()
        {
            // The first pass only computes the new offsets; the second pass moves data from last
            // to first so that shifting right never overwrites entries not yet moved. Compacting
            // first closes any gaps, so every entry only shifts right.
            this.Compact();
            var entries = this.centralDirectory.Values.OrderBy(e => e.Header.LocalFileHeaderOffset).ToArray();
            uint[] newLocalFileHeaderOffset = new uint[entries.Length];
            uint[] additionalExtraFieldSize = new uint[entries.Length];

            uint position = 0;

            for (int i = 0; i < entries.Length; i++)
            {
                newLocalFileHeaderOffset[i] = position;
                var localFileRecord = this.GetLocalFileRecord(entries[i]);
                // oldOffset and newOffset begin equal; only stored entries are padded. For
                // example, a record ending at offset 30 is padded by 2 bytes to 32.
                uint oldOffset = position + (uint)localFileRecord.Size;
                uint newOffset = position + (uint)localFileRecord.Size;

                if (localFileRecord.Header.CompressionMethod == CompressionMethod.NoCompression)
                {
                    if (newOffset % 4 != 0)
                    {
                        newOffset = newOffset + 4 - (newOffset % 4);
                    }
                }

                // Padding is added to the local extra field, so the data start moves without any
                // change to the format.
                additionalExtraFieldSize[i] = newOffset - oldOffset;
                position += LocalFileSize(localFileRecord, entries[i], false) + additionalExtraFieldSize[i];
            }

            // The stream is grown before the moves, because shifting data right can run past the
            // current end.
            if (this.Stream.Length < position)
            {
                this.Stream.SetLength(position);
            }

            for (int i = entries.Length - 1; i >= 0; i--)
            {
                var localFileRecord = this.GetLocalFileRecord(entries[i]);

                int oldCompressedContentStart = (int)(entries[i].Header.LocalFileHeaderOffset + (uint)localFileRecord.Size);
                int newCompressedContentStart = (int)(newLocalFileHeaderOffset[i] + (uint)localFileRecord.Size + additionalExtraFieldSize[i]);

                // Only the compressed data is moved here; the header is rewritten with its
                // enlarged extra field just afterwards.
                this.Stream.Move(oldCompressedContentStart, newCompressedContentStart, (int)entries[i].Header.CompressedSize, false);

                var extraField = localFileRecord.ExtraField;
                Array.Resize(ref extraField, extraField.Length + (int)additionalExtraFieldSize[i]);
                localFileRecord.ExtraField = extraField;

                this.Stream.Seek(newLocalFileHeaderOffset[i], SeekOrigin.Begin);

                localFileRecord.Write(this.Writer);

                // The central extra field is made to mirror the local one, so the Matches check
                // below can compare the two records.
                entries[i].ExtraField = (byte[])localFileRecord.ExtraField.Clone();
                var updatedHeader = entries[i].Header;
                updatedHeader.LocalFileHeaderOffset = newLocalFileHeaderOffset[i];
                updatedHeader.ExtraFieldLength = (ushort)entries[i].ExtraField.Length;
                entries[i].Header = updatedHeader;

                if (!localFileRecord.Matches(entries[i], false))
                {
                    throw new InvalidDataException("The local file header and the file header in the central directory do not match");
                }
            }
        }

        private void WriteCentralDirectory()
        {
            // The central directory is always written directly after the last local record, and
            // the stream is then truncated, which drops any old trailing directory.
            var offset = this.GetFirstAvailableByte();
            this.Stream.Seek(offset, SeekOrigin.Begin);

            foreach (var cd in this.centralDirectory.Values)
            {
                cd.Write(this.Writer);
            }

            var endOfCentralDirectoryHeader = new EndOfCentralDirectoryHeader()
            {
                CentralDirectoryOffset = (uint)offset,
                CentralDirectoryRecords = (ushort)this.centralDirectory.Count,
                CentralDirectoryRecordsOnDisk = (ushort)this.centralDirectory.Count,
                CentralDirectoryStartDiskNumber = 0,
                DiskNumber = 0,
                Signature = EndOfCentralDirectoryHeader.Magic,
                Size = (uint)this.centralDirectory.Values.Sum(e => e.Size)
            };

            var endOfCentralDiectoryRecord = new EndOfCentralDirectoryRecord()
            {
                Header = endOfCentralDirectoryHeader,
                Comment = string.Empty
            };

            endOfCentralDiectoryRecord.Write(this.Writer);

            this.Stream.SetLength(this.Stream.Position);
        }

        private int GetFirstAvailableByte()
        {
            // Entries without data, which have an offset of uint.MaxValue, are skipped; an archive
            // with no data has its first free byte at zero.
            var entries = this.centralDirectory.Values.Where(e => e.Header.LocalFileHeaderOffset != uint.MaxValue).ToArray();

            if (entries.Length == 0)
            {
                return 0;
            }

            var first = entries.OrderByDescending(e => e.Header.LocalFileHeaderOffset).First();
            var localFileRecord = this.GetLocalFileRecord(first);

            return (int)(first.Header.LocalFileHeaderOffset + this.LocalFileSize(localFileRecord, first));
        }

        private uint LocalFileSize(LocalFileRecord local, CentralDirectoryFileRecord central, bool conservative = false)
        {
            // In conservative mode the data descriptor is only counted when the local header lacks
            // valid values, which keeps zeroing inside the entry's own bytes.
            uint result = (uint)local.Size + central.Header.CompressedSize;

            if ((local.Header.GeneralPurposeBitFlag & GeneralPurposeFlag.CrcAndSizeZeroInLocalFileHeader) != 0)
            {
                // crc32, compressed size and
                // uncompressed size are stored in the
                // data descriptor. The local file record
                // will not contain the data descriptor.
                // THe central directory entry will contain
                // these fields as well, but will contain
                // the valid values.
                bool hasValidLocalFileHeader = (local.Header.Crc32 != 0 && local.Header.CompressedSize != 0 && local.Header.UncompressedSize != 0);

                if (!conservative || !hasValidLocalFileHeader)
                {
                    result += (uint)Marshal.SizeOf<DataDescriptorHeader>();
                }

                // See Appendix APPENDIX - D of the zip file spec.

                // The data descriptor is below the compressed data.
                // The preceding signature bytes should also be counted against this file.
                if (!conservative)
                {
                    // These 4 bytes are the optional data descriptor signature.
                    result += 4;
                }
            }

            return result;
        }

        private Stream GetContent(CentralDirectoryFileRecord entry)
        {
            // Content starts after the variable-length local name and extra field, which can
            // differ from those in the central directory, so the local header is read.
            long contentStart = (long)entry.Header.LocalFileHeaderOffset + this.GetLocalFileRecordSize(entry);

            // The range is checked before the offset is narrowed to int, so corrupt offsets fail
            // with InvalidDataException instead of wrapping.
            if (contentStart + entry.Header.CompressedSize > this.Stream.Length || contentStart > int.MaxValue)
            {
                throw new InvalidDataException("The compressed data cannot extend beyond the size of the zip archive");
            }

            int localFileContentStart = (int)contentStart;

            var result = new SubStream(this.Stream, localFileContentStart, entry.Header.CompressedSize, true, true);

            result.Seek(0, SeekOrigin.Begin);

            switch (entry.Header.CompressionMethod)
            {
                case CompressionMethod.NoCompression:
                    return result;
                case CompressionMethod.Deflate:
                    return new DeflateStreamWithPosition(result, CompressionMode.Decompress);
            }

            throw new InvalidDataException(string.Format("The {0} compression method is not supported", entry.Header.CompressionMethod));
        }

        private int GetLocalFileRecordSize(CentralDirectoryFileRecord entry)
        {
            if (entry == null)
            {
                throw new ArgumentNullException("entry");
            }

            if (entry.Header.LocalFileHeaderOffset > this.Stream.Length)
            {
                throw new InvalidDataException("The local file header cannot be located beyond the end of the file");
            }

            if ((long)entry.Header.LocalFileHeaderOffset + LocalFileHeader.Size > this.Stream.Length)
            {
                throw new InvalidDataException("The local file header cannot extend beyond the end of the file");
            }

            int result = LocalFileHeader.Size;

            // The lock serialises the seek and read on the shared stream and guards the shared
            // header buffer.
            lock (this.Stream)
            {
                this.Stream.Seek(entry.Header.LocalFileHeaderOffset, SeekOrigin.Begin);
                this.Stream.Read(this.localFileHeader, 0, this.localFileHeader.Length);

                // The local header stores the name and extra field lengths as little-endian 16-bit
                // values; BitConverter assumes the platform byte order.
                result += BitConverter.ToUInt16(this.localFileHeader, LocalFileHeader.FileNameLengthOffset);
                result += BitConverter.ToUInt16(this.localFileHeader, LocalFileHeader.ExtraFieldLengthOffset);
            }

            return result;
        }

        private LocalFileRecord GetLocalFileRecord(CentralDirectoryFileRecord entry)
        {
            // Ensure that an invalid value of entry.Header.LocalFileHeaderOffset
            // does not cause an EndOfStreamException.
            if (entry == null)
            {
                throw new ArgumentNullException("entry");
            }

            if (entry.Header.LocalFileHeaderOffset > this.Stream.Length)
            {
                throw new InvalidDataException("The local file header cannot be located beyond the end of the file");
            }

            lock (this.Stream)
            {
                this.Stream.Seek(entry.Header.LocalFileHeaderOffset, SeekOrigin.Begin);

                try
                {
                    return LocalFileRecord.Read(this.Reader, this.ForceCP437AsUTF8);
                }
                catch (InvalidDataException ex)
                {
                    throw new InvalidDataException("Could not read the local file record for the entry " + entry.FileName + ". " + ex.Message, ex);
                }
            }
        }

        private Dictionary<string, CentralDirectoryFileRecord> ReadCentralDirectory()
        {
            var endOfCentralDirectoryRecord = this.GetEndOfCentralDirectoryRecord();
            var result = new Dictionary<string, CentralDirectoryFileRecord>();
            // The central directory must start before the end record, otherwise the reads below
            // would run into or past it.
            if (endOfCentralDirectoryRecord.Header.CentralDirectoryOffset > this.Stream.Length - endOfCentralDirectoryRecord.Size)
            {
                throw new InvalidDataException("The central directory cannot be located after the end of central directory record");
            }

            this.Stream.Seek(endOfCentralDirectoryRecord.Header.CentralDirectoryOffset, SeekOrigin.Begin);

            for (int i = 0; i < endOfCentralDirectoryRecord.Header.CentralDirectoryRecords; i++)
            {
                var record = CentralDirectoryFileRecord.Read(this.Reader, this.ForceCP437AsUTF8);

                if ((long)record.Header.LocalFileHeaderOffset + record.Header.CompressedSize > this.Stream.Length)
                {
                    throw new InvalidDataException("The entry " + record.FileName + " cannot extend beyond the end of the file");
                }

                if (result.ContainsKey(record.FileName))
                {
                    throw new InvalidDataException("The zip archive contains more than one entry named " + record.FileName + ".");
                }

                result.Add(record.FileName, record);
            }

            return result;
        }

        private EndOfCentralDirectoryRecord GetEndOfCentralDirectoryRecord()
        {
            // Check if the stream is large enoug to contain an end of central directory record
            var sizeOfEndOfCentralDirectoryHeader = Marshal.SizeOf<EndOfCentralDirectoryHeader>();
            if (this.Stream.Length < sizeOfEndOfCentralDirectoryHeader)
            {
                throw new InvalidDataException("The zip archive must at least contain an end of central directory record, but is not large enough to contain one.");
            }

            // Scan backwards from the end of the file for the end of central directory header.
            this.Stream.Seek(-sizeOfEndOfCentralDirectoryHeader + 4, SeekOrigin.End);

            var found = false;

            while (!found)
            {
                var headerSignature = this.Reader.ReadUInt32();
                // The reader advances by 4 bytes, so it steps back to stay on the candidate
                // position.
                this.Stream.Seek(-4, SeekOrigin.Current);

                if (headerSignature == EndOfCentralDirectoryHeader.Magic)
                {
                    found = true;
                    break;
                }

                if (this.Stream.Position <= 0)
                {
                    break;
                }

                this.Stream.Seek(-1, SeekOrigin.Current);
            }

            if (!found)
            {
                throw new InvalidDataException("No end of central directory record was found in the zip file.");
            }

            return EndOfCentralDirectoryRecord.Read(this.Reader);
        }

        private void EnsureNotDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("SlimZipFile");
            }
        }
    }
}
