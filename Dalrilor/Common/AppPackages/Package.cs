/*
 * Base for app packages stored as zip archives; it wraps an IZipArchive and guards it with
 * disposed and read-only checks. Subclasses are built either from a stream, which
 * ZipArchiveFactory opens as an archive, or from an existing archive. Entry operations reach the
 * archive only after EnsureNotDisposed passes, and changes also need EnsureNotReadOnly to pass.
 * Dispose releases the archive, and closes the stream only when the package was told it owns it.
 */
namespace Dalrilor.Common.AppPackages
{
    using Dalrilor.Common.Zip;
    using System;
    using System.IO;

    public abstract class Package : IDisposable
    {
        private string allocationStackTrace;
        private bool disposed;
        /// <summary>
        /// When false, the caller keeps ownership of the stream and must close it after disposing
        /// the package.
        /// </summary>
        private bool ownsStream;
        private IZipArchive archive;

        /// <summary>
        /// The single-argument form opens the package read-only and leaves the stream owned by the
        /// caller.
        /// </summary>
        public Package(Stream stream) : this(stream, true, false)
        {
        }

        public Package(Stream stream, bool readOnly, bool ownsStream = false)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            this.ReadOnly = readOnly;
            this.Stream = stream;
            this.ownsStream = ownsStream;
            this.Archive = ZipArchiveFactory.Open(stream, readOnly);
            this.allocationStackTrace = Environment.StackTrace.ToString();
        }

        /// <summary>
        /// No stream is kept here, and ownsStream stays false, so Dispose has only the archive to
        /// release.
        /// </summary>
        protected Package(IZipArchive archive, bool readOnly)
        {
            if (archive == null)
            {
                throw new ArgumentNullException(nameof(archive));
            }

            this.ReadOnly = readOnly;
            this.Stream = null;
            this.Archive = archive;
        }

        public abstract Dalrilor.Primitives.DeviceConfiguration SupportedConfigurations
        {
            get;
        }

        public bool ReadOnly { get; protected set; }

        public Stream Stream { get; protected set; }

        /// <summary>
        /// Reading Archive after disposal throws ObjectDisposedException, so every member that goes
        /// through this property is guarded.
        /// </summary>
        public IZipArchive Archive
        {
            get
            {
                this.EnsureNotDisposed();
                return archive;
            }

            private set => archive = value;
        }

        public void DeleteEntry(string name)
        {
            this.EnsureNotDisposed();
            this.EnsureNotReadOnly();

            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            this.Archive.DeleteEntry(name);
        }

        public void CreateEntry(string name, Stream stream)
        {
            this.EnsureNotDisposed();
            this.EnsureNotReadOnly();

            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            // Callers that have just written the content must rewind the stream first; a stream at
            // position 10 is refused with ArgumentOutOfRangeException.
            if (stream.Position != 0)
            {
                throw new ArgumentOutOfRangeException(nameof(stream), "The position of the stream must be 0");
            }

            this.Archive.CreateEntry(name, stream);
        }

        /// <summary>
        /// Gets an entry in the package.
        /// </summary>
        /// <param name="name">
        /// The name of the entry to get.
        /// </param>
        /// <param name="options">
        /// The <see cref="EntryOpenOptions"/> to use.
        /// </param>
        /// <returns>
        /// A <see cref="Stream"/> which can be used to read the content of the entry.
        /// </returns>
        public Stream GetEntryStream(string name, EntryOpenOptions options = EntryOpenOptions.None)
        {
            this.EnsureNotDisposed();

            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            // The read-only check runs only when options equals Writable exactly; any other value
            // opens the entry without it.
            if (options == EntryOpenOptions.Writable)
            {
                this.EnsureNotReadOnly();
            }

            return this.Archive.GetEntryStream(name, options);
        }

        public void Dispose()
        {
            this.Dispose(true);

            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }

            // This runs before disposed is set, so the guarded Archive getter can still be read
            // here.
            if (this.Archive != null)
            {
                this.Archive.Dispose();
                this.Archive = null;
            }

            if (this.ownsStream && this.Stream != null)
            {
                this.Stream.Dispose();
            }

            this.Stream = null;

            // Set last, so a second Dispose returns early and later guarded calls throw
            // ObjectDisposedException.
            this.disposed = true;
        }

        protected void EnsureNotDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(this.GetType().Name);
            }
        }

        protected void EnsureNotReadOnly()
        {
            if (this.ReadOnly)
            {
                throw new InvalidOperationException("The " + this.GetType().Name + " was opened in read only mode. You cannot make any changes to this object.");
            }
        }
    }
}
