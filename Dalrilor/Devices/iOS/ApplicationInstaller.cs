/*
 * Installs, uninstalls and looks up apps on one iOS device. Each call opens fresh service
 * connections through the injected managed context and disposes them before it returns. Install
 * opens AFC, installation proxy and syslog connections together, reads the bundle identifier from
 * the package and uploads the package under PublicStaging. It then asks the proxy to install it
 * while keeping syslog lines from the installer processes. The uninstall methods and
 * GetInstalledApp use only the installation proxy.
 */
using Dalrilor.iOS.Apps;
using Dalrilor.iOS.Instruments.Managed.Afc;
using Dalrilor.iOS.Instruments.Managed.InstallationProxy;
using Dalrilor.iOS.Instruments.Managed.Syslog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Dalrilor.Devices.iOS.Managed;

#nullable enable

namespace Dalrilor.Devices.iOS
{
    /// <summary>
    /// Keeps no open connections between calls; only the device id and the context that creates
    /// connections are stored.
    /// </summary>
    public class ApplicationInstaller : IInstallationProxy, IDisposable
    {
        private readonly string udid;
        private readonly IManagedContext managedContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationInstaller"/> class.
        /// </summary>
        /// <param name="managedContext">
        /// The <see cref="IManagedContext"/> which managed the managed communication with the iOS device.
        /// </param>
        /// <param name="udid">
        /// The ID of the iOS device.
        /// </param>
        public ApplicationInstaller(IManagedContext managedContext, string udid)
        {
            // Both arguments are checked here, so later methods use udid and managedContext
            // without null checks.
            this.udid = udid ?? throw new ArgumentNullException(nameof(udid));
            this.managedContext = managedContext ?? throw new ArgumentNullException(nameof(managedContext));
        }

        /// <summary>
        /// Defaults to a 5 second syslog timeout and to waiting at most 1 second after the proxy
        /// finishes for late syslog messages.
        /// </summary>
        public Task Install(string path, IProgress<int>? progress, CancellationToken cancellationToken) =>
            this.Install(path, progress, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(1), cancellationToken);

        /// <summary>
        /// Accepts either a packaged file or an unpacked app folder. A file path is tested first,
        /// then a folder, and any other path throws FileNotFoundException before any package data
        /// is uploaded.
        /// </summary>
        public async Task Install(string path, IProgress<int>? progress, TimeSpan syslogMessageTimeout, TimeSpan lateMessageTimeout, CancellationToken cancellationToken)
        {
            var syslogMessages = new Collection<SyslogMessage>();
            string displayName = string.Empty;
            string bundleIdentifier = string.Empty;
            string targetPath = string.Empty;

            // All three connections stay open until the end of the block, so syslog stays
            // connected while the proxy installs. They are disposed in reverse order even if a
            // step throws.
            using (var afc = await this.managedContext.ConnectToAfc(this.udid, cancellationToken).ConfigureAwait(false))
            using (var proxy = await this.managedContext.ConnectToInstallationProxy(this.udid, cancellationToken).ConfigureAwait(false))
            using (var syslog = await this.managedContext.ConnectToSyslog(this.udid, cancellationToken).ConfigureAwait(false))
            {
                ApplicationInstallerEventSource.Instance.UploadingApplication(path, this.udid);
                // The staging folder has to exist before the package is uploaded into
                // PublicStaging/<bundle id>.
                await afc.CreateDirectoryIfRequired("PublicStaging", cancellationToken).ConfigureAwait(false);

                if (File.Exists(path))
                {
                    using (var file = File.OpenRead(path))
                    using (var package = IpaFactory.Open(file))
                    {
                        // Only the properties are read, and the package and stream are closed
                        // again before the upload reopens the file by path. For bundle id
                        // my.sample.app the target becomes PublicStaging/my.sample.app.
                        bundleIdentifier = package.CoreFoundationProperties.BundleIdentifier;
                        displayName = package.CoreFoundationProperties.BundleDisplayName;
                        targetPath = $"PublicStaging/{bundleIdentifier}";
                    }
                }
                else if (Directory.Exists(path))
                {
                    // An app folder must contain Info.plist at its root; File.OpenRead throws if
                    // that file is missing.
                    using (var file = File.OpenRead(Path.Combine(path, "Info.plist")))
                    {
                        if (file == null)
                        {
                            throw new ArgumentException(nameof(path), path + " is not a valid iOS application package");
                        }

                        var properties = new CoreFoundationPropertyList(file, true);
                        bundleIdentifier = properties.BundleIdentifier;
                        displayName = properties.BundleDisplayName;
                        targetPath = $"PublicStaging/{bundleIdentifier}";
                    }
                }
                else
                {
                    throw new FileNotFoundException(path + " does not exist.", path);
                }

                // Stays null for package files; "Developer" marks an unpacked app folder, and the
                // same value is passed on to the proxy install call.
                string? packageType = null;

                if (Directory.Exists(path))
                {
                    packageType = "Developer";
                    // Folders go through UploadFolder and files through UploadFile. Both report to
                    // the same progress object that the install step uses afterwards.
                    await afc.UploadFolder(path, targetPath, progress, cancellationToken).ConfigureAwait(false);
                }
                else
                {
                    await afc.UploadFile(path, targetPath, progress, cancellationToken).ConfigureAwait(false);
                }

                // Subscribed before StartCapturing so that no line from the start of the capture
                // is missed. Only lines from installd, splashboardd and mobile_installation_proxy,
                // compared case-insensitively, are kept.
                syslog.MessageReceived += (object? sender, string e) =>
                {
                    var message = SyslogMessageParser.Parse(e);
                    if (string.Equals(message.ProcessName, "installd", StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(message.ProcessName, "splashboardd", StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(message.ProcessName, "mobile_installation_proxy", StringComparison.OrdinalIgnoreCase))
                    {
                        syslogMessages.Add(message);
                    }
                };

                ApplicationInstallerEventSource.Instance.StartCapturingSyslog(path, this.udid);

                // Not awaited here, so the capture runs alongside the install request. Below, the
                // task is awaited only together with a delay.
                var startSyslogTask = syslog.StartCapturing(true, cancellationToken);

                ApplicationInstallerEventSource.Instance.InstallingApplication(path, this.udid);
                // This await ends when the proxy call completes. With the default
                // lateMessageTimeout of 1 second, the block then waits up to one more second, or
                // less if the capture ends first, before the connections are disposed.
                await proxy.Install(targetPath, packageType, progress, cancellationToken).ConfigureAwait(false);

                // Wait for the installation messages to arrive on the syslog.
                await Task.WhenAny(startSyslogTask, Task.Delay(lateMessageTimeout)).ConfigureAwait(false);

                ApplicationInstallerEventSource.Instance.StoppedMonitoringSyslog(path, this.udid);
            }
        }

        public async Task UninstallAsync(InstalledApp app, CancellationToken cancellationToken)
        {
            if (app == null)
            {
                throw new ArgumentNullException(nameof(app));
            }

            // CodeInfoIdentifier takes precedence, and the bundle identifier is used only when it
            // is null. If both are null, the call fails before connecting.
            string? appId = app.CodeInfoIdentifier;
            if (appId == null)
            {
                appId = app.CoreFoundationProperties.BundleIdentifier;
            }

            if (appId == null)
            {
                throw new InvalidOperationException("Either the CodeInfoIdentifier or the CoreFoundationProperties.BundleIdentifier must be provided");
            }

            using (var proxy = await this.managedContext.ConnectToInstallationProxy(this.udid, cancellationToken).ConfigureAwait(false))
            {
                await proxy.UninstallAsync(appId, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Unlike the InstalledApp overload, the id is used exactly as given, with no fallback.
        /// </summary>
        public async Task UninstallAsync(string appId, CancellationToken cancellationToken)
        {
            if (appId == null)
            {
                throw new ArgumentNullException(nameof(appId));
            }

            using (var proxy = await this.managedContext.ConnectToInstallationProxy(this.udid, cancellationToken).ConfigureAwait(false))
            {
                await proxy.UninstallAsync(appId, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task<InstalledApp> GetInstalledApp(string appId, CancellationToken cancellationToken)
        {
            using (var proxy = await this.managedContext.ConnectToInstallationProxy(this.udid, cancellationToken).ConfigureAwait(false))
            {
                // Asks only for this id; the returned dictionary is keyed by app id.
                Dictionary<string, InstalledApp> apps = await proxy.GetInstalledApps(new Collection<string>() { appId }, cancellationToken).ConfigureAwait(false);

                if (!apps.ContainsKey(appId))
                {
                    // Returns null when the device reports no app with this id, despite the
                    // non-nullable return type, so callers must check the result.
                    return null!;
                }

                return apps[appId];
            }
        }

        public void Dispose()
        {
            // Nothing to do here.
        }
    }
}
