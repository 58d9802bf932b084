/*
 * Keeps files in one directory and controls access to each file name with an async reader-writer
 * lock: many concurrent readers or one writer per name. The locks are created on demand in a
 * dictionary guarded by a plain monitor, and Delete drops the dictionary entry after it deletes
 * the file. The public constructors create the directory if it is absent. The protected
 * parameterless constructor leaves Path unset for a derived class to assign.
 */
namespace Dalrilor.Runtime
{
    using Nito.AsyncEx;
    using Dalrilor.Common;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Stores test server files in a folder on disk.
    /// </summary>
    public class TestServerStore : ITestServerStore
    {
        /// <summary>
        /// Guards sharedLocks and is held only for dictionary lookups, never across an await.
        /// </summary>
        private readonly object syncLock = new object();

        /// <summary>
        /// Keyed by the file name exactly as passed, using the default ordinal case-sensitive
        /// comparer, so "a.apk" and "A.apk" get separate locks.
        /// </summary>
        private readonly Dictionary<string, AsyncReaderWriterLock> sharedLocks = new Dictionary<string, AsyncReaderWriterLock>();

        public TestServerStore(ISettings settings)
            : this(settings?.GetCalabashTestServerFolder())
        {
        }

        public TestServerStore(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            this.Path = path;

            // Directory.CreateDirectory also creates any missing parent directories.
            if (!Directory.Exists(this.Path))
            {
                Directory.CreateDirectory(this.Path);
            }
        }

        protected TestServerStore()
        {
        }

        public string Path { get; protected set; }

        public async Task UpdateWithExclusiveAccess(string fileName, Func<Stream, Task> operation, CancellationToken cancellationToken)
        {
            if (operation == null)
            {
                throw new ArgumentNullException(nameof(operation));
            }

            // The writer lock excludes other readers and writers of this name within this store
            // instance, while FileShare.None also blocks other handles to the file. OpenOrCreate
            // keeps existing bytes, so the operation must truncate if it wants a fresh file.
            using (await this.GetReaderWriterLock(fileName).WriterLockAsync(cancellationToken).ConfigureAwait(false))
            {
                using (Stream stream = File.Open(this.GetFullName(fileName), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
                {
                    await operation(stream).ConfigureAwait(false);
                }
            }
        }

        public async Task ReadWithSharedAccess(string fileName, Func<Stream, Task> operation, CancellationToken cancellationToken)
        {
            if (operation == null)
            {
                throw new ArgumentNullException(nameof(operation));
            }

            using (await this.GetReaderWriterLock(fileName).ReaderLockAsync(cancellationToken).ConfigureAwait(false))
            {
                // FileMode.Open throws FileNotFoundException for a missing file, and the using
                // still releases the reader lock on the way out.
                using (Stream stream = File.Open(this.GetFullName(fileName), FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    await operation(stream).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Takes no lock, so the answer can change before the caller acts on it.
        /// </summary>
        public bool Exists(string fileName) => File.Exists(this.GetFullName(fileName));

        public async Task Delete(string fileName, CancellationToken cancellationToken)
        {
            using (await this.GetReaderWriterLock(fileName).WriterLockAsync(cancellationToken).ConfigureAwait(false))
            {
                File.Delete(this.GetFullName(fileName));
            }

            // Removing the entry after the delete keeps the dictionary from growing with names
            // that no longer exist. The next access to that name creates a fresh lock.
            lock (this.syncLock)
            {
                if (this.sharedLocks.ContainsKey(fileName))
                {
                    this.sharedLocks.Remove(fileName);
                }
            }
        }

        private AsyncReaderWriterLock GetReaderWriterLock(string fileName)
        {
            lock (this.syncLock)
            {
                if (!this.sharedLocks.ContainsKey(fileName))
                {
                    // Lazily creates the lock inside the monitor, so two callers racing on a new
                    // name both receive the same instance.
                    this.sharedLocks.Add(fileName, new AsyncReaderWriterLock());
                }

                return this.sharedLocks[fileName];
            }
        }

        private string GetFullName(string fileName) => System.IO.Path.Combine(this.Path, fileName);
    }
}
