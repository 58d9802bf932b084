using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// An interface for accessing a Dalrilor Test Server store on the local file system.
    /// </summary>
    public interface ITestServerStore
    {
        /// <summary>
        /// Gets the file system path for the Dalrilor Test Server store.
        /// </summary>
        string Path { get; }

        /// <summary>
        /// Reads, updates and/or writes a file with exclusive access.
        /// </summary>
        /// <param name="fileName">
        /// The full path to the file to read and write.
        /// </param>
        /// <param name="operation">
        /// A lambda which performs the updates on the file. The <see cref="Stream"/> is open with exclusive
        /// access (i.e. no other process, thread, etc can access the file during the operation). The operation
        /// should not close the <see cref="Stream"/>, or seek to any position you do not expect. The
        /// <see cref="Stream"/> is both readable and writeable, but the stream is positioned at the beginning
        /// of the file. If your operation changes the length of the underlying file, make sure use use the
        /// correct truncation and/or seeking logic. The stream is closed automatically once your operation
        /// is done.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that allows the user to cancel the operation.
        /// </param>
        /// <returns>
        /// A task which returns when the file has been written.
        /// </returns>
        Task UpdateWithExclusiveAccess(string fileName, Func<Stream, Task> operation, CancellationToken cancellationToken);

        /// <summary>
        /// Reads a file without any write access. The file is opened in a way that multiple readers can
        /// read the file simultaneously.
        /// </summary>
        /// <param name="fileName">
        /// The full path to the file to read.
        /// </param>
        /// <param name="operation">
        /// A lambda which handles the contents of the file. The <see cref="Stream"/> is open for reading,
        /// but no other threads and/or processes may write to the file while your lambda is executing.
        /// The <see cref="Stream"/> is readable but not writable, and the position of the stream is at the
        /// start of the file. The operation should not close the <see cref="Stream"/>, or seek to another
        /// position. The <see cref="Stream"/> is closed automatically once your operation is done.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that allows the user to cancel the operation.
        /// </param>
        /// <returns>
        /// A task which returns when your operation has completed.
        /// </returns>
        Task ReadWithSharedAccess(string fileName, Func<Stream, Task> operation, CancellationToken cancellationToken);

        /// <summary>
        /// Determines whether the specified file exists.
        /// </summary>
        /// <param name="fileName">
        /// The full path to the file to read.
        /// </param>
        /// <returns>
        /// <c>true</c> if the file exists, and is readable; otherwise <c>false</c>.
        /// </returns>
        bool Exists(string fileName);

        /// <summary>
        /// Deletes the specified file.
        /// </summary>
        /// <param name="fileName">
        /// The full path to the file to read.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that allows the user to cancel the operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which returns when the file has been deleted.
        /// </returns>
        Task Delete(string fileName, CancellationToken cancellationToken);
    }
}
