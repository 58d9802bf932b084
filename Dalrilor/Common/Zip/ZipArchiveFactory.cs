using Dalrilor.Common.IO;
using System;
using System.IO;
using static Dalrilor.Common.IO.StreamExtensions;

namespace Dalrilor.Common.Zip
{
    /// <summary>
    /// Implements factory methods for <see cref="IZipArchive"/>.
    /// </summary>
    public static class ZipArchiveFactory
    {
        /// <summary>
        /// The Zip library used.
        /// </summary>
        public enum ZipLibrary
        {
            /// <summary>
            /// Use the default .Net <c>System.IO.Compression</c> library.
            /// </summary>
            DotNet,

            /// <summary>
            /// Use the <c>SlimZipFile</c> library.
            /// </summary>
            Slim
        }

        /// <summary>
        /// Initializes static members of the <see cref="ZipArchiveFactory"/> class.
        /// </summary>
        static ZipArchiveFactory()
        {
            // The lightweight engine is the default unless a caller changes it.
            DefaultLibrary = ZipLibrary.Slim;
        }

        /// <summary>
        /// Gets or sets the default library used. If no library is specified,
        /// this library is used.
        /// </summary>
        public static ZipLibrary DefaultLibrary { get; set; }

        /// <summary>
        /// Opens the specified <see cref="Stream"/> as a zip archive. Uses the default zip library,
        /// <see cref="DefaultLibrary"/>.
        /// </summary>
        /// <param name="stream">
        /// The stream to open.
        /// </param>
        /// <param name="readOnly">
        /// a value indicating whether the resulting archive should be read-only.
        /// </param>
        /// <returns>
        /// The zip archive.
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="stream"/> is <c>null</c>.</exception>
        public static IZipArchive Open(Stream stream, bool readOnly)
        {
            return Open(stream, readOnly, DefaultLibrary);
        }

        /// <summary>
        /// Opens the specified <see cref="Stream"/> as a zip archive. Uses the specified zip library.
        /// </summary>
        /// <param name="stream">
        /// The stream to open.
        /// </param>
        /// <param name="readOnly">
        /// a value indicating whether the resulting archive should be read-only.
        /// </param>
        /// <param name="library">
        /// The library to use. This parameter can be left out to use <see cref="DefaultLibrary"/>.
        /// </param>
        /// <returns>
        /// The zip archive.
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="stream"/> is <c>null</c>.</exception>
        public static IZipArchive Open(Stream stream, bool readOnly, ZipLibrary library)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            // EnsureValid reads the first two bytes and leaves the stream at offset 2, so the
            // position is reset before either engine reads it.
            EnsureValid(stream);

            if (stream.Position != 0)
            {
                stream.Seek(0, SeekOrigin.Begin);
            }

            switch (library)
            {
                case ZipLibrary.DotNet:
                    // Read-only maps to Read mode; otherwise Update mode is used, which the
                    // built-in library requires for editing existing archives.
                    return new DotNetZipArchive(stream, readOnly ? System.IO.Compression.ZipArchiveMode.Read : System.IO.Compression.ZipArchiveMode.Update);

                case ZipLibrary.Slim:
                    // The stream is left open when the archive is disposed; the caller keeps
                    // ownership of it.
                    return new SlimZipArchive(stream, readOnly, true);

                default:
                    throw new ArgumentOutOfRangeException(nameof(library));
            }
        }

        /// <summary>
        /// Creates a new zip archive on the specified stream.
        /// Uses the default zip library, <see cref="DefaultLibrary"/>.
        /// </summary>
        /// <param name="stream">
        /// The stream that will contain the zip archive.
        /// </param>
        /// <returns>
        /// The zip archive.
        /// </returns>
        public static IZipArchive Create(Stream stream)
        {
            return Create(stream, DefaultLibrary);
        }

        /// <summary>
        /// Creates a new zip archive on the specified stream.
        /// </summary>
        /// <param name="stream">
        /// The stream that will contain the zip archive.
        /// </param>
        /// <param name="library">
        /// The zip library to use.
        /// </param>
        /// <returns>
        /// The zip archive.
        /// </returns>
        public static IZipArchive Create(Stream stream, ZipLibrary library)
        {
            switch (library)
            {
                case ZipLibrary.DotNet:
                    return new DotNetZipArchive(stream, System.IO.Compression.ZipArchiveMode.Create);

                case ZipLibrary.Slim:
                    // The slim engine cannot open an empty stream, so an empty end of central
                    // directory record is written first.
                    SlimZipFile.CreateEmpty(stream);
                    return new SlimZipArchive(stream, false, true);

                default:
                    throw new ArgumentOutOfRangeException(nameof(library));
            }
        }

        /// <summary>
        /// Reorganizes a Zip file at the specified path to have the same order as the underlying entries,
        /// so that zip readers which do not support random access can read items from the file directly.
        /// Uses the default zip library, <see cref="DefaultLibrary"/>.
        /// </summary>
        /// <param name="path">
        /// The path to the file to reorganize.
        /// </param>
        /// <remarks>
        /// <para>
        /// Unfortunately, the .Net zip file class does not allow for creation of zip files where the order
        /// of entries match the file layout. For instance, it is very common for files to be deleted from
        /// a zip file, and their space not reclaimed. This results in a zip file where the order of
        /// central directory entries and the actual local files is different.
        /// </para>
        /// <para>
        /// This method allows you to normalize the zip file by updating all files in the file so that the
        /// entry order is the same as the file layout.
        /// </para>
        /// </remarks>
        public static void Reorganize(string path)
        {
            Reorganize(DefaultLibrary, path);
        }

        /// <summary>
        /// Reorganizes a Zip file at the specified path to have the same order as the underlying entries,
        /// so that zip readers which do not support random access can read items from the file directly.
        /// </summary>
        /// <param name="library">
        /// The zip library to use.
        /// </param>
        /// <param name="path">
        /// The path to the file to reorganize.
        /// </param>
        /// <remarks>
        /// <para>
        /// Unfortunately, the .Net zip file class does not allow for creation of zip files where the order
        /// of entries match the file layout. For instance, it is very common for files to be deleted from
        /// a zip file, and their space not reclaimed. This results in a zip file where the order of
        /// central directory entries and the actual local files is different.
        /// </para>
        /// <para>
        /// This method allows you to normalize the zip file by updating all files in the file so that the
        /// entry order is the same as the file layout.
        /// </para>
        /// </remarks>
        public static void Reorganize(ZipLibrary library, string path)
        {
            switch (library)
            {
                case ZipLibrary.DotNet:
                    ZipFileOrganizer.Reorganize(path);
                    break;

                // The slim engine compacts entries in file order when saving, so no separate
                // reorganisation is needed.
                case ZipLibrary.Slim:
                    // SlimZipArchive does not suffer from the problem
                    // of having to reorganize zip files, so this method
                    // does nothing.
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(library));
           }
        }

        /// <summary>
        /// Gets a value indicating whether the default zip library, <see cref="DefaultLibrary"/> will
        /// zip files create zip archives which can be read by zip readers which do not support
        /// random zip access.
        /// </summary>
        public static bool IsAligned()
        {
            return IsAligned(DefaultLibrary);
        }

        /// <summary>
        /// Gets a value indicating whether the default zip library, <see cref="DefaultLibrary"/> will
        /// zip files create zip archives which can be read by zip readers which do not support
        /// random zip access.
        /// </summary>
        /// <param name="library">
        /// The zip library to test. Use <see cref="DefaultLibrary"/> to test the default zip library.
        /// </param>
        public static bool IsAligned(ZipLibrary library)
        {
            switch (library)
            {
                case ZipLibrary.DotNet:
                    return false;

                case ZipLibrary.Slim:
                    // SlimZipArchive addresses that issue, and
                    // is compatible with zip readers which do no
                    // support the required random access.
                    return true;

                default:
                    throw new ArgumentOutOfRangeException(nameof(library));
            }
        }

        /// <summary>
        /// Checks the first 2 bytes of the stream, and generates an exception
        /// if the first two bytes are not PK.
        /// </summary>
        /// <param name="stream">
        /// The <see cref="Stream"/> whose format is checked to start with PK.
        /// </param>
        public static void EnsureValid(Stream stream)
        {
            if (!IsValid(stream))
            {
                stream.ThrowFileFormatException("zip archive");
            }
        }

        /// <summary>
        /// Verifies the first two bytes of the stream are PK.
        /// </summary>
        /// <param name="stream">
        /// The <see cref="Stream"/> whose format is checked to start with PK.
        /// </param>
        /// <returns>
        /// <c>true</c> if the stream contains a valid zip archive; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsValid(Stream stream)
        {
            // A null stream counts as invalid rather than an error, while a non-seekable stream
            // throws.
            if (stream == null)
            {
                return false;
            }

            if (!stream.CanSeek)
            {
                throw new ArgumentOutOfRangeException(nameof(stream), "The stream must be seekable");
            }

            stream.Seek(0, SeekOrigin.Begin);

            byte[] buffer = new byte[2];
            // A stream shorter than two bytes leaves zeros in the buffer, so it is reported as
            // invalid.
            stream.Read(buffer, 0, 2);

            // See the zip file format, section 4.3.15. Zipfile signature, 'PK'
            if (buffer[0] != 0x50 || buffer[1] != 0x4b)
            {
                return false;
            }

            return true;
        }
    }
}
