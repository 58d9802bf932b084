using Microsoft.Extensions.Logging;
using Dalrilor.Common;
using Dalrilor.Common.IO;
using Dalrilor.Common.Android;
using Dalrilor.Runtime;
using Dalrilor.Primitives;
using RemoteViewing.Vnc;
using SharpAdbClient;
using SharpAdbClient.Exceptions;
using SharpAdbClient.DeviceCommands;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Dalrilor.Runtime.Android;
using Dalrilor.Devices.Android.Mini;
using Dalrilor.Devices.Android.ScrCpy;
using Dalrilor.Vnc;
using Dalrilor.Runtime.Vnc;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Dalrilor.Devices.Android.OpenStf;

namespace Dalrilor.Devices.Android
{
    /// <summary>
    /// Provides access to Android devices connected using USB
    /// that are visible to the current machine.
    /// </summary>
    [Guid("EF64B429-9C24-4D4D-A926-5ED446028C05")]
    public class LocalDeviceProvider : DeviceProviderBase, IAndroidDeviceProvider
    {
        /// <summary>
        /// The lowest API level that is supported by the Android provider.
        /// </summary>
        public const int RequiredApiLevel = 10;

        /// <summary>
        /// Device-side port that GetDeviceAutomationEndPoint forwards to.
        /// </summary>
        internal const int DeviceAgentPort = 6790;

        /// <summary>
        /// One helper client is cached per device. Each getter below drops a disposed entry and
        /// builds a new client on the next call.
        /// </summary>
        private readonly ConcurrentDictionary<IDevice, IMiniCapClient> miniCapClients
            = new ConcurrentDictionary<IDevice, IMiniCapClient>();

        private readonly ConcurrentDictionary<IDevice, ScrCpyClient> scrCpyClients
           = new ConcurrentDictionary<IDevice, ScrCpyClient>();

        private readonly ConcurrentDictionary<IDevice, IAndroidTouchClient> miniTouchClients
            = new ConcurrentDictionary<IDevice, IAndroidTouchClient>();

        private readonly ConcurrentDictionary<IDevice, IKeyboardAgentClient> stfAgentClients
            = new ConcurrentDictionary<IDevice, IKeyboardAgentClient>();

        private readonly ConcurrentDictionary<IDevice, IStfServiceClient> stfServiceClients
            = new ConcurrentDictionary<IDevice, IStfServiceClient>();

        private readonly LocalDeviceProviderEventSource eventSource;
        private readonly ISettings settings;
        private IAndroidDebugBridgeClient adb;

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalDeviceProvider"/> class.
        /// </summary>
        /// <param name="clientOnly">
        /// <c>true</c> if the current <see cref="LocalDeviceProvider"/> should operate in client only
        /// mode; otherwise, <c>false</c>.
        /// </param>
        /// <param name="adbHost">
        /// The host name of the computer running Android Debug Bridge (adb).
        /// </param>
        /// <param name="settings">
        /// The settings for the local device proider.
        /// </param>
        public LocalDeviceProvider(bool clientOnly, string adbHost, ISettings settings)
            : this(new AndroidDebugBridgeClient(new DnsEndPoint(adbHost, 5037), settings)
                  {
                      ClientOnly = clientOnly
                  }, settings)
        {
        }

        internal LocalDeviceProvider(IAndroidDebugBridgeClient adb, ISettings settings)
            : this(adb, settings, LocalDeviceProviderEventSource.Instance)
        {
        }

        /// <summary>
        /// The adb client is injected here. Only the event source is required to be non-null.
        /// </summary>
        internal LocalDeviceProvider(IAndroidDebugBridgeClient adb, ISettings settings, LocalDeviceProviderEventSource eventSource)
        {
            this.adb = adb;
            this.settings = settings;
            this.eventSource = eventSource ?? throw new ArgumentNullException(nameof(eventSource));
        }

        /// <summary>
        /// Prevents a default instance of the <see cref="LocalDeviceProvider"/> class from being
        /// created. Protected constructor needed for testing purposes (this allows the test project to
        /// create a derived class, and the derived class may then invoke the Dispose() method from this class.)
        /// </summary>
        protected LocalDeviceProvider()
        {
        }

        /// <summary>
        /// Gets the name of the <see cref="IDeviceProvider"/> type. Can be used to specify the <see cref="IDeviceProvider"/>
        /// to use when calling the <see cref="Manager.Instance"/>.GetDeviceProvider&lt;T&gt; method.
        /// </summary>
        public static string ProviderName { get; } = "Android";

        /// <summary>
        /// Gets the name of the device provider.
        /// </summary>
        public override string Name
        {
            get
            {
                this.EnsureNotDisposed();
                return ProviderName;
            }
        }

        /// <summary>
        /// Installs the specified application package to the device.
        /// </summary>
        /// <param name="device">
        /// The device on which to install the application package.
        /// </param>
        /// <param name="app">
        /// The .apk to install.
        /// </param>
        /// <param name="apkIdentifier">
        /// An <see cref="Guid" /> which may be used to minimize disk IO.
        /// </param>
        /// <param name="progress">
        /// An <see cref="IProgress{T}"/> to track the installation progress.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> used to cancel the asynchronous operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task" /> which represents the asynchronous operation.
        /// </returns>
        public async Task InstallApp(IDevice device, IApplication app, Guid apkIdentifier, IProgress<int> progress, CancellationToken cancellationToken)
        {
            EnsureNotDisposed();
            // Validation happens before Task.Run, so bad arguments throw to the caller directly
            // rather than through the task.
            this.ValidateAppAndDevice(device, app);

            // The token only stops the work from starting. Once InstallAppSync is running it goes
            // to completion.
            await Task.Run(() => this.InstallAppSync(device, app, apkIdentifier, progress), cancellationToken).ConfigureAwait(false);
        }

        public Task InstallIfNewer(IDevice device, Stream stream, CancellationToken cancellationToken)
        {
            return this.InstallIfNewer(device, stream, Guid.NewGuid(), cancellationToken);
        }

        public async Task InstallIfNewer(IDevice device, Stream stream, Guid apkIdentifier, CancellationToken cancellationToken)
        {
            using (var package = new ApkPackage(stream, true))
            {
                var appId = package.AppId;
                var appVersion = package.VersionDisplayName;

                var apps = await this.GetInstalledApplications(device, false, true, cancellationToken).ConfigureAwait(false);
                // Package names are compared ignoring case. This overload includes test servers,
                // so they can be found and updated here too.
                bool exists = apps.Any(a => string.Equals(a.AppId, appId, StringComparison.OrdinalIgnoreCase));

                // Check the version of the installed app
                if (exists)
                {
                    var version = await this.GetApplicationVersion(device, appId, cancellationToken).ConfigureAwait(false) as AndroidApplicationVersion;

                    // Only an exact, case-insensitive match of VersionName skips the install. Any
                    // other name, higher or lower, reinstalls. A missing version also reinstalls.
                    if (version != null && string.Equals(version.VersionName, appVersion, StringComparison.OrdinalIgnoreCase))
                    {
                        return;
                    }
                }

                // The pushed file gets the current local time as its modification time, since
                // there is no local file to take it from.
                this.Install(device, package, apkIdentifier, DateTime.Now, null);
            }
        }

        public void Install(IDevice device, ApkPackage application, Guid apkIdentifier, DateTime modified, IProgress<int> progress)
        {
            if (application == null)
            {
                throw new ArgumentNullException(nameof(application));
            }

            var androidDevice = this.GetDevice(device);
            string tempPath = $"/data/local/tmp/{apkIdentifier}.apk";
            var appId = application.AppId;

            // Reading the manifest moved the stream, so it is rewound before pushing the full APK.
            application.Stream.Position = 0;
            // Clears any file left at the same temporary path before pushing.
            androidDevice.DeleteFileIfExists(this.adb, tempPath);
            androidDevice.PushFile(this.adb, application.Stream, modified, tempPath, Convert.ToInt32("0777", 8), progress);

            // The push is verified before anything is removed, so a failed push leaves the
            // installed app and its data untouched.
            if (androidDevice.Exists(this.adb, tempPath))
            {
                // Uninstall the app if an older version exists
                if (androidDevice.IsPackageInstalled(this.adb, appId))
                {
                    var packageManager = new PackageManager(this.adb.Client, androidDevice, syncServiceFactory: (a, d) => this.adb.SyncServiceFactory(d));
                    packageManager.UninstallPackage(appId);
                }

                try
                {
                    // Delete the app data.
                    string dataPath = $"/data/data/{appId}";

                    // On devices where this folder cannot be read, PermissionDeniedException is
                    // caught below and installation continues.
                    if (androidDevice.Exists(this.adb, dataPath))
                    {
                        androidDevice.DeleteFileIfExists(this.adb, dataPath);
                    }
                }
                catch (PermissionDeniedException)
                {
                    // The app data folder is not accessible on every device
                }

                // The APK is installed from the pushed temporary file, which is then deleted.
                androidDevice.InstallRemotePackageUnsafe(device.Configuration.OperatingSystemVersion, this.adb.Client, tempPath, true);
                androidDevice.DeleteFileIfExists(this.adb, tempPath);
            }
            else
            {
                throw new InvalidOperationException("The apk file is not pushed correctly to the device.");
            }
        }

        /// <summary>
        /// Installs an application on an Android device.
        /// </summary>
        /// <param name="device">
        /// The device on which to install the <paramref name="app"/>.
        /// </param>
        /// <param name="app">
        /// The application to install.
        /// </param>
        /// <param name="reinstall">
        /// <c>true</c> to uninstall the application first if it is already installed.
        /// </param>
        /// <param name="progress">
        /// An <see cref="IProgress{T}"/> to track the installation progress.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> used to cancel the asynchronous operation.
        /// </param>
        /// <exception cref="EqualException">
        /// The device is not validate for this device provider.
        /// </exception>
        /// <exception cref="NotSupportedException">
        /// The device is not validate for this device provider.
        /// </exception>
        /// <exception cref="AdbException">
        /// An error occurred while communicating with the Android Debug Bridge (adb).
        /// </exception>
        public override async Task InstallApp(IDevice device, IApplication app, bool reinstall, IProgress<int> progress, CancellationToken cancellationToken)
        {
            // The name of the directory to where we will upload the file
            Guid id = Guid.NewGuid();

            // With reinstall, an installed copy is removed with keepData false, so its data goes
            // too. The check leaves out test servers, so an installed test server is not
            // uninstalled here.
            if (reinstall)
            {
                var apps = await this.GetInstalledApplications(device, true, false, cancellationToken).ConfigureAwait(false);
                bool installed = apps.Any(a => string.Equals(a.AppId, app.AppId, StringComparison.OrdinalIgnoreCase));

                if (installed)
                {
                    await this.UninstallApp(device, app, false, cancellationToken).ConfigureAwait(false);
                }
            }

            // The new Guid names the temporary file on the device: /data/local/tmp/<guid>.apk.
            await this.InstallApp(device, app, id, progress, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Refreshes the Android devices.
        /// </summary>
        public override void RefreshDevices()
        {
            this.EnsureNotDisposed();
            ((LocalDeviceCollection)this.Devices).Refresh();
        }

        /// <summary>
        /// Starts an Android application on a device.
        /// </summary>
        /// <param name="device">
        /// The <see cref="IDevice"/> on which to start the application.
        /// </param>
        /// <param name="app">
        /// The <see cref="IDeployedApp"/> to start.
        /// </param>
        /// <param name="arguments">
        /// Arguments passed to the <paramref name="app"/> when it starts.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> used to cancel the asynchronous operation.
        /// </param>
        /// <returns>
        /// A task which represents the asynchronous operation.
        /// </returns>
        public override async Task StartApp(IDevice device, IDeployedApp app, IEnumerable<string> arguments, CancellationToken cancellationToken)
        {
            if (app == null)
            {
                throw new ArgumentNullException(nameof(app));
            }

            // The APK is pulled from the device into a temporary file so the manifest can be read.
            // This requires app.CanDownloadFromDevice.
            using (var tempFileStream = new TempFileStream())
            {
                await GetInstalledApplication(device, app, tempFileStream, null, cancellationToken).ConfigureAwait(false);
                using (var apkPackage = new ApkPackage(tempFileStream))
                {

                    // If the app has one main activity we specify it directly
                    var mainActivities = apkPackage.Manifest.MainActivities;
                    string entryPoint = string.Empty;

                    // One main activity is launched directly, as appId/activity.
                    if (mainActivities.Count == 1)
                    {
                        entryPoint = mainActivities.First().Name;
                    }
                    else if (mainActivities.Count > 1)
                    {
                        // Sometimes, there are multiple main activities, but only main
                        // activity is enabled.
                        entryPoint = mainActivities.Where(a => (bool)apkPackage.Resources.GetResource(a.ResourceToken).Value).ToArray().FirstOrDefault()?.Name;
                    }

                    var command = "am start " + QuoteShellArgument(app.AppId);

                    if (!string.IsNullOrEmpty(entryPoint))
                    {
                        // For example, com.example.demo with .Main gives am start
                        // 'com.example.demo/.Main'.
                        command = "am start " + QuoteShellArgument(app.AppId + "/" + entryPoint);
                    }

                    await this.ExecuteShellCommand(device, command, cancellationToken).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Clears the settings and data files of an application.
        /// </summary>
        /// <param name="device">
        /// The device on which to clear the data located in <paramref name="app"/>.
        /// </param>
        /// <param name="app">
        /// The app for which to clear all personal data.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> used to cancel the asynchronous operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public override async Task ClearAppSettings(IDevice device, IApplication app, CancellationToken cancellationToken)
        {
            if (app == null)
            {
                throw new ArgumentNullException(nameof(app));
            }

            this.EnsureNotDisposed();
            this.ValidateDevice(device);

            // The result is discarded. The call only makes sure the device is still connected, and
            // throws DeviceNotFoundException if it is not.
            this.GetDevice(device);
            string command = string.Format("pm clear {0}", QuoteShellArgument(app.AppId));
            var result = await this.ExecuteShellCommand(device, command, cancellationToken).ConfigureAwait(false);
            // Besides the "Error"/"Exception" check in ExecuteShellCommand, output containing
            // "Failed" is also treated as failure. It is logged and then thrown.
            if (result.Contains("Failed"))
            {
                this.eventSource.ShellOperation(device.ToString(), command, result);
                throw new InvalidOperationException(result);
            }

            this.eventSource.ShellOperation(device.ToString(), command, string.Empty);
        }

        /// <summary>
        /// Removes an application from an Android device.
        /// </summary>
        /// <param name="device">
        /// The device on which to remove the <paramref name="app"/>.
        /// </param>
        /// <param name="app">
        ///  The app to remove.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> used to cancel the asynchronous operation.
        /// </param>
        /// <returns>
        /// A task which represents the asynchronous operation.
        /// </returns>
        public override async Task UninstallApp(IDevice device, IApplication app, CancellationToken cancellationToken)
        {
            await this.UninstallApp(device, app, true, cancellationToken).ConfigureAwait(false);
        }


        /// <summary>
        /// Removes an application from an Android device.
        /// </summary>
        /// <param name="device">
        /// The device on which to remove the <paramref name="app"/>.
        /// </param>
        /// <param name="app">
        ///  The app to remove.
        /// </param>
        /// <param name="keepData"><c>true</c> to keep the data and cache directories around after the package removal. Appropriate for reinstalling the application.</param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> used to cancel the asynchronous operation.
        /// </param>
        /// <returns>
        /// A task which represents the asynchronous operation.
        /// </returns>
        public async Task UninstallApp(IDevice device, IApplication app, bool keepData = true, CancellationToken cancellationToken = default)
        {
            if (app == null)
            {
                throw new ArgumentNullException(nameof(app));
            }

            this.EnsureNotDisposed();
            this.ValidateDevice(device);

            // Presence check only. Throws DeviceNotFoundException if adb no longer lists the
            // device.
            _ = this.GetDevice(device);
            // -k keeps the data and cache directories. The public three-argument overload always
            // keeps them.
            var dataParameter = keepData ? "-k " : string.Empty;
            var command = "pm uninstall " + dataParameter + QuoteShellArgument(app.AppId);
            await this.ExecuteShellCommand(device, command, cancellationToken).ConfigureAwait(false);

            this.eventSource.ShellOperation(device.ToString(), command, string.Empty);
        }

        /// <summary>
        /// Executes a shell command on the device.
        /// </summary>
        /// <param name="device">
        /// The device on which to execute the command.
        /// </param>
        /// <param name="command">
        /// The command to execute.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> used to cancel the asynchronous operation.
        /// </param>
        /// <returns>
        /// A task which returns the contents of the standard output.
        /// </returns>
        public async Task<string> ExecuteShellCommand(IDevice device, string command, CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();
            this.ValidateDevice(device);

            this.eventSource.ShellOperationStarting(device.ToString(), command);
            var androidDevice = this.GetDevice(device);

            var receiver = new ShellOutputReceiver();

            try
            {
                await this.adb.Client.ExecuteRemoteCommandAsync(command, androidDevice, receiver, cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                // Runs in finally, so the output gathered so far is logged even when the command
                // throws or is cancelled.
                this.eventSource.ShellOperation(device.ToString(), command, receiver.ToString());
            }

            var result = receiver.ToString();

            // Any output that contains "Exception" or "Error", in any position and case-sensitive,
            // is treated as a failure and thrown as a plain Exception. So a command whose normal
            // output includes either word cannot be run through this overload; use the
            // line-receiver overload instead.
            if (result.Contains("Exception") || result.Contains("Error"))
            {
                throw new Exception(result);
            }

            return result;
        }

        /// <summary>
        /// Streams each output line to lineReceiver. It does no logging and no "Error"/"Exception"
        /// check, so failures show up only in the lines themselves.
        /// </summary>
        public Task ExecuteShellCommand(IDevice device, string command, Action<string> lineReceiver, CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();
            this.ValidateDevice(device);

            var androidDevice = this.GetDevice(device);
            var receiver = new ShellOutputReceiver(lineReceiver);

            return this.adb.Client.ExecuteRemoteCommandAsync(command, androidDevice, receiver, cancellationToken);
        }


        /// <summary>
        /// Gets the value of an Android build property from the device.
        /// </summary>
        /// <param name="device">
        /// The device for which to get the value of the <paramref name="propertyName"/> build property.
        /// </param>
        /// <param name="propertyName">
        /// The name of the property.
        /// </param>
        /// <returns>
        /// The value of the <paramref name="propertyName"/> build property.
        /// </returns>
        /// <exception cref="EqualException">
        /// The device is not validate for this device provider.
        /// </exception>
        /// <exception cref="NotSupportedException">
        /// The device is not validate for this device provider.
        /// </exception>
        public string GetProperty(IDevice device, string propertyName)
        {
            this.EnsureNotDisposed();
            this.ValidateDevice(device);
            var result = this.GetDevice(device).GetProperties(this.adb.Client);
            // GetProperties returns a dictionary, so a property the device does not report throws
            // KeyNotFoundException.
            return result[propertyName];
        }

        /// <summary>
        /// Gets the value of an environment variable from the device.
        /// </summary>
        /// <param name="device">
        /// The device for which to get the value of the <paramref name="environmentVariableName"/> variable.
        /// </param>
        /// <param name="environmentVariableName">
        /// The name of the environment variable.
        /// </param>
        /// <returns>
        /// The value of the <paramref name="environmentVariableName"/> environment variable.
        /// </returns>
        /// <exception cref="EqualException">
        /// The device is not validate for this device provider.
        /// </exception>
        /// <exception cref="NotSupportedException">
        /// The device is not validate for this device provider.
        /// </exception>
        public string GetEnvironmentVariable(IDevice device, string environmentVariableName)
        {
            this.EnsureNotDisposed();
            this.ValidateDevice(device);
            var result = this.GetDevice(device).GetEnvironmentVariables(this.adb.Client);
            // A variable the device does not report throws KeyNotFoundException.
            return result[environmentVariableName];
        }

        /// <summary>
        /// Restarts the device and waits for it to come back online.
        /// </summary>
        /// <param name="device">
        /// The device to restart.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> used to cancel the asynchronous operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public override async Task Reboot(IDevice device, CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();
            this.ValidateDevice(device);

            // The ID is taken before the reboot, because the device disappears and comes back
            // during the waits below.
            string deviceId = device.UniqueId;
            var androidDevice = this.GetDevice(device);
            this.adb.Client.Reboot(androidDevice);

            // Waits for the device to leave and then to return. The timeouts come from settings
            // and are in seconds.
            await this.Devices.WaitForDeviceRemoved(deviceId, cancellationToken, TimeSpan.FromSeconds(settings.DeviceDisconnectTimeout)).ConfigureAwait(false);
            await this.Devices.WaitForDeviceAdded(deviceId, cancellationToken, TimeSpan.FromSeconds(settings.DeviceConnectTimeout)).ConfigureAwait(false);
        }

        /// <summary>
        /// Starts port forwarding from an automatically selected port on the local computer to an Android device.
        /// </summary>
        /// <param name="device">
        /// The device to which to forward data, and from which to receive the data.
        /// </param>
        /// <param name="devicePort">
        /// The port on the <paramref name="device"/> to which messages are forwarded.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> representing the asynchronous operation. When the operation completes, the
        /// <see cref="EndPoint"/> property contains the <see cref="EndPoint"/> on the local computer to which messages can be
        /// sent. The <see cref="LocalPort"/> property contains the (automatically selected) port number
        /// on the local computer to which messages can be sent.
        /// </returns>
        /// <exception cref="IOException">
        /// There was an I/O error while starting port forwarding.
        /// </exception>
        public override Task<EndPoint> StartPortForwarding(IDevice device, int devicePort)
        {
            return this.StartPortForwarding(device, $"tcp:{devicePort}");
        }

        public Task<EndPoint> StartPortForwarding(IDevice device, string deviceSocket)
        {
            this.EnsureNotDisposed();
            this.ValidateDevice(device);
            this.eventSource.StartingPortForwarding(device, deviceSocket);

            // The adb list and create calls are synchronous, so they run on the thread pool.
            // Disposal and device checks above still throw on the caller's thread.
            return Task.Run<EndPoint>(() =>
            {
                var androidDevice = this.GetDevice(device);
                // Only forwards to the same device socket on this device's serial number count as
                // existing.
                var existingForwards = this.adb.Client.ListForward(androidDevice).Where(f => f.Remote == deviceSocket && f.SerialNumber == device.SerialNumber).ToArray();

                if (existingForwards.Length != 0)
                {
                    this.eventSource.MultipleExistingPortForwards(device, deviceSocket);
                }

                // When several forwards match, the last one listed is reused, so repeated calls
                // for the same device socket return the same local port instead of opening a new
                // one.
                var existingForward = existingForwards.LastOrDefault();

                if (existingForward != null)
                {
                    var localPort = existingForward.LocalSpec.Port;
                    this.eventSource.RecycledPortForwarding(device, deviceSocket, localPort);
                    return new DnsEndPoint(this.adb.Client.EndPoint.GetHost(), localPort);
                }
                else
                {
                    int localPort = 0;

                    if (!deviceSocket.Contains(":"))
                    {
                        // With localPort still 0, adb again chooses the local port. This branch
                        // handles a bare device socket with no "transport:" prefix.
                        localPort = this.adb.Client.CreateForward(androidDevice, localPort, deviceSocket);
                    }
                    else
                    {
                        // The interpolation inserts the literal 0, so the local spec is "tcp:0"
                        // and adb chooses a free local port. The value returned is the port it
                        // picked.
                        localPort = this.adb.Client.CreateForward(androidDevice, $"tcp:{0}", deviceSocket, true);
                    }

                    this.eventSource.StartedPortForwarding(device, deviceSocket, localPort);
                    return new DnsEndPoint(this.adb.Client.EndPoint.GetHost(), localPort);
                }
            });
        }

        public Task<EndPoint> StartReversePortForwarding(IDevice device, string deviceSocket)
        {
            this.EnsureNotDisposed();
            this.ValidateDevice(device);

            var androidDevice = this.GetDevice(device);
            var existingForwards = this.adb.Client.ListReverseForward(androidDevice).Where(f => f.Remote == deviceSocket && f.SerialNumber == device.SerialNumber).ToArray();

            if (existingForwards.Length != 0)
            {
                this.eventSource.MultipleExistingReversePortForwards(device, deviceSocket);
            }

            var existingForward = existingForwards.LastOrDefault();

            if (existingForward != null)
            {
                var localPort = existingForward.LocalSpec.Port;
                this.eventSource.RecycledPortForwarding(device, deviceSocket, localPort);
                return Task.FromResult<EndPoint>(new DnsEndPoint(this.adb.Client.EndPoint.GetHost(), localPort));
            }
            else
            {
                // The reserved port is held only while the reverse forward is created, and is
                // released when the using block ends. From then on the reverse forward is what
                // ties up the port.
                using (TcpPortReservation reservation = TcpPort.GetAvailablePort())
                {
                    var localPort = reservation.PortNumber;

                    this.adb.Client.CreateReverseForward(androidDevice, deviceSocket, $"tcp:{localPort}", true);

                    this.eventSource.StartedPortForwarding(device, deviceSocket, localPort);
                    return Task.FromResult<EndPoint>(new DnsEndPoint(this.adb.Client.EndPoint.GetHost(), localPort));
                }
            }
        }

        public override void StopPortForwarding(IDevice device, int devicePort, int localPort)
        {
            this.EnsureNotDisposed();
            this.ValidateDevice(device);
            var androidDevice = this.GetDevice(device);

            // The forward is found and removed by its local port.
            this.adb.Client.RemoveForward(androidDevice, localPort);
        }

        /// <summary>
        /// Configures location services on the Android device.
        /// </summary>
        /// <param name="device">The device to configure.</param>
        /// <param name="locationServices">
        /// The location providers that are enabled on the device. For instance,
        /// if the <paramref name="locationServices"/> contains a
        /// <see cref="LocationService.Gps" /> entry, the
        /// device should use GPS for its positioning.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> used to cancel the asynchronous operation.
        /// </param>
        /// <returns>
        /// A task which represents the asynchronous operation.
        /// </returns>
        /// <exception cref="EqualException">
        /// The device is not validate for this device provider.
        /// </exception>
        /// <exception cref="NotSupportedException">
        /// The device is not validate for this device provider.
        /// </exception>
        /// <exception cref="AdbException">
        /// An error occurred while communicating with the Android Debug Bridge (adb).
        /// </exception>
        public override async Task UpdateLocationServices(IDevice device, LocationService[] locationServices, CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();
            this.ValidateDevice(device);

            if (locationServices == null)
            {
                throw new ArgumentNullException(nameof(locationServices));
            }

            var androidLocationServices = new Dictionary<LocationService, string>
            {
                { LocationService.GPS, "gps" },
                { LocationService.MobileNetwork, "network" },
                { LocationService.WiFi, "wifi" }
            };

            // Android 6 and later change providers one at a time with + and -. Each requested
            // provider is added and every other known provider is removed. For example, [Gps,
            // WiFi] sends +gps, +wifi, then -network.
            if (device.Configuration.OperatingSystemVersion.Major >= 6)
            {
                var disabledServices = androidLocationServices.Keys.ToList();

                foreach (var service in locationServices)
                {
                    // A LocationService with no entry in the map throws KeyNotFoundException.
                    await this.ExecuteShellCommand(device, "settings put secure location_providers_allowed +" + androidLocationServices[service], cancellationToken).ConfigureAwait(false);
                    disabledServices.Remove(service);
                }

                foreach (var disabled in disabledServices)
                {
                    await this.ExecuteShellCommand(device, "settings put secure location_providers_allowed -" + androidLocationServices[disabled], cancellationToken).ConfigureAwait(false);
                }
            }
            else
            {
                // Earlier versions take the whole list at once, for example 'gps,wifi'. An empty
                // array writes '', which disables every provider.
                var formattedSpecifiers = locationServices.Select(l => androidLocationServices[l]);
                await this.ExecuteShellCommand(device, "settings put secure location_providers_allowed '" + string.Join(",", formattedSpecifiers) + "'", cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Clicks at a particular absolute position of the device. To click on a view,
        /// use <see cref="TakeScreenshot(IDevice, CancellationToken)"/> to determine the current bounds
        /// of the view.
        /// </summary>
        /// <param name="device">
        /// The device on which to click.
        /// </param>
        /// <param name="x">
        /// The X coordinate.
        /// </param>
        /// <param name="y">
        /// The Y coordinate.
        /// </param>
        /// <exception cref="EqualException">
        /// The device is not validate for this device provider.
        /// </exception>
        /// <exception cref="NotSupportedException">
        /// The device is not validate for this device provider.
        /// </exception>
        /// <exception cref="AdbException">
        /// An error occurred while communicating with the Android Debug Bridge (adb).
        /// </exception>
        public void Tap(IDevice device, int x, int y)
        {
            this.EnsureNotDisposed();
            this.ValidateDevice(device);
            var androidDevice = this.GetDevice(device);

            this.adb.Client.ExecuteRemoteCommand($"input tap {x} {y}", androidDevice);
        }

        /// <summary>
        /// Clicks the back button of the device.
        /// </summary>
        /// <param name="device">
        /// The device on which to press the back button.
        /// </param>
        public void Back(IDevice device)
        {
            this.EnsureNotDisposed();
            this.ValidateDevice(device);
            var androidDevice = this.GetDevice(device);

            // Key code 4 is the Android back key.
            this.adb.Client.ExecuteRemoteCommand("input keyevent 4", androidDevice);
        }

        public void Type(IDevice device, string text)
        {
            this.EnsureNotDisposed();
            this.ValidateDevice(device);
            var androidDevice = this.GetDevice(device);

            this.adb.Client.ExecuteRemoteCommand("input text " + QuoteShellArgument(text), androidDevice);
        }

        /// <summary>
        /// Takes a screenshot of the device asynchronously and returns the screenshot image data
        /// as a byte array.
        /// </summary>
        /// <param name="device">
        /// The <see cref="IDevice"/> for which to take a screenshot.
        /// </param>
        /// <param name="cancellationToken">
        /// Allows you to cancel the long-running task; or <c>null</c> to run
        /// the task without a cancellation token.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> that returns the screenshot image data as a
        /// byte array once the result is available.
        /// </returns>
        public override async Task<byte[]> TakeScreenshot(IDevice device, CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();
            this.ValidateDevice(device);
            var androidDevice = this.GetDevice(device);

            var externalStoragePath = this.GetEnvironmentVariable(device, "EXTERNAL_STORAGE");
            var screencapFile = $"{externalStoragePath}/{Guid.NewGuid()}.screencap";

            // screencap -p writes a PNG to a uniquely named file, so concurrent screenshots do not
            // collide.
            this.adb.Client.ExecuteRemoteCommand($"screencap -p {screencapFile}", androidDevice);

            using (var tempFileStream = new TempFileStream())
            {
                // Pull the screenshot from the device
                await Task.Run(() =>
                {
                    using (var service = this.adb.SyncServiceFactory(androidDevice))
                    {
                        service.Pull(screencapFile, tempFileStream, null, cancellationToken);
                    }
                }).ConfigureAwait(false);

                // Rewound because the pull left the position at the end.
                tempFileStream.Position = 0;

                // Convert the stream to a byte array and return it.
                var screenshotData = new byte[tempFileStream.Length];
                await tempFileStream.ReadAsync(screenshotData);

                // The device copy is removed after its bytes are read into memory.
                this.DeleteFileIfExists(device, screencapFile);

                return screenshotData;
            }
        }


        public override IScreenshotFeed GetScreenshotFeed(IDevice device)
        {
            this.EnsureNotDisposed();
            this.ValidateDevice(device);

            // The setting is compared case-sensitively with "scrcpy". Any other value, including
            // null, selects minicap.
            if (this.settings.AndroidScreenshotFeed == "scrcpy")
            {
                return new ScrCpyRawScreenshotFeed(this.GetScrCpyClient(device));
            }

            return new MiniCapRawScreenshotFeed(this.GetMinicapClient(device));
        }

        public override VncConnection GetVncConnection(IDevice device, CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();
            this.ValidateDevice(device);

            // Screen, touch and keyboard all follow the same AndroidScreenshotFeed setting. In
            // scrcpy mode they share the one cached scrcpy client.
            var feed = this.GetScreenshotFeed(device);
            var remoteController = this.GetRemoteController(device, cancellationToken);
            var remoteKeyboard = this.GetRemoteKeyboard(device, cancellationToken);

            // Raw feeds get a framebuffer source that takes raw frames. Other feeds use the
            // generic screenshot source.
            if (feed is IRawScreenshotFeed rawFeed)
            {
                return new VncConnection(new RawScreenshotFeedFramebufferSource(rawFeed),
                    new CompositeRemoteKeyboard(remoteKeyboard),
                    new CompositeRemoteController(remoteController));
            }

            return new VncConnection(new ScreenshotFeedFramebufferSource(feed), new CompositeRemoteKeyboard(remoteKeyboard), new CompositeRemoteController(remoteController));
        }

        public virtual async Task<IVncRemoteController> GetRemoteController(IDevice device, CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();
            this.ValidateDevice(device);

            AndroidRemoteController remoteController = null;

            if (this.settings.AndroidScreenshotFeed == "scrcpy")
            {
                var touchProtocol = new ScrCpyTouchProtocol(this.GetScrCpyClient(device).ScrCpyController);
                remoteController = new AndroidRemoteController(touchProtocol, device);
            }
            else
            {
                // The minitouch path also starts the STF service client that
                // MiniTouchRemoteController receives.
                var minitouch = this.GetMinitouchClient(device);
                var stfService = await this.GetStfServiceClient(device, cancellationToken).ConfigureAwait(false);

                remoteController = new MiniTouchRemoteController(minitouch.Protocol, device, stfService);
            }

            return remoteController;
        }

        public virtual async Task<IVncRemoteKeyboard> GetRemoteKeyboard(IDevice device, CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();
            this.ValidateDevice(device);

            IKeyboardAgentClient client = null;

            if (this.settings.AndroidScreenshotFeed == "scrcpy")
            {
                client = new ScrCpyKeyBoardClient(this.GetScrCpyClient(device).ScrCpyController);
            }
            else
            {
                // Outside scrcpy mode, keyboard input goes through the cached STF agent client.
                client = await this.GetStfAgentClient(device, cancellationToken).ConfigureAwait(false);
            }

            return new AndroidRemoteKeyboard(client);
        }

        /// <summary>
        /// Creates a new directory on the device.
        /// </summary>
        /// <param name="device">
        /// The device on which to create the new directory.
        /// </param>
        /// <param name="directory">
        /// The name of the directory to create.
        /// </param>
        /// <param name="permission">
        /// The permissions of the newly created directory.
        /// </param>
        /// <exception cref="EqualException">
        /// The device is not validate for this device provider.
        /// </exception>
        /// <exception cref="NotSupportedException">
        /// The device is not validate for this device provider.
        /// </exception>
        /// <exception cref="UnauthorizedAccessException">permission denied.</exception>
        /// <exception cref="IOException">partial write, out of space.</exception>
        public void CreateDirectory(IDevice device, string directory, string permission)
        {
            this.EnsureNotDisposed();
            this.ValidateDevice(device);
            var androidDevice = this.GetDevice(device);
            // The directory must exist before its permissions can be set.
            androidDevice.CreateDirectory(this.adb, directory);
            androidDevice.ChMod(this.adb, directory, permission);
        }

        /// <summary>
        /// Connects to a remote Android device.
        /// </summary>
        /// <param name="address">
        /// The address of the device to which to connect.
        /// </param>
        public void ConnectTo(DnsEndPoint address)
        {
            this.EnsureNotDisposed();

            ((LocalDeviceCollection)this.Devices).ConnectTo(address);
        }

        /// <summary>
        /// Connect to a remote Android device.
        /// </summary>
        /// <param name="address">
        /// The IP address of the remote device.
        /// </param>
        public void ConnectTo(IPEndPoint address)
        {
            this.EnsureNotDisposed();

            ((LocalDeviceCollection)this.Devices).ConnectTo(address);
        }

        public override Task<IApplicationVersion> GetApplicationVersion(IDevice device, string packageName, CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();
            this.ValidateDevice(device);

            var androidDevice = this.GetDevice(device);
            var packageManager = new PackageManager(this.adb.Client, androidDevice);
            VersionInfo version = packageManager.GetVersionInfo(packageName);

            // A package with no version info gives a null result rather than an exception.
            if (version == null)
            {
                return Task.FromResult<IApplicationVersion>(null);
            }

            return Task.FromResult<IApplicationVersion>(new AndroidApplicationVersion(version.VersionCode, version.VersionName));
        }

        public override string GetHash(IDevice device, HashAlgorithm algorithm, string path)
        {
            this.EnsureNotDisposed();
            this.ValidateDevice(device);

            string hashProgram = null;
            string[] possibleHashPrograms = null;

            switch (algorithm)
            {
                case HashAlgorithm.Sha1:
                    possibleHashPrograms = new string[] { "/system/bin/sha1", "/system/bin/sha1sum" };
                    break;

                case HashAlgorithm.MD5:
                    possibleHashPrograms = new string[] { "/system/bin/md5", "/system/bin/md5sum" };
                    break;
            }

            // The programs are tried in order, and the first one present on the device is used.
            foreach (var possibleHashProgram in possibleHashPrograms)
            {
                if (this.FileExists(device, possibleHashProgram))
                {
                    hashProgram = possibleHashProgram;
                    break;
                }
            }

            // A device with neither program logs the fact and returns null instead of throwing.
            if (hashProgram == null)
            {
                this.eventSource.HashUtilNotFound(device, algorithm);
                return null;
            }

            var androidDevice = this.GetDevice(device);
            return androidDevice.GetHash(this.adb.Client, hashProgram, path);
        }

        /// <summary>
        /// includeSystemApplications is inverted into thirdPartyOnly, and test servers are always
        /// excluded.
        /// </summary>
        public override Task<IEnumerable<IDeployedApp>> GetInstalledApplications(IDevice device, bool includeSystemApplications, CancellationToken cancellationToken)
            => this.GetInstalledApplications(device, !includeSystemApplications, false, cancellationToken);

        public Task<IEnumerable<IDeployedApp>> GetInstalledApplications(IDevice device, bool thirdPartyOnly, bool includeTestServers, CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();
            this.ValidateDevice(device);

            var androidDevice = this.GetDevice(device);

            // A device that is not online returns an empty list instead of throwing.
            if (androidDevice == null || androidDevice.State != SharpAdbClient.DeviceState.Online)
            {
                return Task.FromResult<IEnumerable<IDeployedApp>>(Array.Empty<IDeployedApp>());
            }

            var packageManager = new PackageManager(this.adb.Client, androidDevice, thirdPartyOnly);

            Collection<IDeployedApp> applications = new Collection<IDeployedApp>();

            foreach (string packageName in packageManager.Packages.Keys)
            {
                string apkFilepath = packageManager.Packages[packageName];

                // An app can be downloaded only when the package manager reported an APK path.
                // GetInstalledApplication relies on this.
                var application = new AutomatableApp
                {
                    AppId = packageName,
                    FileName = apkFilepath,
                    CanDownloadFromDevice = apkFilepath != null
                };

                // Apps that IsTestServer reports are kept only when includeTestServers is true.
                if (includeTestServers || !application.IsTestServer())
                {
                    applications.Add(application);
                }
            }

            return Task.FromResult<IEnumerable<IDeployedApp>>(applications);
        }

        public override async Task GetInstalledApplication(
            IDevice device,
            IDeployedApp app,
            Stream stream,
            IProgress<int> progress,
            CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();
            this.ValidateDevice(device);

            if (app == null || !app.CanDownloadFromDevice)
            {
                // A null app and an app without a device path both throw
                // ArgumentOutOfRangeException.
                throw new ArgumentOutOfRangeException(nameof(app));
            }

            var adbDevice = this.GetDevice(device);

            // Apps are installed in /data/app (Android 4.3 and earlier)
            // or /data/app/<app_id>/ (Android 4.4 and later) and are accessible
            // only to their application ID users. Therefore, we'll first have to copy
            // the .apk to a temp location
            string filename = Path.GetFileName(app.FileName);
            string externalStorage = GetEnvironmentVariable(device, "EXTERNAL_STORAGE");
            // Only the file name is kept, so /data/app/<id>/base.apk is copied to
            // <EXTERNAL_STORAGE>/base.apk.
            string tempPath = $"{externalStorage}/{filename}";

            // The copy must finish before the pull. Wait blocks, ignores cancellationToken, and
            // wraps a failure in AggregateException.
            this.ExecuteShellCommand(device, "cp " + QuoteShellArgument(app.FileName) + " " + QuoteShellArgument(tempPath), CancellationToken.None).Wait();

            // Finally, we can read the .apk but we have to use the adb.SyncService.
            await Task.Run(() =>
            {
                using (var service = this.adb.SyncServiceFactory(adbDevice))
                {
                    service.Pull(tempPath, stream, progress, cancellationToken);
                }
            }).ConfigureAwait(false);

            // Remove the temporary copy of the .apk
            adbDevice.DeleteFileIfExists(this.adb, tempPath);
        }

        public override bool IsPortOpen(IDevice device, int devicePort)
        {
            this.EnsureNotDisposed();
            this.ValidateDevice(device);

            var netStat = this.GetNetworkStatistics(device);
            // Checks TCP only, since netstat runs with -t. Any local address counts, and any state
            // except TIME_WAIT, including LISTEN and ESTABLISHED.
            return netStat.Any((n) => n.LocalAddress.Port == devicePort && n.State != "TIME_WAIT");
        }

        /// <summary>
        /// Iterator method: nothing here runs, including the checks, until the caller starts
        /// enumerating.
        /// </summary>
        public IEnumerable<string> GetUnixSocketPaths(IDevice device)
        {
            this.EnsureNotDisposed();
            this.ValidateDevice(device);

            var androidDevice = this.GetDevice(device);

            if (androidDevice == null)
            {
                yield break;
            }

            var externalStorage = this.GetEnvironmentVariable(device, "EXTERNAL_STORAGE");
            // /proc/net/unix is copied into a fixed-name file on external storage and then pulled
            // whole. Each call overwrites the same file.
            this.ExecuteShellCommand(device, "cat /proc/net/unix > " + externalStorage + "/qm-proc-net-unix", CancellationToken.None).Wait();

            // Unix net paths, see https://android.googlesource.com/platform/ndk/+/master/docs/system/libc/SOCKETS.md#For-internal-Unix-sockets
            // cat /proc/net/unix
            // Num RefCount Protocol Flags    Type St Inode Path
            // e9cb2c00: 00000002 00000000 00010000 0001 01 23444 /dev/socket/property_service
            // f3e79340: 00000002 00000000 00000000 0002 02 6638 /dev/socket/dnsproxyd

            using (var unix = new TempFile())
            using (var syncService = this.adb.SyncServiceFactory(androidDevice))
            {
                using (var stream = File.OpenWrite(unix.FileName))
                {
                    syncService.Pull(externalStorage + "/qm-proc-net-unix", stream, null, CancellationToken.None);
                }

                using (Stream stream = File.OpenRead(unix.FileName))
                using (StreamReader reader = new StreamReader(stream))
                {
                    bool first = true;

                    while (reader.Peek() >= 0)
                    {
                        var line = reader.ReadLine();

                        // Skips the header row (Num RefCount Protocol ...).
                        if (first)
                        {
                            first = false;
                            continue;
                        }

                        var split = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                        // Socket paths
                        // See https://android.googlesource.com/platform/bionic/+/jb-mr2-release/libc/include/unistd.h
                        // #define  _PATH_DEV    "/dev/"

                        // See also https://android.googlesource.com/platform/bionic/+/jb-mr2-release/libc/include/sys/un.h
                        if (split.Length >= 8)
                        {
                            yield return split[7];
                        }
                    }
                }
            }
        }

        public IEnumerable<NetstatRow> GetNetworkStatistics(IDevice device)
        {
            this.EnsureNotDisposed();
            this.ValidateDevice(device);

            var androidDevice = this.GetDevice(device);

            if (androidDevice == null)
            {
                return Array.Empty<NetstatRow>();
            }

            var receiver = new NetstatReceiver();

            // -t TCP only, -n numeric addresses, -a include listening sockets.
            var command = "netstat -t -n -a -W";
            this.adb.Client.ExecuteRemoteCommand(command, androidDevice, receiver);
            this.eventSource.ShellOperation(device.ToString(), command, receiver.Rows.ToString());

            return receiver.Rows;
        }

        /// <summary>
        /// Iterator method: validation and the ls call run only when enumeration starts.
        /// </summary>
        public override IEnumerable<string> GetNetworkInterfaces(IDevice device, CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();
            this.ValidateDevice(device);

            var androidDevice = this.GetDevice(device);

            if (androidDevice == null)
            {
                yield break;
            }

            var receiver = new ConsoleOutputReceiver();
            this.adb.Client.ExecuteRemoteCommand("ls /sys/class/net", androidDevice, receiver);
            // Flush so that ToString includes all output received from the device.
            receiver.Flush();

            // Workaround for lt-23037-network_typesystem_0 (Android 4.0)
            // the output contains "ls: /sys/class/net/device: Permission denied"
            var interfaces = receiver.ToString()
                .Split(new char[] { ' ', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .OrderBy(i => i)
                .ToArray();

            foreach (var i in interfaces)
            {
                if (i != null)
                {
                    if (i.StartsWith("ls: /sys/class/net/") && i.EndsWith(": Permission denied"))
                    {
                        yield return i.Substring("ls: /sys/class/net/".Length, i.Length - "ls: /sys/class/net/".Length - ": Permission denied".Length);
                    }
                    else
                    {
                        yield return i;
                    }
                }
            }
        }

        /// <summary>
        /// Iterator method: validation and the first measurement happen only when enumeration
        /// starts, and the sequence never ends until cancellationToken is cancelled. The first rate
        /// is computed against the sample taken just before the loop.
        /// </summary>
        public override IEnumerable<NetworkInterfaceStatistic> GetNetworkInterfaceStatistics(IDevice device, string @interface, CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();
            this.ValidateDevice(device);

            var currentMeasurement = this.GetNetworkInterfaceStatistic(device, @interface);
            NetworkInterfaceStatistic previousMeasurement = currentMeasurement;

            // Samples are spaced at least 750 ms apart. The wait blocks the enumerating thread
            // rather than yielding it.
            var throttle = TimeSpan.FromMilliseconds(750);
            var watch = new Stopwatch();

            while (!cancellationToken.IsCancellationRequested)
            {
                watch.Restart();

                previousMeasurement = currentMeasurement;
                currentMeasurement = this.GetNetworkInterfaceStatistic(device, @interface);
                // The rate comes from the difference between this sample and the one before it, so
                // previousMeasurement must be moved along before the new read.
                currentMeasurement.CalculateRate(previousMeasurement);

                yield return currentMeasurement;

                watch.Stop();

                // The stopwatch also spans the time the caller spends between iterations, because
                // the yield sits inside the timed block. For example, 200 ms of work gives a 550
                // ms wait, while 800 ms gives none.
                if (watch.ElapsedMilliseconds < throttle.TotalMilliseconds)
                {
                    Task.Delay((int)throttle.TotalMilliseconds - (int)watch.ElapsedMilliseconds).GetAwaiter().GetResult();
                }
            }
        }

        public string GetPackagePath(IDevice device, string packageName)
        {
            this.EnsureNotDisposed();
            this.ValidateDevice(device);
            return this.GetDevice(device).GetPackagePath(this.adb.Client, packageName);
        }

        public void DeleteFileIfExists(IDevice device, string path)
        {
            this.EnsureNotDisposed();
            this.ValidateDevice(device);

            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException(nameof(path));
            }

            var androidDevice = this.GetDevice(device);
            androidDevice.DeleteFileIfExists(this.adb, path);
        }

        public bool FileExists(IDevice device, string path)
        {
            this.EnsureNotDisposed();
            this.ValidateDevice(device);

            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException(nameof(path));
            }

            var androidDevice = this.GetDevice(device);
            return androidDevice.Exists(this.adb, path);
        }

        public async Task<IEnumerable<string>> FindSockets(IDevice device, string socketPattern, CancellationToken ct)
        {
            this.EnsureNotDisposed();
            this.ValidateDevice(device);

            if (string.IsNullOrEmpty(socketPattern))
            {
                throw new ArgumentNullException(nameof(socketPattern));
            }

            var androidDevice = this.GetDevice(device);

            // socketPattern is a regular expression, not a literal path. The adb work runs on the
            // thread pool, but the Where filter is applied lazily as the caller enumerates.
            return (await Task.Run(() => this.GetUnixSocketPaths(device).ToArray()).ConfigureAwait(false))
                .Where((s) => Regex.IsMatch(s, socketPattern));
        }

        public async Task WaitForSocketExists(IDevice device, string socket, CancellationToken ct, int timeOut = 3000)
        {
            this.EnsureNotDisposed();
            this.ValidateDevice(device);

            if (string.IsNullOrEmpty(socket))
            {
                throw new ArgumentNullException(nameof(socket));
            }

            var androidDevice = this.GetDevice(device);

            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();

            // Polls every 300 ms, so the default 3000 ms allows about ten checks. Each check pulls
            // the whole socket table again. Cancellation is only observed between checks.
            while (stopWatch.ElapsedMilliseconds < timeOut)
            {
                // Requires an exact match of the full socket path.
                if (this.GetUnixSocketPaths(device).ToArray().Contains(socket))
                {
                    return;
                }

                ct.ThrowIfCancellationRequested();
                await Task.Delay(300).ConfigureAwait(false);
            }

            throw new TimeoutException();
        }

        /// <summary>
        /// Waits for a file to exist at a specified location.
        /// </summary>
        /// <param name="device">The device on which to wait for the file.</param>
        /// <param name="path">The path to wait for.</param>
        /// <param name="ct">A <see cref="CancellationToken"/> used to cancel the asynchronous operation.</param>
        /// <param name="timeOut">
        /// The time out for the wait operation. If the timeOut elapses, a
        /// <see cref="TimeoutException"/> is thrown.
        /// </param>
        /// <returns>A <see cref="Task"/> which represents the asynchronous operation.</returns>
        public async Task WaitForFileExists(IDevice device, string path, CancellationToken ct, int timeOut = 3000)
        {
            this.EnsureNotDisposed();
            this.ValidateDevice(device);

            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException(nameof(path));
            }

            var adbDevice = this.GetDevice(device);

            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();

            // Same polling as WaitForSocketExists: about ten checks in 3000 ms, and cancellation
            // is only observed between them.
            while (stopWatch.ElapsedMilliseconds < timeOut)
            {
                if (adbDevice.Exists(this.adb, path))
                {
                    return;
                }

                ct.ThrowIfCancellationRequested();
                await Task.Delay(300).ConfigureAwait(false);
            }

            throw new TimeoutException();
        }

        /// <summary>
        /// Gets the text content of an Android file.
        /// </summary>
        /// <param name="device">The device from which to read the file.</param>
        /// <param name="path">The path of the file.</param>
        /// <returns>
        /// The text content of the file.
        /// </returns>
        public string GetFileContents(IDevice device, string path)
        {
            this.EnsureNotDisposed();
            this.ValidateDevice(device);

            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException(nameof(path));
            }

            var androidDevice = this.GetDevice(device);

            using (var stream = new MemoryStream())
            using (var service = this.adb.SyncServiceFactory(androidDevice))
            using (var reader = new StreamReader(stream))
            {
                service.Pull(path, stream, null, CancellationToken.None);
                stream.Position = 0;
                // StreamReader decodes as UTF-8 unless the content starts with a byte order mark.
                return reader.ReadToEnd();
            }
        }

        public override IEnumerable<RunningProcess> ListProcesses(IDevice device)
        {
            this.ValidateDevice(device);

            var adbDevice = this.GetDevice(device);

            return this.adb.Client.ListProcesses(adbDevice).Select(p => new RunningProcess { Name = p.Name, ProcessId = p.ProcessId });
        }

        /// <summary>
        /// Reads the package of the focused activity from the window manager's dump; null when no
        /// activity has the focus.
        /// </summary>
        /// <inheritdoc/>
        public override async Task<string> GetRunningAppId(IDevice device, CancellationToken cancellationToken)
        {
            string windows = await this.ExecuteShellCommand(device, "dumpsys window windows", cancellationToken).ConfigureAwait(false);
            var focusedApp = Regex.Match(windows, @"mFocusedApp=.*? u\d+ ([^/\s}]+)");
            return focusedApp.Success ? focusedApp.Groups[1].Value : null;
        }

        /// <summary>
        /// Stops the running process which provides a specific port in the <see cref="IDevice"/>.
        /// </summary>
        /// <param name="device">The device on which the process runs.</param>
        /// <param name="process">The running process.</param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> used to cancel the asynchronous operation.
        /// </param>
        /// <returns>
        /// A task which represents the asynchronous operation.
        /// </returns>
        public async Task ForceStop(IDevice device, RunningProcess process, CancellationToken cancellationToken)
        {
            this.ValidateDevice(device);

            if (process == null)
            {
                throw new ArgumentNullException(nameof(process));
            }

            string packageName = await this.ExecuteShellCommand(device, string.Format("cat /proc/{0}/cmdline", process.ProcessId), cancellationToken).ConfigureAwait(false);
            // /proc/<pid>/cmdline separates its arguments with NUL. The first field is the process
            // name, so "com.example.demo\0" gives com.example.demo.
            packageName = packageName.Split('\0')[0].Trim();
            await this.ExecuteShellCommand(device, string.Format("am force-stop {0}", QuoteShellArgument(packageName)), cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Refreshes the screen properties of the device.
        /// </summary>
        /// <param name="device">
        /// The device for which to refresh the screen properties.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> used to cancel the asynchronous operation.
        /// </param>
        /// <returns>
        /// A task which represents the asynchronous operation.
        /// </returns>
        public override async Task RefreshScreenProperties(IDevice device, CancellationToken cancellationToken)
        {
            this.ValidateDevice(device);

            // Retrieve the rotation
            device.DeviceRotation = await this.GetDeviceRotation(device, cancellationToken).ConfigureAwait(false);
        }

        public void PushFile(IDevice device, Stream stream, string path, int permissions)
        {
            this.ValidateDevice(device);
            var adbDevice = this.GetDevice(device);

            using (var service = new SyncService(new AdbSocket(this.adb.Client.EndPoint), adbDevice))
            {
                // The pushed file gets the current local time as its modification time.
                service.Push(stream, path, permissions, DateTime.Now, null, CancellationToken.None);
            }
        }

        public override Task GrantPermissions(IDevice device, IApplication app)
        {
            this.ValidateDevice(device);
            var adbDevice = this.GetDevice(device);

            Collection<UsesPermission> usesPermissions;
            using (var stream = File.OpenRead(app.FileName))
            using (var pkg = new ApkPackage(stream))
            {
                // The permission list is read from the local APK at app.FileName, not from the
                // device.
                usesPermissions = pkg.Manifest.UsesPermissions;
            }

            return adbDevice.GrantPermissions(this.adb.Client, device.Configuration.OperatingSystemVersion, app.AppId, usesPermissions);
        }

        public override IBatteryInformation GetBatteryInformation(IDevice device)
        {
            this.EnsureNotDisposed();
            this.ValidateDevice(device);

            var androidDevice = this.GetDevice(device);

            BatteryReceiver receiver = new BatteryReceiver();
            this.adb.Client.ExecuteRemoteCommand("dumpsys battery", androidDevice, receiver);

            return new BatteryInformation
            {
                ChargeLevel = (int)(100.0 * receiver.Level / receiver.Scale),
                Charging = receiver.Status == BatteryStatus.Charging,
                ExternalPower = receiver.AcPowered || receiver.WirelessPowered || receiver.UsbPowered,
                Present = receiver.Present,
            };
        }

        public override IEnumerable<IDiskInformation> GetDiskInformation(IDevice device)
        {
            this.EnsureNotDisposed();
            this.ValidateDevice(device);

            var androidDevice = this.GetDevice(device);

            DiskStatsReceiver receiver = new DiskStatsReceiver();
            this.adb.Client.ExecuteRemoteCommand("dumpsys diskstats", androidDevice, receiver);

            var system = new DiskInformation
            {
                Name = "System",
                TotalBytes = receiver.SystemTotal * 1024L,
                UsedBytes = (receiver.SystemTotal - receiver.SystemFree) * 1024L,
            };

            var cache = new DiskInformation
            {
                Name = "Cache",
                TotalBytes = receiver.CacheTotal * 1024L,
                UsedBytes = (receiver.CacheTotal - receiver.CacheFree) * 1024L,
            };

            var data = new DiskInformation
            {
                Name = "Data",
                TotalBytes = receiver.DataTotal * 1024L,
                UsedBytes = (receiver.DataTotal - receiver.DataFree) * 1024L,
            };

            return new IDiskInformation[] { system, cache, data };
        }

        public override Dictionary<string, object> GetDeviceSettings(IDevice device, string domain)
        {
            this.EnsureNotDisposed();
            this.ValidateDevice(device);

            if (string.IsNullOrEmpty(domain))
            {
                throw new ArgumentNullException(nameof(domain));
            }

            var androidDevice = this.GetDevice(device);

            SettingsReceiver receiver = new SettingsReceiver();
            this.adb.Client.ExecuteRemoteCommand("settings list " + QuoteShellArgument(domain), androidDevice, receiver);

            return receiver.Settings;
        }

        public override object GetDeviceSetting(IDevice device, string domain, string key)
        {
            this.EnsureNotDisposed();
            this.ValidateDevice(device);

            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException(nameof(key));
            }

            if (string.IsNullOrEmpty(domain))
            {
                throw new ArgumentNullException(nameof(domain));
            }

            var androidDevice = this.GetDevice(device);
            ConsoleOutputReceiver receiver = new ConsoleOutputReceiver();
            this.adb.Client.ExecuteRemoteCommand("settings get " + QuoteShellArgument(domain) + " " + QuoteShellArgument(key), androidDevice, receiver);

            // Returns the trimmed shell output as a string. Missing keys come back as whatever
            // text the device prints.
            return receiver.ToString().Trim();
        }

        public override void SetDeviceSetting(IDevice device, string domain, string key, string value)
        {
            this.EnsureNotDisposed();
            this.ValidateDevice(device);

            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException(nameof(key));
            }

            if (string.IsNullOrEmpty(domain))
            {
                throw new ArgumentNullException(nameof(domain));
            }

            // An empty value is rejected, so this method cannot set a setting to an empty string.
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentNullException(nameof(value));
            }

            var androidDevice = this.GetDevice(device);
            ConsoleOutputReceiver receiver = new ConsoleOutputReceiver();
            this.adb.Client.ExecuteRemoteCommand("settings put " + QuoteShellArgument(domain) + " " + QuoteShellArgument(key) + " " + QuoteShellArgument(value), androidDevice, receiver);

            // Any output other than whitespace is treated as failure.
            if (!string.IsNullOrEmpty(receiver.ToString().Trim()))
            {
                throw new InvalidOperationException(receiver.ToString());
            }
        }

        public override Task<IDeviceLogClient> GetLogClient(IDevice device, CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();
            this.ValidateDevice(device);

            var deviceData = this.GetDevice(device);
            return Task.FromResult<IDeviceLogClient>(new LogCatClient(this.adb.Client, deviceData));
        }

        public override Task<EndPoint> GetDeviceAutomationEndPoint(IDevice device, CancellationToken cancellationToken)
        {
            // Forwards to DeviceAgentPort on the device, reusing an existing forward to it if
            // there is one.
            return this.StartPortForwarding(device, DeviceAgentPort);
        }

        public override async Task SetLocation(IDevice device, double latitude, double longitude, CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();
            this.ValidateDevice(device);

            // The settings app is pushed only when its installed version name differs from the
            // embedded one.
            await this.InstallIfNewer(device, EmbeddedResources.AndroidSettingsApp, cancellationToken).ConfigureAwait(false);
            // The invariant culture keeps '.' as the decimal separator, so 52.5 is sent as 52.5
            // and not as 52,5 under a comma culture.
            await this.ExecuteShellCommand(device, $"am startservice -e longitude {longitude.ToString("G", CultureInfo.InvariantCulture)} -e latitude {latitude.ToString("G", CultureInfo.InvariantCulture)} io.appium.settings/.LocationService", cancellationToken).ConfigureAwait(false);
        }


        // Use the provider to access the scrcpy client, so that one client is kept per device.
        public ScrCpyClient GetScrCpyClient(IDevice device)
        {
            this.EnsureNotDisposed();
            this.ValidateDevice(device);

            // Handle the case where the ScrCpyClient has stopped running (and we're removing
            // it from the cache)
            if (this.scrCpyClients.ContainsKey(device) && this.scrCpyClients[device].Disposed)
            {
                this.scrCpyClients.TryRemove(device, out _);
            }

            lock (device)
            {
                if (!this.scrCpyClients.ContainsKey(device))
                {
                    ScrCpyClient client = new ScrCpyClient(this, device);
                    // The client is cached only after StartScrCpy completes. If it fails to start,
                    // the AggregateException from Wait propagates and nothing is cached.
                    client.StartScrCpy(CancellationToken.None).Wait();
                    this.scrCpyClients.TryAdd(device, client);
                }
            }

            return this.scrCpyClients[device];
        }

        /// <summary>
        /// Gets the <see cref="DeviceData"/> object which represents the device in
        /// the Android Debug Bridge.
        /// </summary>
        /// <param name="device">
        /// The <see cref="IDevice"/> which represents the device.
        /// </param>
        /// <returns>
        /// An object of type <see cref="DeviceData"/> which represents the device in
        /// the Android Debug Bridge.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="device"/> is <c>null</c>.
        /// </exception>
        /// <exception cref="DeviceNotFoundException">
        /// The <paramref name="device"/> does not represent a valid Android device.
        /// </exception>
        internal DeviceData GetDevice(IDevice device)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            // The device list is queried on every call, and the device is matched by serial
            // number. A device that has disconnected throws DeviceNotFoundException.
            var result = this.adb.GetDevices().Where(d => device.SerialNumber == d.Serial).FirstOrDefault();

            if (result == null)
            {
                throw new DeviceNotFoundException($"There is no Android device with serial number {device.SerialNumber}");
            }

            return result;
        }

        internal void InstallAppSync(IDevice device, IApplication app)
        {
            Guid id = Guid.NewGuid();
            this.InstallAppSync(device, app, id, null);
        }

        internal void InstallAppSync(IDevice device, IApplication app, Guid apkIdentifier, IProgress<int> progress)
        {
            // ValidateAppAndDevice guarantees that this cast succeeds for callers of InstallApp.
            using (var fs = File.OpenRead(((Runtime.Android.Application)app).FileName))
            using (var package = new ApkPackage(fs))
            {
                // The local APK's last write time becomes the modification time of the pushed
                // file.
                this.Install(device, package, apkIdentifier, File.GetLastWriteTime(app.FileName), progress);
            }
        }

        protected override ObservableDeviceCollection CreateDeviceCollection()
        {
            this.EnsureNotDisposed();

            return new LocalDeviceCollection(this, this.adb);
        }

        protected override void OnDeviceCollectionCreated()
        {
            // A restart of the adb server triggers a refresh of the device list. The subscription
            // is made only after the collection exists, because RefreshDevices casts Devices to
            // LocalDeviceCollection.
            this.adb.AdbRestarted += this.OnAdbRestarted;

            base.OnDeviceCollectionCreated();
        }

        protected override void ValidateDevice(IDevice device)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            // Devices from another provider are rejected with ArgumentOutOfRangeException.
            if (this.Id != device.ProviderId)
            {
                throw new ArgumentOutOfRangeException(nameof(device));
            }
        }

        private static string QuoteShellArgument(string value)
        {
            // Wraps the value in single quotes and rewrites each inner quote as '\'', so the
            // device shell reads it back as one literal word. For example, it's becomes 'it'\''s',
            // and null becomes ''.
            return "'" + (value ?? string.Empty).Replace("'", "'\\''") + "'";
        }

        // Use the provider to access the minicap client, so that one client is kept per device.
        private IMiniCapClient GetMinicapClient(IDevice device)
        {
            this.EnsureNotDisposed();
            this.ValidateDevice(device);

            // Handle the case where the MiniCapClient has stopped running (and we're removing
            // it from the cache)
            if (this.miniCapClients.ContainsKey(device) && this.miniCapClients[device].Disposed)
            {
                this.miniCapClients.TryRemove(device, out _);
            }

            lock (device)
            {
                if (!this.miniCapClients.ContainsKey(device))
                {
                    IRotationWatcher rotationWatcher;

                    // Android 8 and later reuse the STF service client as the rotation watcher.
                    // Earlier versions install and start a separate RotationWatcher.
                    if (device.Configuration.OperatingSystemVersion.Major >= 8)
                    {
                        // Just use the default STF rotation watcher on 
                        // Android 8 and later
                        rotationWatcher = this.GetStfServiceClient(device, CancellationToken.None).GetAwaiter().GetResult();
                    }
                    else
                    {
                        // The watcher is installed and running before MiniCapClient receives it.
                        rotationWatcher = new RotationWatcher(device, this);
                        rotationWatcher.Install();
                        rotationWatcher.Start().Wait();
                    }

                    MiniCapClient client = new MiniCapClient(device, this, rotationWatcher);
                    client.Install();
                    // Cached only after a successful start, so a failed start is retried on the
                    // next call.
                    client.Start(CancellationToken.None).Wait();
                    this.miniCapClients.TryAdd(device, client);
                }
            }

            return this.miniCapClients[device];
        }

        // Use the provider to access the minitouch client, so that one client is kept per device.
        private IAndroidTouchClient GetMinitouchClient(IDevice device)
        {
            this.EnsureNotDisposed();
            this.ValidateDevice(device);

            // Handle the case where the MiniTouchClient has stopped running (and we're removing
            // it from the cache)
            if (this.miniTouchClients.ContainsKey(device) && this.miniTouchClients[device].Disposed)
            {
                this.miniTouchClients.TryRemove(device, out _);
            }

            lock (device)
            {
                if (!this.miniTouchClients.ContainsKey(device))
                {
                    MiniTouchClient client = new MiniTouchClient(device, this);
                    client.Install();
                    // Cached only after a successful start, so a failed start is retried on the
                    // next call.
                    client.Start(CancellationToken.None).Wait();
                    this.miniTouchClients.TryAdd(device, client);
                }
            }

            return this.miniTouchClients[device];
        }

        private async Task<IKeyboardAgentClient> GetStfAgentClient(IDevice device, CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();
            this.ValidateDevice(device);

            // Handle the case where the client has stopped running (and we're removing
            // it from the cache)
            if (this.stfAgentClients.ContainsKey(device) && this.stfAgentClients[device].Disposed)
            {
                this.stfAgentClients.TryRemove(device, out _);
            }

            // An async lock is used so the wait for Start can be awaited while this device's
            // creation stays serialized.
            using (await device.Lock.LockAsync(cancellationToken))
            {
                if (!this.stfAgentClients.ContainsKey(device))
                {
                    StfAgentClient client = new StfAgentClient(device, this);
                    client.Install();
                    await client.Start(cancellationToken).ConfigureAwait(false);

                    this.stfAgentClients.TryAdd(device, client);
                }
            }

            return this.stfAgentClients[device];
        }

        private async Task<IStfServiceClient> GetStfServiceClient(IDevice device, CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();
            this.ValidateDevice(device);

            // Handle the case where the client has stopped running (and we're removing
            // it from the cache)
            if (this.stfServiceClients.ContainsKey(device) && this.stfServiceClients[device].Disposed)
            {
                this.stfServiceClients.TryRemove(device, out _);
            }

            // Same per-device async lock as GetStfAgentClient, so two callers cannot both create
            // and add a client.
            using (await device.Lock.LockAsync(cancellationToken))
            {
                if (!this.stfServiceClients.ContainsKey(device))
                {
                    StfServiceClient client = new StfServiceClient(device, this);
                    client.Install();
                    await client.Start(cancellationToken).ConfigureAwait(false);

                    this.stfServiceClients.TryAdd(device, client);
                }
            }

            return this.stfServiceClients[device];
        }

        private void OnAdbRestarted(object sender, EventArgs e)
        {
            this.RefreshDevices();
        }

        // Helper method to retrieve the current device rotation
        private async Task<DeviceRotation> GetDeviceRotation(IDevice device, CancellationToken cancellationToken)
        {
            this.ValidateDevice(device);

            int surfaceOrientation = 0;

            try
            {
                var surfaceOrientationOutput = await this.ExecuteShellCommand(device, "dumpsys input | grep SurfaceOrientation", cancellationToken).ConfigureAwait(false);
                var split = surfaceOrientationOutput.Split(new char[] { ':', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

                if (split.Length > 1)
                {
                    // Output such as "    SurfaceOrientation: 1" splits into the label and " 1".
                    // int.TryParse accepts the surrounding spaces, giving 1. With no grep match,
                    // or a value that fails to parse, the rotation stays 0.
                    int.TryParse(split[1], out surfaceOrientation);
                }
            }
            catch
            {
                return DeviceRotation.Unknown;
            }

            return (DeviceRotation)surfaceOrientation;
        }

        private void ValidateAppAndDevice(IDevice device, IApplication app)
        {
            this.ValidateDevice(device);

            if (app == null)
            {
                throw new ArgumentNullException(nameof(app));
            }

            // Only Runtime.Android.Application is accepted, because InstallAppSync casts to it to
            // reach the file.
            if (!(app is Runtime.Android.Application))
            {
                throw new ArgumentOutOfRangeException(nameof(app));
            }
        }

        private NetworkInterfaceStatistic GetNetworkInterfaceStatistic(IDevice device, string @interface)
        {
            // After Summarize, the interface must appear exactly once. Single throws
            // InvalidOperationException if the name is missing or appears more than once. The name
            // is matched ignoring case.
            var measurement = XtQtaguidParser.Parse(this.ExecuteShellCommand(device, "cat /proc/net/xt_qtaguid/stats", CancellationToken.None).GetAwaiter().GetResult().Trim())
                .ToArray()
                .Summarize()
                .ToArray()
                .Where((s) => string.Equals(s.Interface, @interface, StringComparison.OrdinalIgnoreCase))
                .Single();

            if (measurement != null)
            {
                measurement.Date = DateTimeOffset.Now;
            }

            return measurement;
        }
    }
}
