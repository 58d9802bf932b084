namespace Dalrilor.Devices.iOS
{
    /// <summary>
    /// An app installed on an iOS device, as reported by the installation proxy.
    /// </summary>
    public interface IInstalledApp
    {
        /// <summary>
        /// Gets the path of the app bundle on the device.
        /// </summary>
        string Path { get; }

        /// <summary>
        /// Gets the bundle identifier of the app.
        /// </summary>
        string BundleIdentifier { get; }

        /// <summary>
        /// Gets the name of the executable of the app.
        /// </summary>
        string BundleExecutable { get; }

        /// <summary>
        /// Gets the path of the data container of the app on the device.
        /// </summary>
        string Container { get; }
    }
}
