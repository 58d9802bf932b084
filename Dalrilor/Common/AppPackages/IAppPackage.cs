namespace Dalrilor.Common.AppPackages
{
    using Dalrilor.Primitives;

    /// <summary>
    /// An application package (an .ipa or .apk file), or a summary of one.
    /// </summary>
    public interface IAppPackage
    {
        /// <summary>
        /// Gets the id of the application (bundle identifier or package name).
        /// </summary>
        string AppId { get; }

        /// <summary>
        /// Gets the version of the application, as the platform compares it.
        /// </summary>
        string Version { get; }

        /// <summary>
        /// Gets the version of the application, as it is shown to users.
        /// </summary>
        string VersionDisplayName { get; }

        /// <summary>
        /// Gets the operating system, lowest version and processors the package supports.
        /// </summary>
        DeviceConfiguration SupportedConfigurations { get; }

        /// <summary>
        /// Gets the name of the application, as it is shown to users.
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// Gets the icon of the application.
        /// </summary>
        ImageData AppIcon { get; }
    }
}
