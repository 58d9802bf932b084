using System;
using Dalrilor.Primitives;
using Dalrilor.Common.AppPackages;
using System.IO;

namespace Dalrilor.iOS.Apps
{
    /// <summary>
    /// Opens and validates iOS application packages.
    /// </summary>
    public class IpaPackageFactory : IOsAppPackageFactory
    {
        /// <summary>
        /// Gets the default file extension for this package. The file extension includes the '.'
        /// character.
        /// </summary>
        /// <value>
        /// The default file extension for this package, including the leading '.' character.
        /// </value>
        public string Extension
        {
            // The extension includes the leading dot.
            get { return ".ipa"; }
        }

        /// <summary>
        /// Gets a value that identifies the mobile operating system that an application is compatible with.
        /// </summary>
        public MobileOperatingSystem OperatingSystem
        {
            // Always iOS; this factory opens no other platform's packages.
            get { return MobileOperatingSystem.iOS; }
        }

        /// <summary>
        /// Determines whether a file contains an IPA package.
        /// </summary>
        /// <param name="fileName">
        /// A <see cref="string" /> containing the name of the file.
        /// </param>
        /// <returns>
        /// A <see cref="bool" /> value indicating if the specified file is an iOS IPA file.
        /// </returns>
        public static bool IsValid(string fileName)
        {
            // Returns false for a missing file instead of throwing.
            return IpaPackage.IsValid(fileName);
        }

        /// <summary>
        /// Determines whether a stream contains an IPA package.
        /// </summary>
        /// <param name="stream">
        /// A <see cref="Stream" /> containing the IPA stream.
        /// </param>
        /// <returns>
        /// A <see cref="bool" /> value indicating if the specified file is an iOS IPA file.
        /// </returns>
        bool IOsAppPackageFactory.IsValid(Stream stream)
        {
            // Explicit interface implementation; it shares its validation with the static
            // overload.
            return IpaPackage.IsValid(stream);
        }

        /// <summary>
        /// Opens an application package stored in a <see cref="Stream"/>.
        /// </summary>
        /// <param name="stream">
        /// A <see cref="Stream"/> which contains a valid application package.
        /// </param>
        /// <param name="readOnly">
        /// A value indicating whether the <see cref="Stream"/> will be opened in read-only mode.
        /// If a stream is opened in read-only mode, the stream cannot be modified.
        /// </param>
        /// <returns>
        /// A <see cref="IAppPackage"/> which represents the application package.
        /// </returns>
        /// <exception cref="FileFormatException">
        /// <paramref name="stream"/> does not contain a valid application package.
        /// </exception>
        public virtual IAppPackage Open(Stream stream, bool readOnly)
        {
            // The caller keeps ownership of the stream.
            return IpaFactory.Open(stream, readOnly);
        }

        /// <summary>
        /// Opens an application package from the file system.
        /// </summary>
        /// <param name="path">
        /// The path of a valid IPA application package file.
        /// </param>
        /// <param name="readOnly">
        /// A value indicating whether the <see cref="Stream"/> will be opened in read-only mode.
        /// If a stream is opened in read-only mode, the stream cannot be modified.
        /// </param>
        /// <returns>
        /// A <see cref="IAppPackage"/> which represents the application package.
        /// </returns>
        /// <exception cref="FileFormatException">
        /// <paramref name="path"/> does not contain a valid application package.
        /// </exception>
        public virtual IAppPackage Open(string path, bool readOnly)
        {
            // Read-only mode opens the file for reading only, so a write attempt fails at the file
            // level as well.
            if (readOnly)
            {
                // ownsStream is true because the file stream is created here and belongs to the
                // package.
                return IpaFactory.Open(File.OpenRead(path), readOnly, true);
            }
            else
            {
                // A read-write open fails if another process holds the file.
                return IpaFactory.Open(File.Open(path, FileMode.Open, FileAccess.ReadWrite), readOnly, true);
            }
        }
    }
}
