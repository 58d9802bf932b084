using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dalrilor.Common.Zip
{
    /// <summary>
    /// Represents a subset of an <see cref="IZipArchive"/>.
    /// </summary>
    public class SubZipArchive : IZipArchive
    {
        /// <summary>
        /// The inner archive is not owned and is never disposed by this class.
        /// </summary>
        private IZipArchive inner;
        private string root;
        private bool disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="SubZipArchive"/> class.
        /// </summary>
        /// <param name="inner">
        /// The <see cref="IZipArchive"/> which represents this sub archive.
        /// </param>
        /// <param name="root">
        /// The root at which this sub archive starts. This path must end with a '/'.
        /// </param>
        public SubZipArchive(IZipArchive inner, string root)
        {
            if (inner == null)
            {
                throw new ArgumentNullException(nameof(inner));
            }

            if (root == null)
            {
                throw new ArgumentNullException(nameof(root));
            }

            if (!root.EndsWith("/"))
            {
                throw new ArgumentOutOfRangeException(nameof(root));
            }

            this.inner = inner;
            this.root = root;
        }

        /// <inheritdoc/>
        public IEnumerable<string> EntryNames
        {
            get
            {
                this.EnsureNotDiposed();

                // The root directory entry itself is excluded, so it never shows up as an empty
                // name.
                return this.inner.EntryNames
                    .Where(entryName => entryName.StartsWith(this.root) && (entryName != this.root))
                    .Select(entryName => entryName.Substring(this.root.Length));
            }
        }

        /// <inheritdoc/>
        public bool ReadOnly
        {
            get
            {
                this.EnsureNotDiposed();
                return this.inner.ReadOnly;
            }
        }

        /// <inheritdoc/>
        public void CreateDirectory(string name)
        {
            this.EnsureNotDiposed();
            this.inner.CreateDirectory(this.root + name);
        }

        /// <inheritdoc/>
        public void CreateEntry(string name, Stream stream)
        {
            this.EnsureNotDiposed();
            this.inner.CreateEntry(this.root + name, stream);
        }

        /// <inheritdoc/>
        public void DeleteEntry(string name)
        {
            this.EnsureNotDiposed();
            this.inner.DeleteEntry(this.root + name);
        }

        /// <inheritdoc/>
        public Stream GetEntryStream(string name, EntryOpenOptions options)
        {
            this.EnsureNotDiposed();
            return this.inner.GetEntryStream(this.root + name, options);
        }

        /// <inheritdoc/>
        public string GetSymlinkTarget(string fileName)
        {
            this.EnsureNotDiposed();
            return this.inner.GetSymlinkTarget(this.root + fileName);
        }

        /// <inheritdoc/>
        public bool IsDirectory(string name)
        {
            // Unlike the other members, this one does not check for disposal.
            return this.inner.IsDirectory(this.root + name);
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            // We explicitly don't dispose of the inner
            // IZipEntry because this class doesn't 'own' it.
            this.disposed = true;
        }

        /// <summary>
        /// If this <see cref="SubZipArchive"/> is disposed, raises an <see cref="ObjectDisposedException"/>.
        /// </summary>
        protected void EnsureNotDiposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(nameof(SubZipArchive));
            }
        }
    }
}
