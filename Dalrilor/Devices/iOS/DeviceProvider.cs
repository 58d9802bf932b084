/*
 * Carries out device operations for iOS devices attached through usbmuxd. Almost every operation
 * follows one path: create a fresh muxer client from the factory, look the device up by its unique
 * id, connect one device service (AFC, installation proxy, image mounter, screenshot, diagnostics
 * relay, instruments or lockdown), run one piece of work on it, then dispose both. Use,
 * UseInstruments and UseLockdown are the shared forms of that path, and GetMuxerDevice validates
 * the device in each of them. The only state that lasts between calls is port forwarding: each
 * forward is a loopback listener kept in portForwards, with a background accept loop that bridges
 * every connection to a device port. Dispose stops those listeners. Members this provider cannot
 * serve throw the NotSupportedException built by NotYet.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Dalrilor.Common;
using Dalrilor.Common.Android;
using Dalrilor.Devices.iOS.Instruments;
using Dalrilor.Devices.iOS.Managed;
using Dalrilor.iOS.Apps;
using Dalrilor.iOS.Instruments.Managed;
using Dalrilor.iOS.Instruments.Managed.Afc;
using Dalrilor.iOS.Instruments.Managed.DiagnosticsRelay;
using Dalrilor.iOS.Instruments.Managed.InstallationProxy;
using Dalrilor.iOS.Instruments.Managed.MobileImageMounter;
using Dalrilor.iOS.Instruments.Managed.Syslog;
using Dalrilor.Primitives;
using Dalrilor.Runtime;
using Dalrilor.Runtime.iOS;
using Dalrilor.Runtime.WebKit;
using Dalrilor.Vnc;
using iMobileDevice;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using ManagedLockdownClient = Dalrilor.Devices.iOS.Managed.LockdownClient;

namespace Dalrilor.Devices.iOS
{
    /// <summary>
    /// Provides the iOS devices attached to this host. Devices are listed and watched through
    /// libimobiledevice (<see cref="MobileDeviceManager"/>); apps, files, screenshots and logs go
    /// through the managed muxer client and the device services. Both reach usbmuxd on the local
    /// socket, or over TCP on port 27015 of <see cref="ISettings.UsbMuxerHost"/> when that is set.
    /// </summary>
    [Guid(DeviceProviderIds.iOSDeviceProviderId)]
    public class DeviceProvider : DeviceProviderBase, IiOSDeviceProvider
    {
        /// <summary>
        /// Read for DeveloperDiskDir when the developer disk image is mounted.
        /// </summary>
        private readonly ISettings settings;
        /// <summary>
        /// Handed to DiagnosticsRelayClient.Create in Reboot.
        /// </summary>
        private readonly ILoggerFactory loggerFactory;
        /// <summary>
        /// Called once per operation and once per forwarded connection. Every caller disposes the
        /// client it gets in a using block, so no muxer client outlives the call that made it.
        /// </summary>
        private readonly Func<IMuxerDeviceClient> muxerFactory;
        /// <summary>
        /// Keyed by device id, device port and the local port the OS chose. Forwarding the same
        /// device port twice gives two separate entries, and StopPortForwarding needs all three
        /// values to find a listener.
        /// </summary>
        private readonly ConcurrentDictionary<(string Udid, int DevicePort, int LocalPort), TcpListener> portForwards = new ConcurrentDictionary<(string Udid, int DevicePort, int LocalPort), TcpListener>();

        /// <summary>
        /// The port on which the device agent listens on the device.
        /// </summary>
        private const int DeviceAgentPort = 8100;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceProvider"/> class.
        /// </summary>
        /// <param name="settings">
        /// The settings; <see cref="ISettings.UsbMuxerHost"/> and <see cref="ISettings.DeveloperDiskDir"/> are used.
        /// </param>
        /// <param name="loggerFactory">
        /// Creates the loggers of the device clients.
        /// </param>
        public DeviceProvider(ISettings settings, ILoggerFactory loggerFactory)
            : this(
                  settings,
                  new Dalrilor.Devices.iOS.MobileDeviceManager(LibiMobileDevice.Instance, settings?.UsbMuxerHost, clientOnly: settings?.UsbMuxerHost != null),
                  () => new MuxerDeviceClient(settings.UsbMuxerHost != null, settings.UsbMuxerHost ?? MuxerDeviceClient.DefaultMuxerHost, Dalrilor.Devices.iOS.MobileDeviceManager.DefaultPort, (loggerFactory ?? NullLoggerFactory.Instance).CreateLogger<MuxerDeviceClient>()),
                  loggerFactory)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceProvider"/> class.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <param name="mobileDeviceManager">Lists and watches the attached devices.</param>
        /// <param name="muxerFactory">Creates the clients of usbmuxd the device services are reached through.</param>
        /// <param name="loggerFactory">Creates the loggers of the device clients.</param>
        public DeviceProvider(ISettings settings, IMobileDeviceManager mobileDeviceManager, Func<IMuxerDeviceClient> muxerFactory, ILoggerFactory loggerFactory)
        {
            // Settings, device manager and muxer factory are required here; only the logger
            // factory may be null.
            this.settings = settings ?? throw new ArgumentNullException(nameof(settings));
            this.MobileDeviceManager = mobileDeviceManager ?? throw new ArgumentNullException(nameof(mobileDeviceManager));
            this.muxerFactory = muxerFactory ?? throw new ArgumentNullException(nameof(muxerFactory));
            // A missing logger factory becomes NullLoggerFactory.Instance, so this field is never
            // null after construction.
            this.loggerFactory = loggerFactory ?? NullLoggerFactory.Instance;
        }

        /// <summary>
        /// Gets a value indicating whether the native libimobiledevice libraries load on this host.
        /// </summary>
        public static bool LibraryFound => LibiMobileDevice.Instance.LibraryFound;

        /// <summary>
        /// Gets the object which lists and watches the attached devices.
        /// </summary>
        public IMobileDeviceManager MobileDeviceManager { get; }

        /// <inheritdoc/>
        public override string Name => "iOS";

        /// <inheritdoc/>
        public override void RefreshDevices()
        {
            ((DeviceCollection)this.Devices).Refresh();
        }

        /// <inheritdoc/>
        public override async Task InstallApp(IDevice device, IApplication app, bool reinstall, IProgress<int> progress, CancellationToken cancellationToken)
        {
            // Checked before anything touches the device.
            if (app == null)
            {
                throw new ArgumentNullException(nameof(app));
            }

            // Without reinstall, an installed app whose Version equals app.Version is left alone.
            // A different version, or no installed app, goes on to a full install.
            if (!reinstall)
            {
                var installed = await this.GetInstalledApplication(device, app.AppId, cancellationToken).ConfigureAwait(false);
                if (installed != null && installed.Version == app.Version)
                {
                    return;
                }
            }

            // FileName may name an IPA file or an unpacked app folder. The bundle identifier comes
            // from the IPA's properties or from the folder's Info.plist, and any other path throws
            // FileNotFoundException before the device is used.
            string path = app.FileName;
            string bundleIdentifier;
            if (File.Exists(path))
            {
                using (var file = File.OpenRead(path))
                using (var package = IpaFactory.Open(file))
                {
                    bundleIdentifier = package.CoreFoundationProperties.BundleIdentifier;
                }
            }
            else if (Directory.Exists(path))
            {
                using (var file = File.OpenRead(Path.Combine(path, "Info.plist")))
                {
                    bundleIdentifier = new CoreFoundationPropertyList(file, true).BundleIdentifier;
                }
            }
            else
            {
                throw new FileNotFoundException(path + " does not exist.", path);
            }

            // The staging path is named after the bundle identifier; for example, a.b.c gives
            // PublicStaging/a.b.c. The same path is handed to the installation proxy below.
            string targetPath = $"PublicStaging/{bundleIdentifier}";

            // The AFC upload and the install run over two separate muxer connections, in this
            // order. The install starts only after the upload task has completed.
            await this.Use(device, AfcClient.Create, async afc =>
            {
                // Makes sure the staging directory exists before anything is uploaded into it.
                await afc.CreateDirectoryIfRequired("PublicStaging", cancellationToken).ConfigureAwait(false);

                if (Directory.Exists(path))
                {
                    await afc.UploadFolder(path, targetPath, null, cancellationToken).ConfigureAwait(false);
                }
                else
                {
                    await afc.UploadFile(path, targetPath, null, cancellationToken).ConfigureAwait(false);
                }

                return true;
            }, cancellationToken).ConfigureAwait(false);

            await this.Use(device, InstallationProxyClient.Create, async proxy =>
            {
                // A folder is installed with the package type "Developer", and an IPA with null.
                await proxy.Install(targetPath, Directory.Exists(path) ? "Developer" : null, progress, cancellationToken).ConfigureAwait(false);
                return true;
            }, cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public override Task UninstallApp(IDevice device, IApplication app, CancellationToken cancellationToken)
        {
            // Only app is checked here; the device is validated by GetMuxerDevice inside Use.
            if (app == null)
            {
                throw new ArgumentNullException(nameof(app));
            }

            return this.Use(device, InstallationProxyClient.Create, async proxy =>
            {
                await proxy.UninstallAsync(app.AppId, cancellationToken).ConfigureAwait(false);
                return true;
            }, cancellationToken);
        }

        /// <inheritdoc/>
        public override Task<IEnumerable<IDeployedApp>> GetInstalledApplications(IDevice device, bool includeSystemApplications, CancellationToken cancellationToken)
        {
            // Any also returns system apps; User returns only user apps.
            var type = includeSystemApplications ? InstalledApplicationType.Any : InstalledApplicationType.User;

            return this.Use(device, InstallationProxyClient.Create, async proxy =>
            {
                var apps = await proxy.Browse(type, cancellationToken).ConfigureAwait(false);
                // ToArray builds the list before the proxy is disposed, so the caller gets a
                // finished array rather than a lazy query.
                return apps.Select(ToDeployedApp).ToArray().AsEnumerable();
            }, cancellationToken);
        }

        /// <summary>
        /// Copies an installed app from the device as an IPA: the installation proxy archives it,
        /// the archive is read through AFC and then removed.
        /// </summary>
        /// <inheritdoc/>
        public override async Task GetInstalledApplication(IDevice device, IDeployedApp app, Stream stream, IProgress<int> progress, CancellationToken cancellationToken)
        {
            if (app == null)
            {
                throw new ArgumentNullException(nameof(app));
            }

            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            // The archive has to exist before AFC can read it, so the proxy call completes first.
            await this.Use(device, InstallationProxyClient.Create, async proxy =>
            {
                await proxy.Archive(app.AppId, progress, cancellationToken).ConfigureAwait(false);
                return true;
            }, cancellationToken).ConfigureAwait(false);

            // The finally removes the archive whether the download succeeds or throws. Each of the
            // three steps opens its own connection.
            try
            {
                await this.Use(device, AfcClient.Create, async afc =>
                {
                    // For example, an AppId of a.b.c is read from ApplicationArchives/a.b.c.zip
                    // and written into the caller's stream.
                    await afc.DownloadFile($"ApplicationArchives/{app.AppId}.zip", stream, cancellationToken).ConfigureAwait(false);
                    return true;
                }, cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                await this.Use(device, InstallationProxyClient.Create, async proxy =>
                {
                    await proxy.RemoveArchive(app.AppId, cancellationToken).ConfigureAwait(false);
                    return true;
                }, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <inheritdoc/>
        public override async Task<IApplicationVersion> GetApplicationVersion(IDevice device, string packageName, CancellationToken cancellationToken)
        {
            // Asks only for this one package; the result is looked up by packageName below.
            var apps = await this.Use(device, InstallationProxyClient.Create, proxy => proxy.GetInstalledApps(new Collection<string> { packageName }, cancellationToken), cancellationToken).ConfigureAwait(false);

            // A package that is not installed gives null, not an exception.
            if (!apps.TryGetValue(packageName, out InstalledApp app))
            {
                return null;
            }

            // Only PackageBuild is filled in, taken from the app's TestPackageBuild property.
            return new ApplicationVersion { PackageBuild = app.DalrilorProperties.TestPackageBuild };
        }

        /// <summary>
        /// Takes a screenshot through the screenshot service, after the developer disk image has
        /// been mounted from the developer disk store.
        /// </summary>
        /// <inheritdoc/>
        public override async Task<byte[]> TakeScreenshot(IDevice device, CancellationToken cancellationToken)
        {
            // The image is mounted first, over its own connections, before the screenshot client
            // is created.
            await this.EnsureDeveloperDiskMounted(device, cancellationToken).ConfigureAwait(false);

            return await this.Use(device, ScreenshotClient.Create, async client =>
            {
                // The client has to Connect before CaptureScreenshot. The returned bytes stay
                // valid after Use disposes the client.
                await client.Connect(cancellationToken).ConfigureAwait(false);
                return await client.CaptureScreenshot(cancellationToken).ConfigureAwait(false);
            }, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Mounts the developer disk image of the device's version from the developer disk store
        /// (<see cref="ISettings.DeveloperDiskDir"/>), unless one is mounted.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="cancellationToken">A cancellation token that allows the process to be cancelled.</param>
        /// <returns>A <see cref="Task"/> which represents the asynchronous operation.</returns>
        public Task EnsureDeveloperDiskMounted(IDevice device, CancellationToken cancellationToken)
        {
            // Two muxer clients are in use at once: the one Use opened for the image mounter, and
            // a second one here for the lockdown connection the mounter needs.
            return this.Use(device, ImageMounterClient.Create, async mounter =>
            {
                using (var muxer = this.muxerFactory())
                {
                    var muxerDevice = await this.GetMuxerDevice(muxer, device, cancellationToken).ConfigureAwait(false);
                    using (var lockdown = await ManagedLockdownClient.Connect(muxer, muxerDevice, cancellationToken).ConfigureAwait(false))
                    {
                        // The mounter gets the developer disk store from DeveloperDiskDir; whether
                        // anything gets mounted is decided inside the mounter.
                        await mounter.EnsureDeveloperDiskMounted(lockdown, this.settings.DeveloperDiskDir, cancellationToken).ConfigureAwait(false);
                    }
                }

                return true;
            }, cancellationToken);
        }

        /// <summary>
        /// Returns the syslog of the device; call <see cref="SyslogClient.StartCapturing"/> to have
        /// it raise <see cref="IDeviceLogClient.MessageReceived"/>.
        /// </summary>
        /// <inheritdoc/>
        public override async Task<IDeviceLogClient> GetLogClient(IDevice device, CancellationToken cancellationToken)
        {
            // The device is looked up and the syslog client created through a fresh muxer client,
            // as in Use, but the syslog client is returned to the caller instead of being
            // disposed.
            using (var muxer = this.muxerFactory())
            {
                var muxerDevice = await this.GetMuxerDevice(muxer, device, cancellationToken).ConfigureAwait(false);
                return await SyslogClient.Create(muxer, muxerDevice, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <inheritdoc/>
        public override Task Reboot(IDevice device, CancellationToken cancellationToken)
        {
            // The diagnostics relay also takes the logger factory, so this lambda fits its Create
            // to the three-argument connect delegate that Use expects.
            return this.Use(device, (muxer, muxerDevice, ct) => DiagnosticsRelayClient.Create(muxer, muxerDevice, this.loggerFactory, ct), async relay =>
            {
                var status = await relay.Restart(cancellationToken).ConfigureAwait(false);
                // Any status other than Success becomes an InvalidOperationException that carries
                // the status.
                if (status != DiagnosticsStatus.Success)
                {
                    throw new InvalidOperationException($"The device did not restart: {status}.");
                }

                return true;
            }, cancellationToken);
        }

        /// <inheritdoc/>
        public override Task RefreshScreenProperties(IDevice device, CancellationToken cancellationToken)
        {
            // The provider check comes first because the cast below would fail for any other
            // device type. The resolution is read synchronously from the native device.
            this.ValidateDevice(device);
            var iosDevice = (iOSDevice)device;
            iosDevice.Resolution = iosDevice.NativeDevice.GetResolution();
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public override Dictionary<string, object> GetDeviceSettings(IDevice device, string domain)
        {
            // A null key reads the whole domain as a dictionary.
            return this.UseLockdown(device, lockdown => lockdown.GetValue<Dictionary<string, object>>(domain, null, CancellationToken.None));
        }

        /// <inheritdoc/>
        public override object GetDeviceSetting(IDevice device, string domain, string key)
        {
            return this.UseLockdown(device, lockdown => lockdown.GetValue<object>(domain, key, CancellationToken.None));
        }

        /// <inheritdoc/>
        public override void SetDeviceSetting(IDevice device, string domain, string key, string value)
        {
            // The write is wrapped in a session that is started before SetValue and stopped after
            // it; UseLockdown blocks until the lambda's task finishes.
            this.UseLockdown(device, async lockdown =>
            {
                await lockdown.StartSession(CancellationToken.None).ConfigureAwait(false);
                await lockdown.SetValue(domain, key, value, CancellationToken.None).ConfigureAwait(false);
                await lockdown.StopSession(CancellationToken.None).ConfigureAwait(false);
                return true;
            });
        }

        /// <inheritdoc/>
        public override Task StartApp(IDevice device, IDeployedApp app, IEnumerable<string> arguments, CancellationToken cancellationToken)
        {
            if (app == null)
            {
                throw new ArgumentNullException(nameof(app));
            }

            // Delegates by bundle identifier. The process id from the overload below is not passed
            // on, because the result is returned as a plain Task.
            return this.StartApp(device, app.AppId, arguments, cancellationToken);
        }

        /// <summary>
        /// Starts an installed app through the instruments process control service.
        /// </summary>
        /// <inheritdoc/>
        public Task<int> StartApp(IDevice device, string bundleIdentifier, IEnumerable<string> arguments, CancellationToken cancellationToken)
        {
            return this.UseInstruments(device, async instruments =>
            {
                // The app is matched by exact CFBundleIdentifier among the apps the instruments
                // service lists. If nothing matches, this throws instead of starting anything.
                var app = (await instruments.GetInstalledApplications(cancellationToken).ConfigureAwait(false)).FirstOrDefault(a => a.CFBundleIdentifier == bundleIdentifier);
                if (app == null)
                {
                    throw new InvalidOperationException($"The app '{bundleIdentifier}' is not installed on the device {device.UniqueId}.");
                }

                // Null arguments become an empty array.
                return await instruments.StartApp(app, arguments ?? Array.Empty<string>(), false, cancellationToken).ConfigureAwait(false);
            }, cancellationToken);
        }

        /// <summary>
        /// Lists the processes through the instruments device info service.
        /// </summary>
        /// <inheritdoc/>
        public Task<IEnumerable<RunningProcess>> ListProcessesAsync(IDevice device, CancellationToken cancellationToken)
        {
            return this.UseInstruments(device, async instruments =>
            {
                var processes = await instruments.GetRunningProcesses(cancellationToken).ConfigureAwait(false);
                // Only the pid and name of each process are kept. The array is built before the
                // instruments client is disposed.
                return processes.Select(p => new RunningProcess { ProcessId = p.Pid, Name = p.Name }).ToArray().AsEnumerable();
            }, cancellationToken);
        }

        /// <summary>
        /// Kills a process through the instruments process control service.
        /// </summary>
        /// <inheritdoc/>
        public override Task KillProcess(IDevice device, int processId, CancellationToken cancellationToken)
        {
            return this.UseInstruments(device, async instruments =>
            {
                await instruments.KillApp(processId, cancellationToken).ConfigureAwait(false);
                return true;
            }, cancellationToken);
        }

        /// <inheritdoc/>
        public override IEnumerable<RunningProcess> ListProcesses(IDevice device) => throw NotYet(nameof(ListProcesses));

        /// <inheritdoc/>
        public Task<EndPoint> LaunchWebDriverAgent(IDevice device, CancellationToken cancellationToken) => throw NotYet(nameof(LaunchWebDriverAgent));

        /// <inheritdoc/>
        public Task KillWebDriverAgent(IDevice device, CancellationToken cancellationToken) => throw NotYet(nameof(KillWebDriverAgent));

        /// <inheritdoc/>
        public Task<CrashReportDetails> GetCrashReport(IDevice device, IDeployedApp app, CancellationToken cancellationToken) => throw NotYet(nameof(GetCrashReport));

        /// <inheritdoc/>
        public Task ClickAlertButton(IDevice device, string button, CancellationToken cancellationToken) => throw NotYet(nameof(ClickAlertButton));

        /// <inheritdoc/>
        public Task<string> GetAlertText(IDevice device, CancellationToken cancellationToken) => throw NotYet(nameof(GetAlertText));

        /// <inheritdoc/>
        public Task<IEnumerable<string>> GetAlertButtons(IDevice device, CancellationToken cancellationToken) => throw NotYet(nameof(GetAlertButtons));

        /// <inheritdoc/>
        public void ReconnectApp(IDevice device, int processId) => throw NotYet(nameof(ReconnectApp));

        /// <inheritdoc/>
        public IDebuggerSession GetBrowserDebugger(IDevice device, int index) => throw NotYet(nameof(GetBrowserDebugger));

        /// <inheritdoc/>
        public override Task ClearAppSettings(IDevice device, IApplication app, CancellationToken cancellationToken) => throw NotYet(nameof(ClearAppSettings));

        /// <inheritdoc/>
        /// <summary>
        /// Listens on a free port of the loopback address and connects every client that comes in
        /// to <paramref name="devicePort"/> of the device, through usbmuxd.
        /// </summary>
        /// <inheritdoc/>
        public override Task<EndPoint> StartPortForwarding(IDevice device, int devicePort)
        {
            // Validation comes first, so a foreign device throws before any listener is opened.
            this.ValidateDevice(device);

            // Port 0 lets the operating system pick a free loopback port. The chosen port is read
            // back from LocalEndpoint after Start.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var endPoint = (IPEndPoint)listener.LocalEndpoint;
            // The entry is stored before the accept loop starts, so StopPortForwarding can find it
            // as soon as this method returns.
            this.portForwards[(device.UniqueId, devicePort, endPoint.Port)] = listener;
            // The accept loop runs without being awaited and ends when the listener is stopped.
            _ = this.Forward(listener, device, devicePort);

            return Task.FromResult<EndPoint>(endPoint);
        }

        /// <inheritdoc/>
        public override void StopPortForwarding(IDevice device, int devicePort, int localPort)
        {
            this.ValidateDevice(device);

            // A combination of device, device port and local port that was never forwarded, or was
            // already stopped, is ignored.
            if (this.portForwards.TryRemove((device.UniqueId, devicePort, localPort), out TcpListener listener))
            {
                // Stopping the listener makes the pending accept in Forward throw, which ends that
                // loop. Connections that were already accepted keep their own tasks.
                listener.Stop();
            }
        }

        /// <summary>
        /// Tells whether usbmuxd can connect to <paramref name="devicePort"/> of the device.
        /// </summary>
        /// <inheritdoc/>
        public override bool IsPortOpen(IDevice device, int devicePort)
        {
            // Opens a muxer connection to the port and disposes it at once, waiting synchronously
            // for the result.
            try
            {
                this.Use(device, (muxer, muxerDevice, ct) => muxer.Connect(muxerDevice, devicePort, ct), stream => Task.FromResult(true), CancellationToken.None).GetAwaiter().GetResult();
                return true;
            }
            catch (MuxerException)
            {
                // Only a MuxerException counts as a closed port. Any other failure, such as the
                // argument errors from ValidateDevice, propagates to the caller.
                return false;
            }
        }

        /// <inheritdoc/>
        public override Task UpdateLocationServices(IDevice device, LocationService[] locationServices, CancellationToken cancellationToken) => throw NotYet(nameof(UpdateLocationServices));

        /// <inheritdoc/>
        public override IScreenshotFeed GetScreenshotFeed(IDevice device) => throw NotYet(nameof(GetScreenshotFeed));

        /// <inheritdoc/>
        public override VncConnection GetVncConnection(IDevice device, CancellationToken cancellationToken) => throw NotYet(nameof(GetVncConnection));

        /// <inheritdoc/>
        public override string GetHash(IDevice device, HashAlgorithm algorithm, string path) => throw NotYet(nameof(GetHash));

        /// <inheritdoc/>
        public override IEnumerable<string> GetNetworkInterfaces(IDevice device, CancellationToken cancellationToken) => throw NotYet(nameof(GetNetworkInterfaces));

        /// <inheritdoc/>
        public override IEnumerable<NetworkInterfaceStatistic> GetNetworkInterfaceStatistics(IDevice device, string @interface, CancellationToken cancellationToken) => throw NotYet(nameof(GetNetworkInterfaceStatistics));

        /// <inheritdoc/>
        public override Task GrantPermissions(IDevice device, IApplication app) => throw NotYet(nameof(GrantPermissions));

        /// <inheritdoc/>
        public override IBatteryInformation GetBatteryInformation(IDevice device) => throw NotYet(nameof(GetBatteryInformation));

        /// <inheritdoc/>
        public override IEnumerable<IDiskInformation> GetDiskInformation(IDevice device) => throw NotYet(nameof(GetDiskInformation));

        /// <inheritdoc/>
        public override Task<EndPoint> GetDeviceAutomationEndPoint(IDevice device, CancellationToken cancellationToken)
        {
            // The automation endpoint is a new loopback forward to port 8100 on the device, so
            // each call opens another listener.
            return this.StartPortForwarding(device, DeviceAgentPort);
        }

        /// <inheritdoc/>
        public override Task SetLocation(IDevice device, double latitude, double longitude, CancellationToken cancellationToken) => throw NotYet(nameof(SetLocation));

        /// <inheritdoc/>
        protected override ObservableDeviceCollection CreateDeviceCollection()
        {
            // The collection is given the provider itself; RefreshDevices later casts Devices back
            // to DeviceCollection.
            return new DeviceCollection(this);
        }

        /// <inheritdoc/>
        protected override void ValidateDevice(IDevice device)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            // Both the runtime type and the provider id must match, so an iOSDevice whose
            // ProviderId differs from this provider's Id is rejected too.
            if (!(device is iOSDevice) || device.ProviderId != this.Id)
            {
                throw new ArgumentOutOfRangeException(nameof(device), $"The device {device.UniqueId} is not an iOS device of this provider.");
            }
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            // After the base class has been disposed, the device manager is disposed if it
            // implements IDisposable, and every forwarding listener is stopped.
            base.Dispose(disposing);

            if (disposing)
            {
                (this.MobileDeviceManager as IDisposable)?.Dispose();

                foreach (var listener in this.portForwards.Values)
                {
                    listener.Stop();
                }
            }
        }

        /// <summary>
        /// Builds the exception thrown by the members this provider does not support, naming the
        /// member.
        /// </summary>
        private static NotSupportedException NotYet(string member)
        {
            return new NotSupportedException($"The iOS provider does not support {member} yet.");
        }

        private static IDeployedApp ToDeployedApp(InstalledApp app)
        {
            // ExecutablePath joins Path and BundleExecutable with '/'; for example, /x/A.app and A
            // give /x/A.app/A, and it stays null when there is no Path. Only apps whose
            // ApplicationType is exactly "User" (ordinal, case-sensitive) are marked as
            // downloadable.
            return new AutomatableApp
            {
                AppId = app.BundleIdentifier,
                FileName = app.Path,
                Version = app.CoreFoundationProperties.BundleVersion,
                VersionDisplayName = app.CoreFoundationProperties.BundleShortVersionString,
                ExecutablePath = app.Path == null ? null : app.Path + "/" + app.BundleExecutable,
                CanDownloadFromDevice = string.Equals(app.ApplicationType, "User", StringComparison.Ordinal),
                ProvisioningProfileId = app.DalrilorProperties.ProvisioningProfileId,
            };
        }

        private Task<MuxerDevice> GetMuxerDevice(IMuxerDeviceClient muxer, IDevice device, CancellationToken cancellationToken)
        {
            // Every muxer-based operation passes through here, so each one validates the device
            // before asking usbmuxd for it by unique id.
            this.ValidateDevice(device);
            return muxer.GetDevice(device.UniqueId, cancellationToken);
        }

        /// <summary>
        /// Opens a muxer client, finds the device, connects one service client through connect and
        /// runs use on it. Client and muxer are both disposed once use's task completes or throws,
        /// so use must finish its work with the client before its task ends.
        /// </summary>
        private async Task<TResult> Use<TClient, TResult>(IDevice device, Func<IMuxerDeviceClient, IMuxerDevice, CancellationToken, Task<TClient>> connect, Func<TClient, Task<TResult>> use, CancellationToken cancellationToken)
            where TClient : IDisposable
        {
            using (var muxer = this.muxerFactory())
            {
                var muxerDevice = await this.GetMuxerDevice(muxer, device, cancellationToken).ConfigureAwait(false);

                using (var client = await connect(muxer, muxerDevice, cancellationToken).ConfigureAwait(false))
                {
                    return await use(client).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Like Use, except that the instruments client also needs Connect before use runs.
        /// </summary>
        private async Task<TResult> UseInstruments<TResult>(IDevice device, Func<InstrumentsClient, Task<TResult>> use, CancellationToken cancellationToken)
        {
            using (var muxer = this.muxerFactory())
            {
                var muxerDevice = await this.GetMuxerDevice(muxer, device, cancellationToken).ConfigureAwait(false);

                using (var instruments = await InstrumentsClient.Create(muxer, muxerDevice, cancellationToken).ConfigureAwait(false))
                {
                    await instruments.Connect(cancellationToken).ConfigureAwait(false);
                    return await use(instruments).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Accepts clients until the listener is stopped. Each accepted client is served on its own
        /// task, so a long connection does not hold up the next accept.
        /// </summary>
        private async Task Forward(TcpListener listener, IDevice device, int devicePort)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync().ConfigureAwait(false);
                }
                catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
                {
                    // A stopped listener surfaces here as a SocketException or an
                    // ObjectDisposedException, and either one ends the loop quietly.
                    return;
                }

                // Each connection gets its own muxer client and device connection, and both are
                // disposed together with the TCP client when bridging ends.
                _ = Task.Run(async () =>
                {
                    using (client)
                    using (var muxer = this.muxerFactory())
                    {
                        // I/O, muxer, socket and disposal errors end only this connection. They
                        // are caught inside the task, so the accept loop keeps running.
                        try
                        {
                            // No cancellation token is used, so a bridged connection runs until
                            // one side closes or fails.
                            var muxerDevice = await this.GetMuxerDevice(muxer, device, CancellationToken.None).ConfigureAwait(false);
                            using (var deviceStream = await muxer.Connect(muxerDevice, devicePort, CancellationToken.None).ConfigureAwait(false))
                            using (var clientStream = client.GetStream())
                            {
                                // Either side closing ends the connection.
                                await Task.WhenAny(clientStream.CopyToAsync(deviceStream), deviceStream.CopyToAsync(clientStream)).ConfigureAwait(false);
                            }
                        }
                        catch (Exception ex) when (ex is IOException || ex is MuxerException || ex is SocketException || ex is ObjectDisposedException)
                        {
                        }
                    }
                });
            }
        }

        private TResult UseLockdown<TResult>(IDevice device, Func<ManagedLockdownClient, Task<TResult>> use)
        {
            // Runs a lockdown call through Use with no cancellation and blocks for the result. The
            // synchronous settings members all go through here.
            return this.Use(device, ManagedLockdownClient.Connect, use, CancellationToken.None).GetAwaiter().GetResult();
        }
    }
}
