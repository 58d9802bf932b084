/*
 * Adapts the ZipArchive of System.IO.Compression to IZipArchive, addressing entries by their full
 * names. Every change, including opening an entry for writing, first passes EnsureNotReadOnly.
 * Lookups go through GetEntry, which turns an unknown name into an exception instead of null.
 * Directories are entries whose names end in '/', or are only implied by entries below them.
 */
using Dalrilor.Common.Unix;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace Dalrilor.Common.Zip
{
    /// <summary>
    /// An <see cref="IZipArchive"/> on the <see cref="ZipArchive"/> class of
    /// <c>System.IO.Compression</c>. The stream is left open when the archive is disposed.
    /// </summary>
    public class DotNetZipArchive : IZipArchive
    {
        private readonly ZipArchive archive;

        /// <summary>
        /// Initializes a new instance of the <see cref="DotNetZipArchive"/> class.
        /// </summary>
        /// <param name="stream">The stream which holds (or will hold) the zip archive.</param>
        /// <param name="mode">How the archive is opened; <see cref="ZipArchiveMode.Read"/> makes it read-only.</param>
        public DotNetZipArchive(Stream stream, ZipArchiveMode mode)
        {
            this.archive = new ZipArchive(stream, mode, true);
        }

        /// <inheritdoc/>
        public bool ReadOnly
        {
            // Only Read mode counts as read-only; Create and Update both allow changes.
            get { return this.archive.Mode == ZipArchiveMode.Read; }
        }

        /// <inheritdoc/>
        public IEnumerable<string> EntryNames
        {
            get { return this.archive.Entries.Select(e => e.FullName); }
        }

        /// <inheritdoc/>
        public bool IsDirectory(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            // A name ending in '/' is a directory even when no such entry exists.
            if (name.EndsWith("/", StringComparison.Ordinal))
            {
                return true;
            }

            // The added slash keeps "docs" from matching "docsx/file" while still matching
            // "docs/readme.txt".
            var prefix = name + "/";
            return this.archive.Entries.Any(e => e.FullName.StartsWith(prefix, StringComparison.Ordinal));
        }

        /// <inheritdoc/>
        public void DeleteEntry(string name)
        {
            // The mode check comes before the lookup, so a read-only archive throws
            // InvalidOperationException even for a missing name.
            this.EnsureNotReadOnly();
            this.GetEntry(name).Delete();
        }

        /// <inheritdoc/>
        public void CreateEntry(string name, Stream stream)
        {
            this.EnsureNotReadOnly();

            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            // An existing entry of that name is replaced, not doubled.
            this.archive.GetEntry(name)?.Delete();

            // Disposing the entry stream finishes the entry; the copy starts at the caller's
            // current position in the stream.
            using (var entryStream = this.archive.CreateEntry(name).Open())
            {
                stream.CopyTo(entryStream);
            }
        }

        /// <inheritdoc/>
        public void CreateDirectory(string name)
        {
            this.EnsureNotReadOnly();

            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            // Only the trailing slash marks a directory, so "img" is stored as "img/".
            this.archive.CreateEntry(name.EndsWith("/", StringComparison.Ordinal) ? name : name + "/");
        }

        /// <inheritdoc/>
        public Stream GetEntryStream(string name, EntryOpenOptions options)
        {
            var entry = this.GetEntry(name);

            // A writable open returns the archive's own entry stream and ignores seeking.
            if (options == EntryOpenOptions.Writable)
            {
                this.EnsureNotReadOnly();
                return entry.Open();
            }

            var content = entry.Open();

            // The stream is returned as is unless Seekable was asked for and it cannot seek.
            if (options != EntryOpenOptions.Seekable || content.CanSeek)
            {
                return content;
            }

            // The whole entry is buffered in memory, the original stream is disposed, and the copy
            // is rewound so the caller reads from the start.
            using (content)
            {
                var result = new MemoryStream();
                content.CopyTo(result);
                result.Position = 0;
                return result;
            }
        }

        /// <inheritdoc/>
        public string GetSymlinkTarget(string fileName)
        {
            var entry = this.GetEntry(fileName);

            // The upper 16 bits of the external attributes hold the Unix mode of the entry.
            FileType fileType;
            Permissions permissions;
            // The cast to uint makes the shift fill with zeros, so 0x80000000 gives 0x8000 instead
            // of a negative value.
            AttributeParser.Parse((uint)entry.ExternalAttributes >> 16, out fileType, out permissions);

            // A non-symlink entry yields null; for a symlink, the entry data is the target, read
            // as UTF-8.
            if (fileType != FileType.S_IFLNK)
            {
                return null;
            }

            using (var reader = new StreamReader(entry.Open(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            this.archive.Dispose();
        }

        /// <summary>
        /// Never returns null: a null name gives ArgumentNullException and an unknown one
        /// ArgumentOutOfRangeException.
        /// </summary>
        private ZipArchiveEntry GetEntry(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            var entry = this.archive.GetEntry(name);

            if (entry == null)
            {
                throw new ArgumentOutOfRangeException(nameof(name), "There is no entry named " + name + " in this zip file.");
            }

            return entry;
        }

        private void EnsureNotReadOnly()
        {
            if (this.ReadOnly)
            {
                throw new InvalidOperationException("The zip archive was opened read-only.");
            }
        }
    }
}
