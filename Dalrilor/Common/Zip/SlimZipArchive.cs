using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dalrilor.Common.Zip
{
    /// <summary>
    /// An <see cref="IZipArchive"/> on a <see cref="SlimZipFile"/>.
    /// </summary>
    public class SlimZipArchive : IZipArchive
    {
        private readonly SlimZipFile file;

        /// <summary>
        /// Initializes a new instance of the <see cref="SlimZipArchive"/> class.
        /// </summary>
        /// <param name="stream">The stream which holds the zip archive.</param>
        /// <param name="readOnly">Whether the archive is opened read-only.</param>
        /// <param name="leaveOpen">Whether <paramref name="stream"/> stays open when the archive is disposed.</param>
        public SlimZipArchive(Stream stream, bool readOnly, bool leaveOpen)
        {
            this.file = new SlimZipFile(stream, readOnly, leaveOpen);
        }

        /// <inheritdoc/>
        public bool ReadOnly
        {
            get { return this.file.ReadOnly; }
        }

        /// <inheritdoc/>
        public IEnumerable<string> EntryNames
        {
            get { return this.file.EntryNames; }
        }

        /// <inheritdoc/>
        public bool IsDirectory(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            // A directory is either stored as an entry ending with '/', or only implied by the
            // names of the entries below it.
            if (name.EndsWith("/", StringComparison.Ordinal))
            {
                return true;
            }

            var prefix = name + "/";
            return this.file.EntryNames.Any(e => e.StartsWith(prefix, StringComparison.Ordinal));
        }

        /// <inheritdoc/>
        public void DeleteEntry(string name)
        {
            this.file.Delete(name);
        }

        /// <inheritdoc/>
        public void CreateEntry(string name, Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            this.file.Add(name, stream);
        }

        /// <inheritdoc/>
        public void CreateDirectory(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            this.file.Add(name.EndsWith("/", StringComparison.Ordinal) ? name : name + "/", null);
        }

        /// <inheritdoc/>
        public Stream GetEntryStream(string name, EntryOpenOptions options)
        {
            if (options == EntryOpenOptions.Writable)
            {
                // The entry is edited in memory and written back when the stream is closed.
                var copy = new EntryStream(this.file, name);
                using (var current = this.file.GetContent(name))
                {
                    current.CopyTo(copy);
                }

                copy.Position = 0;
                return copy;
            }

            var content = this.file.GetContent(name);

            if (options != EntryOpenOptions.Seekable || content.CanSeek)
            {
                return content;
            }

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
            return this.file.GetSymlinkTarget(fileName);
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            this.file.Dispose();
        }

        private sealed class EntryStream : MemoryStream
        {
            private readonly SlimZipFile file;
            private readonly string name;

            public EntryStream(SlimZipFile file, string name)
            {
                this.file = file;
                this.name = name;
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing && this.CanRead)
                {
                    this.file.SetContent(this.name, new MemoryStream(this.ToArray()));
                }

                base.Dispose(disposing);
            }
        }
    }
}
