using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Dalrilor.Common;
using Dalrilor.Common.Android;
using Dalrilor.Common.Licensing;
using Dalrilor.Common.Runtime.Acr;
using Dalrilor.Common.Runtime.Design.LogicalEventPropagation;
using Dalrilor.Primitives;
using Dalrilor.Vnc;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Represents a device monitor.
    /// </summary>
    public interface IDeviceProvider
    {
        /// <summary>
        /// WaitForDevicesCreated blocks until device discovery has produced the initial device
        /// list.
        /// </summary>
        event EventHandler DevicesCreated;

        /// <summary>
        /// Settable so the licence can be attached after the provider is created.
        /// </summary>
        LicenseInformation License { get; set; }

        /// <summary>
        /// Gets a value indicating the name of the device.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the unique identifier for this device monitor.
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// Gets a collection of <see cref="IDevice"/>s that are known to be currently available.
        /// </summary>
        ObservableCollection<IDevice> Devices { get; }

        /// <summary>
        /// Gets a value indicating whether the device can be stopped and started.
        /// </summary>
        bool CanStopStartDevices { get; }

        /// <summary>
        /// Gets a value indicating if this device monitor also supports device automation.
        /// </summary>
        bool SupportsDeviceAutomation { get; }

        /// <summary>
        /// Gets a <see cref="EndPoint"/> at which device automation is enabled for a device.
        /// </summary>
        /// <param name="device">
        /// The device for which to get the endpoint.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token which can be used to monitor for cancellation requests.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        Task<EndPoint> GetDeviceAutomationEndPoint(IDevice device, CancellationToken cancellationToken);

        /// <summary>
        /// Reloads screen size and similar values for devices whose display may have changed.
        /// </summary>
        Task RefreshScreenProperties(IDevice device, CancellationToken cancellationToken);

        /// <summary>
        /// Refreshes the list of devices.
        /// </summary>
        void RefreshDevices();

        /// <summary>
        /// Installs an application on a device.
        /// </summary>
        /// <param name="device">
        /// The device on which to install the application.
        /// </param>
        /// <param name="app">
        /// The application to install.
        /// </param>
        /// <param name="reinstall">
        /// A value indicating whether or not to reinstall the application.
        /// </param>
        /// <param name="progress">
        /// Progress to report about the installation of the app.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token which can be used to monitor for cancellation requests.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        Task InstallApp(IDevice device, IApplication app, bool reinstall, IProgress<int> progress, CancellationToken cancellationToken);

        /// <summary>
        /// Clears the settings of an application installed on a device. Note that clearing the settings
        /// of an application are not currently supported for iOS.
        /// </summary>
        /// <param name="device">
        /// The device on which the app is installed.
        /// </param>
        /// <param name="app">
        /// The application on that device whose settings to clear.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token which can be used to monitor for cancellation requests.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        Task ClearAppSettings(IDevice device, IApplication app, CancellationToken cancellationToken);

        /// <summary>
        /// Uninstalls an application from a device.
        /// </summary>
        /// <param name="device">
        /// The device on which the app is installed.
        /// </param>
        /// <param name="app">
        /// The application to uninstall.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token which can be used to monitor for cancellation requests.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        Task UninstallApp(IDevice device, IApplication app, CancellationToken cancellationToken);

        /// <summary>
        /// Starts an application on a device.
        /// </summary>
        /// <param name="device">
        /// Device on which to start the application.
        /// </param>
        /// <param name="app">
        /// Application to start.
        /// </param>
        /// <param name="arguments">
        /// Arguments to pass to the application when starting.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token which can be used to monitor for cancellation requests.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        Task StartApp(IDevice device, IDeployedApp app, IEnumerable<string> arguments, CancellationToken cancellationToken);

        /// <summary>
        /// Sets up port forwarding from a port on a mobile device to the local host.
        /// </summary>
        /// <param name="device">
        /// The device on which to forward a port.
        /// </param>
        /// <param name="devicePort">
        /// The device port from which to start forwarding.
        /// </param>
        /// <returns>
        /// A <see cref="EndPoint"/> which describes the endpoint which is locally
        /// bound to the forwarded port.
        /// </returns>
        Task<EndPoint> StartPortForwarding(IDevice device, int devicePort);

        /// <summary>
        /// Takes both ports because one device port can be forwarded to more than one local port.
        /// </summary>
        void StopPortForwarding(IDevice device, int devicePort, int localPort);

        /// <summary>
        /// Checks the port on the device, not the forwarded local port.
        /// </summary>
        bool IsPortOpen(IDevice device, int devicePort);

        /// <summary>
        /// Takes a screenshot from a device.
        /// </summary>
        /// <param name="device">
        /// The device from which to take a screenshot.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token which can be used to monitor for cancellation requests.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        Task<byte[]> TakeScreenshot(IDevice device, CancellationToken cancellationToken);

        /// <summary>
        /// Creates a <see cref="IScreenshotFeed"/> for a given device.
        /// </summary>
        /// <param name="device">
        /// The device to create the feed for.
        /// </param>
        /// <returns>
        /// A <see cref="IScreenshotFeed"/> which represents the feed.
        /// </returns>
        /// <remarks>
        /// The <see cref="IScreenshotFeed"/> automatically starts receiving screenshots
        /// and stores them in an internal buffer. The <see cref="IScreenshotFeed.LatestScreenshot"/>
        /// returns the latest screenshot in that buffer.
        /// </remarks>
        IScreenshotFeed GetScreenshotFeed(IDevice device);

        /// <summary>
        /// Gets a VNC connecton for a given device, which allows for RFB-based remote access.
        /// </summary>
        /// <param name="device">
        /// The device to create the feed for.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token which can be used to monitor for cancellation requests.
        /// </param>
        /// <returns>
        /// A <see cref="VncConnection"/> which represents the connection.
        /// </returns>
        VncConnection GetVncConnection(IDevice device, CancellationToken cancellationToken);

        /// <summary>
        /// Only meaningful when CanStopStartDevices is true.
        /// </summary>
        Task StartDeviceAsync(IDevice device, CancellationToken cts);

        Task StopDeviceAsync(IDevice device, CancellationToken token);

        /// <summary>
        /// Gets versioning information for an application.
        /// </summary>
        /// <param name="device">
        /// The device for which to check the application's version.
        /// </param>
        /// <param name="packageName">
        /// The name of the package for which to get version information.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token which can be used to monitor for cancellation requests.
        /// </param>
        /// <returns>
        /// A <see cref="IApplicationVersion"/> which contains versioning information for the package. Returns <see langword="null"/> if the package is not installed.
        /// </returns>
        Task<IApplicationVersion> GetApplicationVersion(IDevice device, string packageName, CancellationToken cancellationToken);

        /// <summary>
        /// Gets third-party packages installed on a device.
        /// </summary>
        /// <param name="device">
        /// The device on which to check installed packages.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token which can be used to monitor for cancellation requests.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        Task<IEnumerable<IDeployedApp>> GetInstalledApplications(IDevice device, CancellationToken cancellationToken);

        /// <summary>
        /// The default overload returns third-party packages only; this one can include system
        /// apps.
        /// </summary>
        Task<IEnumerable<IDeployedApp>> GetInstalledApplications(IDevice device, bool includeSystemApplications, CancellationToken cancellationToken);

        /// <summary>
        /// Gets the APK package for a app installed on a device.
        /// </summary>
        /// <param name="device">
        /// The device on which the application is installed.
        /// </param>
        /// <param name="packageName">
        /// The app id (package name) of the application.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token which can be used to monitor for cancellation requests.
        /// </param>
        /// <returns>
        /// The application which is installed on the device.
        /// </returns>
        Task<IDeployedApp> GetInstalledApplication(IDevice device, string packageName, CancellationToken cancellationToken);

        /// <summary>
        /// Writes the app's package into the caller's stream; the caller owns the stream and must
        /// dispose it.
        /// </summary>
        Task GetInstalledApplication(IDevice device, IDeployedApp app, System.IO.Stream stream, IProgress<int> progress, CancellationToken cancellationToken);

        Task UpdateLocationServices(IDevice device, LocationService[] locationServices, CancellationToken cancellationToken);

        Task GrantPermissions(IDevice device, IApplication app);

        /// <summary>
        /// Computes a hash of the file at path on the device using the chosen algorithm.
        /// </summary>
        string GetHash(IDevice device, HashAlgorithm algorithm, string path);

        Task Reboot(IDevice device, CancellationToken cancellationToken);

        /// <summary>
        /// Process ids returned here can be passed to KillProcess.
        /// </summary>
        IEnumerable<RunningProcess> ListProcesses(IDevice device);

        Task KillProcess(IDevice device, int processId, CancellationToken cancellationToken);

        IBatteryInformation GetBatteryInformation(IDevice device);

        /// <summary>
        /// One entry per disk or partition reported by the device.
        /// </summary>
        IEnumerable<IDiskInformation> GetDiskInformation(IDevice device);

        /// <summary>
        /// Gets a device setting. Attempting to get a setting that is not supported will be
        /// logged with an Warning log level, but will not cause an exception.
        /// </summary>
        /// <param name="device">
        /// The device for which to get a setting.
        /// </param>
        /// <param name="domain">
        /// A value which represents the domain of the setting for Android, a table for iOS.
        /// </param>
        /// <param name="key">
        /// The name of the setting.
        /// </param>
        /// <returns>
        /// The value of the setting, or <see langword="null"/> if the setting could not be found
        /// or is not supported.
        /// </returns>
        object GetDeviceSetting(IDevice device, string domain, string key);

        /// <summary>
        /// Returns a dictionary which contains all the device settings in a given domain, or
        /// <see langword="null"/> if the setting is not supported.
        /// </summary>
        /// <param name="device">
        /// The device for which to get a setting.
        /// </param>
        /// <param name="domain">
        /// A value which represents the domain of the setting for Android, a table for iOS.
        /// </param>
        /// <returns>
        /// The value of the setting, or <see langword="null"/> if the setting could not be found.
        /// </returns>
        Dictionary<string, object> GetDeviceSettings(IDevice device, string domain);

        /// <summary>
        /// Sets a device setting.
        /// </summary>
        /// <param name="device">
        /// The device for which to set a setting.
        /// </param>
        /// <param name="domain">
        /// A value which represents the domain of the setting for Android, a table for iOS.
        /// </param>
        /// <param name="key">
        /// The name of the setting.
        /// </param>
        /// <param name="value">
        /// The vale of the setting.
        /// </param>
        void SetDeviceSetting(IDevice device, string domain, string key, string value);

        /// <summary>
        /// Blocks the calling thread until DevicesCreated has been raised, so avoid calling it on a
        /// UI thread.
        /// </summary>
        void WaitForDevicesCreated();

        /// <summary>
        /// Gets a client that can monitor the device logs.
        /// </summary>
        /// <param name="device">
        /// The device for which to get the <see cref="IDeviceLogClient"/>.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token which can be used to monitor for cancellation requests.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        Task<IDeviceLogClient> GetLogClient(IDevice device, CancellationToken cancellationToken);

        /// <summary>
        /// Sets the location of a device.
        /// </summary>
        /// <param name="device">
        /// Device for which to change the location.
        /// </param>
        /// <param name="latitude">
        /// Latitude to modify for the device.
        /// </param>
        /// <param name="longitude">
        /// Longitude to modify for the device.
        /// </param>
        /// <param name="cancellationToken">
        /// A value which can be used to monitor for cancellation requests.
        /// </param>
        /// <returns>
        /// An object which allows waiting for the operation to complete.
        /// </returns>
        Task SetLocation(IDevice device, double latitude, double longitude, CancellationToken cancellationToken);

        /// <summary>
        /// Gets the application which is currently running on a device.
        /// </summary>
        /// <param name="device">
        /// The device for which to get the running application.
        /// </param>
        /// <param name="cancellationToken">
        /// A value which can be used to monitor for cancellation requests.
        /// </param>
        /// <returns>
        /// The app id of the application that is currently running.
        /// </returns>
        Task<string> GetRunningAppId(IDevice device, CancellationToken cancellationToken);

        /// <summary>
        /// Gets a list of all network interfaces.
        /// </summary>
        /// <param name="device">
        /// The device on which to get the network interfaces.
        /// </param>
        /// <param name="cancellationToken">
        /// A value which can be used to monitor for cancellation requests.
        /// </param>
        /// <returns>
        /// A list of all network interfaces that are installed on the device.
        /// </returns>
        IEnumerable<string> GetNetworkInterfaces(IDevice device, CancellationToken cancellationToken);

        IEnumerable<NetworkInterfaceStatistic> GetNetworkInterfaceStatistics(IDevice device, string @interface, CancellationToken cancellationToken);

        IEnumerable<DeviceStatistic> GetDeviceStatistics(IDevice device, CancellationToken cancellationToken);

        /// <summary>
        /// Entries are untyped, so callers must know the concrete type each provider returns.
        /// </summary>
        IEnumerable<object> GetEnergyLog(IDevice device, CancellationToken cancellationToken);

        /// <summary>
        /// Returns untyped entries like GetEnergyLog; contrast with
        /// IAutomationOrchestrator.StartRecording, which returns a socket client.
        /// </summary>
        IEnumerable<object> Record(IDevice device, CancellationToken cancellationToken);
    }
}
