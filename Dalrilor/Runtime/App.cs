namespace Dalrilor.Runtime
{
    using Dalrilor.Common;
    using Dalrilor.Primitives;

    /// <summary>
    /// An application package kept in the application store, or an application installed on a
    /// device.
    /// </summary>
    public class App
    {
        /// <summary>
        /// Gets or sets the id of the application (bundle identifier or package name).
        /// </summary>
        public string AppId { get; set; }

        /// <summary>
        /// Gets or sets the version of the application, as the platform compares it.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the version of the application, as it is shown to users.
        /// </summary>
        public string VersionDisplayName { get; set; }

        /// <summary>
        /// Gets or sets the version of the test server built into an installed application.
        /// </summary>
        public string TestServerVersion { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether an installed application can be copied from
        /// the device.
        /// </summary>
        public bool CanDownloadFromDevice { get; set; }

        /// <summary>
        /// Gets or sets the path of the package file in the store.
        /// </summary>
        public string AppPath { get; set; }

        /// <summary>
        /// Gets or sets the icon of the application.
        /// </summary>
        public ImageData AppIcon { get; set; }

        /// <summary>
        /// Gets or sets the operating system, lowest version and processors the package supports.
        /// </summary>
        public DeviceConfiguration SupportedConfigurations { get; set; }
    }
}
