namespace Dalrilor.Common.AppPackages
{
    using System.IO;
    using Dalrilor.Primitives;

    /// <summary>
    /// Opens and checks the application packages of one platform.
    /// </summary>
    public interface IOsAppPackageFactory
    {
        /// <summary>
        /// Gets the file extension of the packages, with the leading dot (such as ".apk").
        /// </summary>
        string Extension { get; }

        /// <summary>
        /// Gets the operating system the packages are for.
        /// </summary>
        MobileOperatingSystem OperatingSystem { get; }

        /// <summary>
        /// Determines whether a stream holds a valid package.
        /// </summary>
        /// <param name="stream">The stream to check.</param>
        /// <returns><see langword="true"/> if the stream holds a valid package.</returns>
        bool IsValid(Stream stream);

        /// <summary>
        /// Opens a package from a stream.
        /// </summary>
        /// <param name="stream">The stream that holds the package.</param>
        /// <param name="readOnly">Whether to open the package read-only.</param>
        /// <returns>The package.</returns>
        IAppPackage Open(Stream stream, bool readOnly);

        /// <summary>
        /// Opens the package at a path.
        /// </summary>
        /// <param name="path">The path to the package.</param>
        /// <param name="readOnly">Whether to open the package read-only.</param>
        /// <returns>The package.</returns>
        IAppPackage Open(string path, bool readOnly);
    }
}
