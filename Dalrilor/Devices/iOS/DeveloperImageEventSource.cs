using Microsoft.Extensions.Logging;

namespace Dalrilor.Devices.iOS
{
    /// <summary>
    /// Publishes events that occur when developer images are interrogated.
    /// </summary>
    public class DeveloperImageEventSource
    {
        /// <summary>
        /// Gets the static instance of the <see cref="DeveloperImageEventSource"/> class.
        /// </summary>
        public static DeveloperImageEventSource Instance { get; private set; } = new DeveloperImageEventSource();

        /// <summary>
        /// Gets or sets the logger that is used to register the events.
        /// </summary>
        public ILogger Logger { get; set; }

        /// <summary>
        /// Publishes an event that indicates that the developer image directory was not found.
        /// </summary>
        /// <param name="path">The name of the directory that was not found.</param>
        public void DeveloperImageDirectoryNotFound(string path)
        {
            // Every method checks the level first, so events cost nothing until a Logger is
            // assigned.
            if (IsEnabled(LogLevel.Error))
            {
                // This uses a positional "{0}" placeholder; the logging template treats it as a
                // parameter named "0".
                Logger.Log(LogLevel.Error, new EventId(9, nameof(DeveloperImageDirectoryNotFound)), "The directory {0} which should contain the developer images does not exist.", path);
            }
        }

        /// <summary>
        /// Publishes an event that indicates that a developer disk version could not be parsed.
        /// </summary>
        /// <param name="version">
        /// The value that could not be parsed.
        /// </param>
        public void CouldNotParseDeveloperDiskVersion(string version)
        {
            if (IsEnabled(LogLevel.Information))
            {
                // Event ids 9 to 13 identify these events in the log output; renumbering them
                // would break filters that key on the id.
                Logger.Log(LogLevel.Information, new EventId(10, nameof(CouldNotParseDeveloperDiskVersion)), "Could not parse the developer disk version {version}.", version);
            }
        }

        /// <summary>
        /// Publishes an event that indicates that a developer disk image was not found.
        /// </summary>
        /// <param name="folder">
        /// The folder in which the image was located.
        /// </param>
        /// <param name="name">
        /// The name of the file that was not found.
        /// </param>
        public void CouldNotFindDeveloperDiskFile(string folder, string name)
        {
            if (IsEnabled(LogLevel.Information))
            {
                Logger.Log(LogLevel.Information, new EventId(11, nameof(CouldNotFindDeveloperDiskFile)), "Could not find the image file {name} in {folder}.", name, folder);
            }
        }

        /// <summary>
        /// Publishes an event that indicates that a developer disk image signature file was not found.
        /// </summary>
        /// <param name="folder">
        /// The folder in which the image signature was located.
        /// </param>
        /// <param name="name">
        /// The name of the file that was not found.
        /// </param>
        public void CouldNotFindDeveloperDiskSignatureFile(string folder, string name)
        {
            if (IsEnabled(LogLevel.Information))
            {
                Logger.Log(LogLevel.Information, new EventId(12, nameof(CouldNotFindDeveloperDiskSignatureFile)), "Could not find the image signature file {name} in {folder}.", name, folder);
            }
        }

        /// <summary>
        /// Publishes an event that indicates that the developer disk image could not be found.
        /// </summary>
        /// <param name="version">The version of iOS for which the developer disk image was requested.</param>
        public void DeveloperImageNotFound(string version)
        {
            if (IsEnabled(LogLevel.Error))
            {
                Logger.Log(LogLevel.Error, new EventId(13, nameof(DeveloperImageNotFound)), "The developer image for iOS version {0} could not be found.", version);
            }
        }

        /// <summary>
        /// A null Logger disables all events instead of throwing, so the shared Instance works
        /// before any logger is set.
        /// </summary>
        private bool IsEnabled(LogLevel level)
        {
            return (this.Logger != null) && this.Logger.IsEnabled(level);
        }
    }
}
