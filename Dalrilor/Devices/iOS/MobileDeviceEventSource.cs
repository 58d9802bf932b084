/*
 * Logs device operations: image mounting, app launch and debugging, installation, file deletion
 * and device listing. It works through a shared Instance and a Logger set by the host. Each method
 * gates on its level through IsEnabled, so every call does nothing while Logger is null. Unlike
 * the other event sources here, the class is public, so code outside this assembly can call it or
 * assign its Logger. EventIds are distinct within the class: 1 to 8, 14, and 16 to 21.
 */
using iMobileDevice.Lockdown;
using Microsoft.Extensions.Logging;

namespace Dalrilor.Devices.iOS
{
    public class MobileDeviceEventSource
    {
        public static MobileDeviceEventSource Instance { get; private set; } = new MobileDeviceEventSource();

        public ILogger Logger { get; set; }

        /// <summary>
        /// Debug level because it writes the raw progress XML; when Debug is disabled the Log call
        /// is skipped entirely.
        /// </summary>
        public void InstallationProgressReport(string xml)
        {
            if (this.IsEnabled(LogLevel.Debug))
            {
                this.Logger.Log(
                    LogLevel.Debug,
                    new EventId(1, nameof(InstallationProgressReport)),
                    "Receiving installation progress report: {0}",
                    xml);
            }
        }

        /// <summary>
        /// Mounting and mounted both log at Information, so matching the two entries by path shows
        /// whether a mount completed.
        /// </summary>
        public void MountedImage(string path, string signaturePath, string imageType)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(2, nameof(MountedImage)), "Mounted image {0}", path, signaturePath, imageType);
            }
        }

        public void MountingImage(string path, string signaturePath, string imageType)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(3, nameof(MountingImage)), "Mounting image {0}", path, signaturePath, imageType);
            }
        }

        /// <summary>
        /// One of four Information events, one for each step of running an app under a debugger:
        /// start, attach, continue, detach; each takes only the app path.
        /// </summary>
        public void StartingApplication(string appPath)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(4, nameof(StartingApplication)), "Starting application {0}", appPath);
            }
        }

        public void AttachingDebugger(string appPath)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(5, nameof(AttachingDebugger)), "Attaching to application {0}", appPath);
            }
        }

        public void ContinuingApplication(string appPath)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(6, nameof(ContinuingApplication)), "Continuing application {0}", appPath);
            }
        }

        public void DetachingDebugger(string appPath)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(LogLevel.Information, new EventId(7, nameof(DetachingDebugger)), "Detaching from application {0}", appPath);
            }
        }

        /// <summary>
        /// Logged at Information rather than Error; the LockdownError enum value is turned into
        /// text by the logger's formatting.
        /// </summary>
        public void ListDeviceLockdownException(string udid, LockdownError error)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(
                    LogLevel.Information,
                    new EventId(8, nameof(ListDeviceLockdownException)),
                    "Connecting to the device {0} failed to lockdown exception {1}",
                    udid,
                    error);
            }
        }

        /// <summary>
        /// Error level, with the message naming the missing developer image as the reason the feed
        /// could not be created.
        /// </summary>
        public void ScreenShotFeedFailedDeveloperImageNotFound(string deviceId)
        {
            if (this.IsEnabled(LogLevel.Error))
            {
                this.Logger.Log(
                    LogLevel.Error,
                    new EventId(14, nameof(ScreenShotFeedFailedDeveloperImageNotFound)),
                    "The screenshot feed could not be created for device {0} because the developer image was not found.",
                    deviceId);
            }
        }

        /// <summary>
        /// Arguments fill {0} to {3} in order: path, deviceName, the installation proxy's
        /// errorCode, then syslogMessages.
        /// </summary>
        public void InstallAppFailed(string path, string deviceName, string errorCode, string syslogMessages)
        {
            if (this.IsEnabled(LogLevel.Error))
            {
                this.Logger.Log(
                    LogLevel.Error,
                    new EventId(16, nameof(InstallAppFailed)),
                    "Failed to install application {0} on device {1}. The installation proxy returned {2}; the syslog entries where {3}.", path, deviceName, errorCode, syslogMessages);
            }
        }

        /// <summary>
        /// Failed deletions log as Warning while successful ones log at Debug, so a logger set to
        /// Information shows only the failures.
        /// </summary>
        public void DeleteFileFailed(string path, string deviceName)
        {
            if (this.IsEnabled(LogLevel.Warning))
            {
                this.Logger.Log(LogLevel.Warning, new EventId(17, nameof(DeleteFileFailed)), "Failed to delete file {0} on device {1}", path, deviceName);
            }
        }

        public void DeleteDirectoryFailed(string path, string deviceName)
        {
            if (this.IsEnabled(LogLevel.Warning))
            {
                this.Logger.Log(LogLevel.Warning, new EventId(18, nameof(DeleteDirectoryFailed)), "Failed to delete directory {0} on device {1}", path, deviceName);
            }
        }

        public void DeleteFileSucceeded(string path, string deviceName)
        {
            if (this.IsEnabled(LogLevel.Debug))
            {
                this.Logger.Log(LogLevel.Debug, new EventId(19, nameof(DeleteFileSucceeded)), "Deleted file {0} on device {1}", path, deviceName);
            }
        }

        public void DeleteDirectorySucceeded(string path, string deviceName)
        {
            if (this.IsEnabled(LogLevel.Debug))
            {
                this.Logger.Log(LogLevel.Debug, new EventId(20, nameof(DeleteDirectorySucceeded)), "Deleted directory {0} on device {1}", path, deviceName);
            }
        }

        /// <summary>
        /// Separates a device that is no longer available from one whose lockdown connection
        /// failed, which ListDeviceLockdownException covers.
        /// </summary>
        public void ListDeviceMissing(string udid)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.Log(
                    LogLevel.Information,
                    new EventId(21, nameof(ListDeviceMissing)),
                    "Connecting to the device {0} failed because the device is no longer available",
                    udid);
            }
        }

        private bool IsEnabled(LogLevel level)
        {
            // The null check short-circuits, so no method touches Logger before one is assigned.
            return this.Logger != null && this.Logger.IsEnabled(level);
        }
    }
}
