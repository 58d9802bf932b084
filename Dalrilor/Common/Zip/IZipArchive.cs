using System;
using System.Collections.Generic;

namespace Dalrilor.Common.Zip
{
    /// <summary>
    /// Abstracts the complexity of reading and writing
    /// zip archives.
    /// </summary>
    public interface IZipArchive : IDisposable
    {
        /// <summary>
        /// Gets a value indicating whether the filesystem is read-only, and
        /// does not allow modifications.
        /// </summary>
        bool ReadOnly { get; }

        /// <summary>
        /// Gets the names of all files in the archive.
        /// </summary>
        IEnumerable<string> EntryNames { get; }

        /// <summary>
        /// Gets a value indicating whether the path points at a directory.
        /// </summary>
        /// <param name="name">
        /// The path to check.
        /// </param>
        /// <returns>
        /// <see langword="true"/> if the path points at a directory.
        /// </returns>
        bool IsDirectory(string name);

        /// <summary>
        /// Deletes a file in the archive.
        /// </summary>
        /// <param name="name">
        /// A path that describes a file that has to be deleted.
        /// </param>
        /// <exception cref="InvalidOperationException">
        /// The file archive is read-only.
        /// </exception>
        void DeleteEntry(string name);

        /// <summary>
        /// Creates a file in the archive.
        /// </summary>
        /// <param name="name">
        /// A path that describes the file that has to be created.
        /// </param>
        /// <param name="stream">
        /// A <see cref="System.IO.Stream"/> containing the contents of the file.
        /// </param>
        /// <exception cref="InvalidOperationException">
        /// The file archive is read-only.
        /// </exception>
        void CreateEntry(string name, System.IO.Stream stream);

        /// <summary>
        /// Creates a direcotry in the archive.
        /// </summary>
        /// <param name="name">
        /// A path that describes the directory that has to be created.
        /// </param>
        /// <exception cref="InvalidOperationException">
        /// The file archive is read-only.
        /// </exception>
        void CreateDirectory(string name);

        /// <summary>
        /// Opens a file in the archive.
        /// </summary>
        /// <param name="name">
        /// A path that describes a file or the entity that has to be opened.
        /// </param>
        /// <param name="options">
        /// Options that specify how the file should be opened.
        /// </param>
        /// <returns>
        /// A <see cref="System.IO.Stream"/> that represents the contents of the file. The
        /// file is closed when the stream is closed.
        /// </returns>
        System.IO.Stream GetEntryStream(string name, EntryOpenOptions options = EntryOpenOptions.None);

        /// <summary>
        /// Gets the path to which a symlink points.
        /// </summary>
        /// <param name="fileName">The path of the link.</param>
        /// <returns>The path to which the symlink points.</returns>
        string GetSymlinkTarget(string fileName);
    }
}
