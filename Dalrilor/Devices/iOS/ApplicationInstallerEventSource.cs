/*
 * Writes Information-level log entries for the stages of an app installation through one shared
 * instance. Each entry carries the package path and a device name, and nothing is logged until a
 * Logger that accepts Information is assigned. Event ids 1 to 6 each belong to one method.
 * ApplicationInstaller passes its udid as the device name.
 */
using Microsoft.Extensions.Logging;

namespace Dalrilor.Devices.iOS
{
    internal class ApplicationInstallerEventSource
    {
        /// <summary>
        /// The one shared instance; assigning Logger on it configures logging for every installer.
        /// </summary>
        public static ApplicationInstallerEventSource Instance { get; private set; } = new ApplicationInstallerEventSource();

        /// <summary>
        /// Gets or sets the <see cref="ILogger"/> used to log events
        /// for application installation.
        /// </summary>
        public ILogger Logger { get; set; }

        /// <summary>
        /// Event 1, logged before the staging folder is created and the package is uploaded.
        /// </summary>
        public void UploadingApplication(string path, string deviceName)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(1, nameof(UploadingApplication)), "Uploading application '{0}' to device '{1}'", path, deviceName);
            }
        }

        /// <summary>
        /// Logged after the upload, just before syslog capture starts.
        /// </summary>
        public void StartCapturingSyslog(string path, string deviceName)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(2, nameof(StartCapturingSyslog)), "Start capturing syslog events for installation of application '{0}' to device '{1}'", path, deviceName);
            }
        }

        /// <summary>
        /// Indicates that the installation request is being sent.
        /// </summary>
        /// <param name="path">The path of the package.</param>
        /// <param name="deviceName">The name of the device to which the package is installed.</param>
        public void InstallingApplication(string path, string deviceName)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(3, nameof(InstallingApplication)), "Sending installation request for application '{0}' to device '{1}'", path, deviceName);
            }
        }

        /// <summary>
        /// Events 4 and 5 mark the start of the wait for the installation complete notification and
        /// its arrival.
        /// </summary>
        public void WaitingForInstallationCompleteNotification(string path, string deviceName)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(4, nameof(WaitingForInstallationCompleteNotification)), "Waiting for installation complete notification for installation of application '{0}' on device '{1}'", path, deviceName);
            }
        }

        public void GotInstallationCompleteNotification(string path, string deviceName)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(5, nameof(GotInstallationCompleteNotification)), "Got installation complete notification for installation of application '{0}' on device '{1}'", path, deviceName);
            }
        }

        /// <summary>
        /// Logged once the wait for late syslog messages ends, before the installer's connections
        /// are disposed.
        /// </summary>
        public void StoppedMonitoringSyslog(string path, string deviceName)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(6, nameof(StoppedMonitoringSyslog)), "Stopped monitoring syslog events for installation of application '{0}' on device '{1}'", path, deviceName);
            }
        }

        /// <summary>
        /// Checks for null first, so a missing Logger silently disables these events instead of
        /// throwing.
        /// </summary>
        private bool IsEnabled(LogLevel level) => this.Logger != null && this.Logger.IsEnabled(level);
    }
}
