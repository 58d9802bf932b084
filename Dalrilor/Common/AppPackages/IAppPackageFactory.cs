namespace Dalrilor.Common.AppPackages
{
    using System.IO;
    using Dalrilor.Primitives;

    /// <summary>
    /// Opens and checks application packages of every platform; implemented by
    /// <see cref="AppPackageFactory"/>.
    /// </summary>
    public interface IAppPackageFactory
    {
        /// <summary>
        /// Determines whether a file is a valid package for an operating system.
        /// </summary>
        /// <param name="fileName">The path to the file.</param>
        /// <param name="operatingSystem">The operating system, or
        /// <see cref="MobileOperatingSystem.Unknown"/> to accept any.</param>
        /// <returns><see langword="true"/> if the file is a valid package.</returns>
        bool IsValid(string fileName, MobileOperatingSystem operatingSystem);

        /// <summary>
        /// Opens the package at a path, choosing the platform by the file extension.
        /// </summary>
        /// <param name="path">The path to the package.</param>
        /// <param name="readOnly">Whether to open the package read-only.</param>
        /// <returns>The package.</returns>
        IAppPackage Open(string path, bool readOnly);

        /// <summary>
        /// Reads the id, versions, name, icon and supported configurations of a package, choosing
        /// the platform by the file extension.
        /// </summary>
        /// <param name="stream">The stream that holds the package.</param>
        /// <param name="extension">The file extension, with the leading dot (such as ".ipa").</param>
        /// <returns>A summary of the package, which holds no open resources.</returns>
        IAppPackage GetSummary(Stream stream, string extension);
    }
}
