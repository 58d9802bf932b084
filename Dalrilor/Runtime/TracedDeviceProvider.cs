using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Dalrilor.Common;
using Dalrilor.Common.Licensing;
using Dalrilor.Primitives;
using Dalrilor.Common.Logging;
using Dalrilor.Vnc;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Records all calls made to an <see cref="IDeviceProvider"/> object.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    internal class TracedDeviceProvider : IDeviceProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TracedDeviceProvider"/> class.
        /// </summary>
        /// <param name="inner">
        /// The <see cref="IDeviceProvider"/> to trace.
        /// </param>
        public TracedDeviceProvider(IDeviceProvider inner)
        {
            // Fails at construction so that every later member can dereference Inner without a
            // check.
            if (inner == null)
            {
                throw new ArgumentNullException(nameof(inner));
            }

            // The reference is held for the life of the wrapper. Every member, including the trace
            // name, depends on it.
            this.Inner = inner;
        }

        /// <summary>
        /// Occurs when new devices are created.
        /// </summary>
        public event EventHandler DevicesCreated
        {
            // Handlers are attached directly to the inner provider, so events are raised with the
            // inner provider as sender, not this wrapper. Subscribing and unsubscribing are not
            // traced.
            add
            {
                this.Inner.DevicesCreated += value;
            }

            // To detach, pass the same delegate instance that was added, because removal happens
            // on the inner event.
            remove
            {
                this.Inner.DevicesCreated -= value;
            }
        }

        /// <summary>
        /// Gets or sets the license information for Dalrilor.
        /// </summary>
        public LicenseInformation License
        {
            get
            {
                return this.Inner.License;
            }

            set
            {
                // Writes go straight through. The wrapper keeps no copy of the license.
                this.Inner.License = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the device provider supports stopping and starting devices.
        /// </summary>
        public bool CanStopStartDevices
        {
            get
            {
                return this.Inner.CanStopStartDevices;
            }
        }

        /// <summary>
        /// Gets a representation of the devices this device provider has access to.
        /// </summary>
        public ObservableCollection<IDevice> Devices
        {
            get
            {
                // Returns the inner provider's own collection, so changes to it and
                // CollectionChanged notifications are shared with the inner provider.
                return this.Inner.Devices;
            }
        }

        /// <summary>
        /// Gets the inner device provider.
        /// </summary>
        public IDeviceProvider Inner { get; private set; }

        /// <summary>
        /// Gets the unique ID of the device provider.
        /// </summary>
        public Guid Id
        {
            get
            {
                return this.Inner.Id;
            }
        }

        /// <summary>
        /// Gets the name of the device provider.
        /// </summary>
        public string Name
        {
            get
            {
                return this.Inner.Name;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the device provider supports device automation.
        /// </summary>
        public bool SupportsDeviceAutomation
        {
            get
            {
                return this.Inner.SupportsDeviceAutomation;
            }
        }

        /// <summary>
        /// Refreshes information about screen sizes of devices.
        /// </summary>
        /// <param name="device">The device to refresh information for.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>
        /// A <see cref="Task"/> which returns when the operation is complete.
        /// </returns>
        public async Task RefreshScreenProperties(IDevice device, CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.RefreshScreenProperties)))
            {
                // Awaited inside the using so the trace span ends only when the inner task
                // completes, whether it succeeds, fails or is cancelled.
                await this.Inner.RefreshScreenProperties(device, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Cleans all data of an application.
        /// </summary>
        /// <param name="device">The device on which the application is installed.</param>
        /// <param name="app">The application to clean.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>
        /// A <see cref="Task"/> which returns when the operation is complete.
        /// </returns>
        public async Task ClearAppSettings(IDevice device, IApplication app, CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.ClearAppSettings)))
            {
                await this.Inner.ClearAppSettings(device, app, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Downloads the application package of an app installed on a device.
        /// </summary>
        /// <param name="device">
        /// The <see cref="IDevice"/> on which to find the <paramref name="app"/>.
        /// </param>
        /// <param name="app">
        /// The application to retrieve.
        /// </param>
        /// <param name="stream">
        /// The <see cref="Stream"/> to which to write the application.
        /// </param>
        /// <param name="progress">
        /// A method to call when the progress of the download operation changes.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token which can be used to cancel the operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which returns when the application has been written to the stream.
        /// </returns>
        public async Task GetInstalledApplication(IDevice device, IDeployedApp app, System.IO.Stream stream, IProgress<int> progress, CancellationToken cancellationToken)
        {
            // Both GetInstalledApplication overloads log the same name, so the log does not show
            // which form was called. The stream and progress callback are passed on and are owned
            // by the caller.
            using (new Tracer(this.Inner.GetType(), nameof(this.GetInstalledApplication)))
            {
                await this.Inner.GetInstalledApplication(device, app, stream, progress, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Gets one app that is installed on a device.
        /// </summary>
        /// <param name="device">The device on which to find the <paramref name="packageName"/>.</param>
        /// <param name="packageName">The package name of the <see cref="IDeployedApp"/> <paramref name="packageName"/>.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>
        /// A <see cref="Task"/> which returns the <see cref="IApplication"/> with the specified <paramref name="packageName"/>
        /// if it is installed; otherwise <c>null</c>.
        /// </returns>
        public async Task<IDeployedApp> GetInstalledApplication(IDevice device, string packageName, CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.GetInstalledApplication)))
            {
                // The documented null result for a missing package is returned unchanged.
                return await this.Inner.GetInstalledApplication(device, packageName, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Gets the list of applications that are installed on a device.
        /// </summary>
        /// <param name="device">
        /// The device on which to get the list of installed applications.
        /// </param>
        /// <param name="includeSystemApplications">
        /// A value indicating whether to include system applications.
        /// </param>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>
        /// A <see cref="Task{TResult}"/> which returns the list of applications that are installed on
        /// the device.
        /// </returns>
        public async Task<IEnumerable<IDeployedApp>> GetInstalledApplications(IDevice device, bool includeSystemApplications, CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.GetInstalledApplications)))
            {
                // Both GetInstalledApplications overloads share one trace name. The flag is
                // forwarded as it is.
                return await this.Inner.GetInstalledApplications(device, includeSystemApplications, cancellationToken).ConfigureAwait(false);
            }
        }


        /// <summary>
        /// Gets the version number of an application.
        /// </summary>
        /// <param name="device">The device on which the application is installed.</param>
        /// <param name="packageName">The locally unique name of the application without any version number.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>
        /// A <see cref="Task"/> which returns the version of the application. The exact version information
        /// depends on the device provider.
        /// </returns>
        public async Task<IApplicationVersion> GetApplicationVersion(IDevice device, string packageName, CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.GetApplicationVersion)))
            {
                return await this.Inner.GetApplicationVersion(device, packageName, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Gets the list of applications that are installed on a device.
        /// </summary>
        /// <param name="device">
        /// The device on which to get the list of installed applications.
        /// </param>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>
        /// A <see cref="Task{TResult}"/> which returns the list of applications that are installed on
        /// the device.
        /// </returns>
        public async Task<IEnumerable<IDeployedApp>> GetInstalledApplications(IDevice device, CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.GetInstalledApplications)))
            {
                return await this.Inner.GetInstalledApplications(device, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Gets the hash of a file.
        /// </summary>
        /// <param name="device">The device containing the file to hash.</param>
        /// <param name="algorithm">The hashing algorithm to use.</param>
        /// <param name="path">The path of the file to hash.</param>
        /// <returns>
        /// A <see cref="string"/> containing the hash of the file at <paramref name="path"/>.
        /// </returns>
        public string GetHash(IDevice device, HashAlgorithm algorithm, string path)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.GetHash)))
            {
                // Synchronous, so the span is the full hashing call on the inner provider.
                return this.Inner.GetHash(device, algorithm, path);
            }
        }
        /// <summary>
        /// Gets the screenshot feed for a specified device.
        /// </summary>
        /// <param name="device">The device for which to get a screenshot feed.</param>
        /// <returns>The <see cref="IScreenshotFeed"/>.</returns>
        public IScreenshotFeed GetScreenshotFeed(IDevice device)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.GetScreenshotFeed)))
            {
                // Only obtaining the feed is traced. Later use of the feed goes directly to the
                // object returned here.
                return this.Inner.GetScreenshotFeed(device);
            }
        }

        /// <summary>
        /// Installs an app on a device.
        /// </summary>
        /// <param name="device">
        /// The device on which to install the app.
        /// </param>
        /// <param name="app">
        /// The app to install.
        /// </param>
        /// <param name="reinstall">
        /// A value indicating whether to reinstall the app.
        /// </param>
        /// <param name="progress">
        /// A method to call when the progress of the install operation changes.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which can be used to cancel the operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which returns when the app has been installed.
        /// </returns>
        public async Task InstallApp(IDevice device, IApplication app, bool reinstall, IProgress<int> progress, CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.InstallApp)))
            {
                // The reinstall flag and progress reporter are forwarded as they are. Progress
                // callbacks come from the inner provider, possibly on its own threads.
                await this.Inner.InstallApp(device, app, reinstall, progress, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Determines whether a port is forwarded from a device to the host machine.
        /// </summary>
        /// <param name="device">The device for which to check the port.</param>
        /// <param name="devicePort">The port to check.</param>
        /// <returns>A value indicating whether the port is forwarded.</returns>
        public bool IsPortOpen(IDevice device, int devicePort)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.IsPortOpen)))
            {
                // The port number is not range-checked here.
                return this.Inner.IsPortOpen(device, devicePort);
            }
        }

        /// <summary>
        /// Forces the device manager to update the list of devices.
        /// </summary>
        public void RefreshDevices()
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.RefreshDevices)))
            {
                // Device changes caused by the refresh reach subscribers through the shared
                // Devices collection and the DevicesCreated event, not through this wrapper.
                this.Inner.RefreshDevices();
            }
        }

        /// <summary>
        /// Starts a application.
        /// </summary>
        /// <param name="device">
        /// The <see cref="IDevice"/> on which to start the application.
        /// </param>
        /// <param name="app">
        /// The application to start.
        /// </param>
        /// <param name="arguments">
        /// The arguments to pass to the application.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which returns when the application has been started.
        /// </returns>
        public async Task StartApp(IDevice device, IDeployedApp app, IEnumerable<string> arguments, CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.StartApp)))
            {
                await this.Inner.StartApp(device, app, arguments, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Starts a device.
        /// </summary>
        /// <param name="device">
        /// The <see cref="IDevice"/> to start.
        /// </param>
        /// <param name="cts">
        /// A <see cref="CancellationToken"/> which can be used to cancel
        /// the operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which returns when the device has been started.
        /// </returns>
        public async Task StartDeviceAsync(IDevice device, CancellationToken cts)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.StartDeviceAsync)))
            {
                // The token parameter name differs from the other members, but it is forwarded
                // like any other cancellation token.
                await this.Inner.StartDeviceAsync(device, cts).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Forwards a port from a device to the host machine.
        /// </summary>
        /// <param name="device">The device for which to start the port forwarder.</param>
        /// <param name="devicePort">The port to forward.</param>
        /// <returns>A <see cref="EndPoint"/> which represents the local endpoint where the device port is accessible.</returns>
        public async Task<EndPoint> StartPortForwarding(IDevice device, int devicePort)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.StartPortForwarding)))
            {
                // Takes no cancellation token, so the trace stays open for as long as the inner
                // forwarding setup takes.
                return await this.Inner.StartPortForwarding(device, devicePort).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Stops a device.
        /// </summary>
        /// <param name="device">
        /// The <see cref="IDevice"/> to stop.
        /// </param>
        /// <param name="token">
        /// A <see cref="CancellationToken"/> which can be used to cancel
        /// the operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which returns when the device has been stopped.
        /// </returns>
        public async Task StopDeviceAsync(IDevice device, CancellationToken token)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.StopDeviceAsync)))
            {
                await this.Inner.StopDeviceAsync(device, token).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Stops forwarding a port from a device to the host machine.
        /// </summary>
        /// <param name="device">The device for which to stop the port forwarder.</param>
        /// <param name="devicePort">The device port on which the port forwarder operates.</param>
        /// <param name="localPort">The local port on which the forwarder operates.</param>
        public void StopPortForwarding(IDevice device, int devicePort, int localPort)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.StopPortForwarding)))
            {
                // The caller must pass the local port taken from the endpoint that
                // StartPortForwarding returned.
                this.Inner.StopPortForwarding(device, devicePort, localPort);
            }
        }

        /// <summary>
        /// Takes a screenshot of a specified device.
        /// </summary>
        /// <param name="device">The device for which to take a screenshot.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>
        /// A <see cref="Task{TResult}"/> which returns the screenshot of the
        /// device.
        /// </returns>
        public async Task<byte[]> TakeScreenshot(IDevice device, CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.TakeScreenshot)))
            {
                // The byte array is returned as the inner provider produced it. The trace measures
                // capture time only.
                return await this.Inner.TakeScreenshot(device, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Uninstalls an app on a device.
        /// </summary>
        /// <param name="device">
        /// The device from which to uninstall the app.
        /// </param>
        /// <param name="app">
        /// The app to uninstall.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which can be used to cancel the operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which returns when the app has been uninstalled.
        /// </returns>
        public async Task UninstallApp(IDevice device, IApplication app, CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.UninstallApp)))
            {
                await this.Inner.UninstallApp(device, app, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Reboots a device.
        /// </summary>
        /// <param name="device">The device to reboot.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>
        /// A <see cref="Task"/> which returns when the device has been reboot.
        /// </returns>
        public async Task Reboot(IDevice device, CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.Reboot)))
            {
                await this.Inner.Reboot(device, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Grants all permissions required to run the app.
        /// </summary>
        /// <param name="device">The device on which to run the app.</param>
        /// <param name="app">The name of the application.</param>
        /// <returns>
        /// A <see cref="Task"/> which returns when the app has been granted all the required permissions.
        /// </returns>
        public Task GrantPermissions(IDevice device, IApplication app)
        {
            // The inner task is returned without awaiting.
            using (new Tracer(this.Inner.GetType(), nameof(this.GrantPermissions)))
            {
                return this.Inner.GrantPermissions(device, app);
            }
        }

        /// <summary>
        /// Gets a list of all processes which are running on the device.
        /// </summary>
        /// <param name="device">The device for which to get a list of running processes.</param>
        /// <returns>The list of all processes running on the device.</returns>
        public IEnumerable<RunningProcess> ListProcesses(IDevice device)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.ListProcesses)))
            {
                // The sequence is returned as it is. If it is lazily evaluated, iterating it
                // happens after the trace has ended.
                return this.Inner.ListProcesses(device);
            }
        }

        /// <summary>
        /// Gets information about the battery.
        /// </summary>
        /// <param name="device">The device for which to get the battery information.</param>
        /// <returns>The battery information.</returns>
        public IBatteryInformation GetBatteryInformation(IDevice device)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.GetBatteryInformation)))
            {
                return this.Inner.GetBatteryInformation(device);
            }
        }

        /// <summary>
        /// Gets information about a device's disk usage.
        /// </summary>
        /// <param name="device">The device for which to get disk usage information.</param>
        /// <returns>The disk informatioon.</returns>
        public IEnumerable<IDiskInformation> GetDiskInformation(IDevice device)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.GetDiskInformation)))
            {
                return this.Inner.GetDiskInformation(device);
            }
        }

        /// <summary>
        /// Reads all settings in a specified domain from a device.
        /// </summary>
        /// <param name="device">The device on which to read the setting.</param>
        /// <param name="domain">The path to the settings domain.</param>
        /// <returns>The value of the settings.</returns>
        public Dictionary<string, object> GetDeviceSettings(IDevice device, string domain)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.GetDeviceSettings)))
            {
                // The dictionary object from the inner provider is returned, not a copy made here.
                return this.Inner.GetDeviceSettings(device, domain);
            }
        }

        /// <summary>
        /// Reads a single setting from a device.
        /// </summary>
        /// <param name="device">The device on which to read the setting.</param>
        /// <param name="domain">The path to the settings domain.</param>
        /// <param name="key">The name of the settings key to read.</param>
        /// <returns>The value of the setting.</returns>
        public object GetDeviceSetting(IDevice device, string domain, string key)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.GetDeviceSetting)))
            {
                return this.Inner.GetDeviceSetting(device, domain, key);
            }
        }

        /// <summary>
        /// Sets a device setting.
        /// </summary>
        /// <param name="device">The device on which to set the setting.</param>
        /// <param name="domain">The path to the settings domain.</param>
        /// <param name="key">The name of the settings key to set.</param>
        /// <param name="value">The value to write to the setting.</param>
        public void SetDeviceSetting(IDevice device, string domain, string key, string value)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.SetDeviceSetting)))
            {
                this.Inner.SetDeviceSetting(device, domain, key, value);
            }
        }

        /// <summary>
        /// Waits until the initial list of devices have been added.
        /// </summary>
        public void WaitForDevicesCreated()
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.WaitForDevicesCreated)))
            {
                // Blocks until the inner provider signals. The trace records how long the caller
                // waited.
                this.Inner.WaitForDevicesCreated();
            }
        }

        /// <summary>
        /// Gets an <see cref="IDeviceLogClient"/> which allows the user to consume
        /// log messages generated by a device.
        /// </summary>
        /// <param name="device">
        /// The <see cref="IDevice"/> for which to get log messages.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token which can be used to cancel the operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task{TResult}"/> which returns an <see cref="IDeviceLogClient"/>.
        /// </returns>
        public async Task<IDeviceLogClient> GetLogClient(IDevice device, CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.GetLogClient)))
            {
                // Only obtaining the log client is traced. Reading log messages from it is not.
                return await this.Inner.GetLogClient(device, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Terminates a process.
        /// </summary>
        /// <param name="device">
        /// The <see cref="IDevice"/> on which the process with ID <paramref name="processId"/> is running.
        /// </param>
        /// <param name="processId">
        /// The ID of the process to terminate.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token which can be used to cancel the operation.
        /// </param>
        /// <returns>
        /// A task which represents the asynchronous operation.
        /// </returns>
        public async Task KillProcess(IDevice device, int processId, CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.KillProcess)))
            {
                await this.Inner.KillProcess(device, processId, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Returns a human-readable representation of this <see cref="IDeviceProvider"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="string"/> that represents the device provider.
        /// </returns>
        public override string ToString()
        {
            // Not traced. This wrapper shows the inner provider's text, so it is indistinguishable
            // from the inner provider in logs and UI.
            return this.Inner.ToString();
        }

        /// <summary>
        /// Disposes device providers which implement <see cref="IDisposable"/>.
        /// </summary>
        public void Dispose()
        {
            // Disposal is not traced. The inner provider is disposed only if it implements
            // IDisposable, and otherwise nothing happens.
            if (this.Inner is IDisposable)
            {
                ((IDisposable)this.Inner).Dispose();
            }
        }

        /// <summary>
        /// Updates the GPS coordinates of the forwarded location.
        /// </summary>
        /// <param name="device">
        /// The <see cref="IDevice"/> on which to set the location.
        /// </param>
        /// <param name="locationServices">
        /// The new settings.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token which can be used to cancel the operation.
        /// </param>
        /// <returns>
        /// A task which represents the asynchronous operation.
        /// </returns>
        public async Task UpdateLocationServices(IDevice device, LocationService[] locationServices, CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.UpdateLocationServices)))
            {
                // The location array is forwarded by reference. Null or empty arrays are left to
                // the inner provider.
                await this.Inner.UpdateLocationServices(device, locationServices, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Gets the <see cref="EndPoint"/> on which to connect to the device automation service.
        /// </summary>
        /// <param name="device">The <see cref="IDevice"/> to connect to.</param>
        /// <param name="cancellationToken">
        /// A cancellation token which can be used to cancel the operation.
        /// </param>
        /// <returns>
        /// The <see cref="EndPoint"/> on which the device automation service can be reached, or <c>null</c> if the device does
        /// not support the device automation web service.
        /// </returns>        
        public async Task<EndPoint> GetDeviceAutomationEndPoint(IDevice device, CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.GetDeviceAutomationEndPoint)))
            {
                // A null endpoint means the device has no automation service, and it is returned
                // unchanged.
                return await this.Inner.GetDeviceAutomationEndPoint(device, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Sets the GPS coordinates of the forwarded location.
        /// </summary>
        /// <param name="device">
        /// The <see cref="IDevice"/> on which to set the location.
        /// </param>
        /// <param name="latitude">
        /// The GPS latitude.
        /// </param>
        /// <param name="longitude">
        /// The GPS longitide
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token which can be used to cancel the operation.
        /// </param>
        /// <returns>
        /// A task which represents the asynchronous operation.
        /// </returns>
        public async Task SetLocation(IDevice device, double latitude, double longitude, CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.SetLocation)))
            {
                await this.Inner.SetLocation(device, latitude, longitude, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Gets the ID of a running application.
        /// </summary>
        /// <param name="device">The device on which the app is deployed.</param>
        /// <param name="cancellationToken">
        /// A cancellation token which can be used to cancel the operation.
        /// </param>
        /// <returns>The ID of the running application.</returns>
        public async Task<string> GetRunningAppId(IDevice device, CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.GetRunningAppId)))
            {
                return await this.Inner.GetRunningAppId(device, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Gets a <see cref="VncConnection"/> for the specified device.
        /// </summary>
        /// <param name="device">
        /// The device for which to get a VNC connection.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token which can be used to cancel the operation.
        /// </param>
        /// <returns>
        /// A <see cref="VncConnection"/>.
        /// </returns>
        public VncConnection GetVncConnection(IDevice device, CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.GetVncConnection)))
            {
                // Only creating the connection is traced. Traffic over the returned VNC connection
                // is not.
                return this.Inner.GetVncConnection(device, cancellationToken);
            }
        }

        /// <summary>
        /// Returns a list of network interfaces on a <see cref="IDevice"/>.
        /// </summary>
        /// <param name="device">
        /// The device on which to read network interfaces.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token which can be used to cancel the operation.
        /// </param>
        /// <returns>
        /// A <see cref="IEnumerable{T}"/> containing the names of all network interfaces on the device.
        /// </returns>
        public IEnumerable<string> GetNetworkInterfaces(IDevice device, CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.GetNetworkInterfaces)))
            {
                return this.Inner.GetNetworkInterfaces(device, cancellationToken);
            }
        }

        /// <summary>
        /// Returns statistics for an specified <see cref="IDevice" />.
        /// </summary>
        /// <param name="device">The device for which to get network statistics.</param>
        /// <param name="interface">The network interface to get statistics for.</param>
        /// <param name="cancellationToken">
        /// A cancellation token which can be used to cancel the operation.
        /// </param>
        /// <returns>
        /// A <see cref="IEnumerable{T}"/> containing information on the specified <see cref="IDevice" />.
        /// </returns>
        public IEnumerable<NetworkInterfaceStatistic> GetNetworkInterfaceStatistics(IDevice device, string @interface, CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.GetNetworkInterfaceStatistics)))
            {
                // The @interface prefix only lets the C# keyword be used as a parameter name. The
                // value is passed through unchanged.
                return this.Inner.GetNetworkInterfaceStatistics(device, @interface, cancellationToken);
            }
        }

        /// <summary>
        /// Returns statistics for an specified <see cref="IDevice" />.
        /// </summary>
        /// <param name="device">The device for which to get network statistics.</param>
        /// <param name="cancellationToken">
        /// A cancellation token which can be used to cancel the operation.
        /// </param>
        /// <returns>
        /// A <see cref="IEnumerable{T}"/> containing information on the specified <see cref="IDevice" />.
        /// </returns>
        public IEnumerable<DeviceStatistic> GetDeviceStatistics(IDevice device, CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.GetDeviceStatistics)))
            {
                return this.Inner.GetDeviceStatistics(device, cancellationToken);
            }
        }

        /// <summary>
        /// Returns the energy log for an specified <see cref="IDevice" />.
        /// </summary>
        /// <param name="device">The device for which to get the energy log.</param>
        /// <param name="cancellationToken">
        /// A cancellation token which can be used to cancel the operation.
        /// </param>
        /// <returns>
        /// An <see cref="IEnumerable{T}"/> that can be used to iterate through the energy log entries.
        /// </returns>
        public IEnumerable<object> GetEnergyLog(IDevice device, CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.GetEnergyLog)))
            {
                return this.Inner.GetEnergyLog(device, cancellationToken);
            }
        }

        /// <summary>
        /// Record the screen of the specified device.
        /// </summary>
        /// <param name="device">The device that should be recorded.</param>
        /// <param name="cancellationToken">A cancellation token that can be used to interrupt the recording.</param>
        /// <returns>A list of base64 encoded jpeg encoded recordings.</returns>
        public IEnumerable<object> Record(IDevice device, CancellationToken cancellationToken)
        {
            using (new Tracer(this.Inner.GetType(), nameof(this.Record)))
            {
                // The token is handed on so the inner provider can stop the recording. Items
                // produced later are not covered by this trace.
                return this.Inner.Record(device, cancellationToken);
            }
        }
    }
}
