using System;
using System.Collections.Generic;

namespace Dalrilor.Common
{
    /// <summary>
    /// Environment-level settings.
    /// </summary>
    public interface ISettings
    {
        /// <summary>
        /// Gets or sets a value indicating whether the current application
        /// is running in debug mode.
        /// </summary>
        bool DebugMode { get; set; }

        /// <summary>
        /// Gets the directory in which Android ADB is installed.
        /// </summary>
        string AndroidAdbPath { get; }

        /// <summary>
        /// Gets the directory in which the Android USB drivers are installed.
        /// </summary>
        string AndroidUsbDriverPath { get; }

        /// <summary>
        /// Gets the directory in which Dalrilor is installed.
        /// </summary>
        string InstallDir { get; }

        /// <summary>
        /// Gets the directory in which assemblies for the current application
        /// are installed.
        /// </summary>
        string AssemblyDir { get; }

        /// <summary>
        /// Gets the directory in which Apple devide drivers are installed.
        /// </summary>
        string MobileDeviceDir { get; }

        /// <summary>
        /// Gets the directory in which the iPhone Developer Disks are installed.
        /// </summary>
        string DeveloperDiskDir { get; }

        /// <summary>
        /// Gets the local app data directory (the location where the application
        /// data for the currently logged in user is saved).
        /// </summary>
        string LocalAppData { get; }

        /// <summary>
        /// Gets the common app data directory (the location where the application
        /// data for all users is saved).
        /// </summary>
        string CommonAppData { get; }

        /// <summary>
        /// Gets an enumeration of the device providers which are disabled.
        /// </summary>
        IEnumerable<Guid> DisabledDeviceProviders { get; }

        /// <summary>
        /// Gets the number of seconds to wait for an XCUITestPlan to provide a response.
        /// </summary>
        int XcuiTestPlanTimeout { get; }

        /// <summary>
        /// Gets the number of milliseconds to wait for a device to connect.
        /// </summary>
        int DeviceConnectTimeout { get; }

        /// <summary>
        /// Gets the number of milliseconds to wait for a device to disconnect.
        /// </summary>
        int DeviceDisconnectTimeout { get; }

        /// <summary>
        /// Gets the name of the WebSocket server which should be registered
        /// to receive iOS screenshots.
        /// </summary>
        string iOSScreenshotFeed { get; }


        /// <summary>
        /// Gets the name of the WebSocket server which should be registered
        /// to receive Android screenshots.
        /// </summary>
        string AndroidScreenshotFeed { get; }

        /// <summary>
        /// Gets a value indicating whether the device watchdog should monitor devices
        /// and recycle them if they get stuck.
        /// </summary>
        bool DisableDeviceDaemons { get; }

        /// <summary>
        /// Gets the hostname of the usbmuxer that should be used for iOS devices.
        /// </summary>
        string UsbMuxerHost { get; }

    }
}
