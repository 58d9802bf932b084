namespace Dalrilor.iOS.Apps
{
    /// <summary>
    /// Represents an iOS bundle.
    /// </summary>
    public interface IBundle : IIpaPackage
    {
        /// <summary>
        /// Gets the root of the bundle; the directory where all files are stored.
        /// </summary>
        string Root { get; }

        /// <summary>
        /// Gets a value indicating whether this bundle is an application extension
        /// (as opposed to an application).
        /// </summary>
        bool IsApplicationExtension { get; }
    }
}
