using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Dalrilor.Common;
using Dalrilor.Common.AppPackages;
using Dalrilor.Common.IO;
using Dalrilor.Common.Licensing;
using Dalrilor.Devices.iOS;
using Dalrilor.Devices.iOS.Managed;
using Dalrilor.Devices.iOS.XcuiTest;
using Dalrilor.iOS;
using Dalrilor.iOS.Apps;
using Dalrilor.iOS.CodeSigning;
using Dalrilor.Primitives;
using Dalrilor.Runtime;
using Dalrilor.Runtime.iOS;
using Dalrilor.Vnc.iOS;
using Dalrilor.iOS.Instruments.XcuiTest;

namespace Dalrilor.Automation.Calabash.iOS
{
    /// <summary>
    /// Installs iOS Device Agents.
    /// </summary>
    public class DeviceAgentInstaller : IDeviceAgentInstaller
    {
        /// <summary>
        /// Port the agent listens on inside the device. It is forwarded to the host on every
        /// launch, and the host end point comes back to the caller.
        /// </summary>
        public const int WebDriverAgentPort = 8100;

        private readonly ITestServerStore testServerStore;
        private readonly IWebDriverAgentBuilder webDriverAgentBuilder;
        private readonly LicenseInformation license;
        private readonly IDeveloperProfilePackage developerProfilePackage;
        private readonly IManagedContext managedContext;
        private readonly IpaPackageFactory ipaPackageFactory;
        private readonly IpaSignerFactory ipaSignerFactory;
        private readonly ISettings settings;

        /// <summary>
        /// Keyed by device UniqueId. Holds the task of the last UI test run launched for that
        /// device; each launch overwrites the entry and nothing removes it.
        /// </summary>
        private readonly Dictionary<string, Task> xcuiTasks = new Dictionary<string, Task>();

        /// <summary>
        /// Serializes the check, rebuild and install of the shared cached agent package across devices.
        /// </summary>
        private static readonly SemaphoreSlim agentPackageLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceAgentInstaller"/> class.
        /// </summary>
        /// <param name="testServerStore">The <see cref="ITestServerStore"/> which provides access to cached test servers.</param>
        /// <param name="webDriverAgentBuilder">The <see cref="IWebDriverAgentBuilder"/> which provides access to the raw test server.</param>
        /// <param name="developerProfilePackage">The <see cref="IDeveloperProfilePackage"/> which provides access to signing identity and profiles.</param>
        /// <param name="managedContext">The <see cref="IManagedContext"/> from which applications are installed.</param>
        /// <param name="license">The <see cref="license"/> which controls the license mode, amongst others.</param>
        public DeviceAgentInstaller(ITestServerStore testServerStore, IWebDriverAgentBuilder webDriverAgentBuilder, IDeveloperProfilePackage developerProfilePackage, IManagedContext managedContext, IpaPackageFactory ipaPackageFactory, IpaSignerFactory ipaSignerFactory, ISettings settings, LicenseInformation license)
        {
            if (testServerStore == null)
            {
                throw new ArgumentNullException(nameof(testServerStore));
            }

            if (webDriverAgentBuilder == null)
            {
                throw new ArgumentNullException(nameof(webDriverAgentBuilder));
            }

            if (license == null)
            {
                throw new ArgumentNullException(nameof(license));
            }

            if (developerProfilePackage == null)
            {
                throw new ArgumentNullException(nameof(developerProfilePackage));
            }

            if (managedContext == null)
            {
                throw new ArgumentNullException(nameof(managedContext));
            }

            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            if (ipaPackageFactory == null)
            {
                throw new ArgumentNullException(nameof(ipaPackageFactory));
            }

            if (ipaSignerFactory == null)
            {
                throw new ArgumentNullException(nameof(ipaSignerFactory));
            }

            this.testServerStore = testServerStore;
            this.license = license;
            this.webDriverAgentBuilder = webDriverAgentBuilder;
            this.developerProfilePackage = developerProfilePackage;
            this.managedContext = managedContext;
            this.settings = settings;
            this.ipaPackageFactory = ipaPackageFactory;
            this.ipaSignerFactory = ipaSignerFactory;

            // Default factories. Tests may replace them. The client factory casts the end point to
            // IPEndPoint, so any other EndPoint type throws InvalidCastException.
            this.XcuiTesterFactory = () => new XcuiTester(this.managedContext);
            this.TestServerClientFactory = (endPoint) => new WebDriverAgentClient((IPEndPoint)endPoint, null);
        }

        /// <summary>
        /// Instantiates a new <see cref="IXcuiTester"/> object. This can be replaced for mocking during unit testing.
        /// </summary>
        public Func<IXcuiTester> XcuiTesterFactory { get; set; }

        /// <summary>
        /// Instantiates a new <see cref="ITestServerClient"/> object. This can be replaced for mocking during unit testing.
        /// </summary>
        public Func<EndPoint, ITestServerClient> TestServerClientFactory { get; set; }

        /// <summary>
        /// Checks if the device certificate can be validated against the certificate revocation list.
        /// </summary>
        public bool CheckRevocation { get; set; } = true;

        /// <summary>
        /// Installs the device agent on the device, with the latest version.
        /// </summary>
        /// <param name="device">The device to install to device agent on.</param>
        /// <param name="progress">Used to report progress.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> which allows the operation to be cancelled.</param>
        public Task InstallDeviceAgent(IDevice device, IiOSDeviceProvider deviceProvider, IProgress<string> progress, CancellationToken cancellationToken)
        {
            // Signing settings come from the developer profile package for this device; see
            // GetOrchestrationSettings.
            return this.InstallDeviceAgent(device, deviceProvider, this.GetOrchestrationSettings(device), progress, cancellationToken);
        }

        /// <summary>
        /// Installs the device agent on the device, with the latest version.
        /// </summary>
        /// <param name="device">The device to install to device agent on.</param>
        /// <param name="settings">The settings used to control this orchestration.</param>
        /// <param name="progress">Used to report progress.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> which allows the operation to be cancelled.</param>
        public async Task InstallDeviceAgent(IDevice device, IiOSDeviceProvider deviceProvider, IOrchestrationSettings settings, IProgress<string> progress, CancellationToken cancellationToken)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            // Only the major version is checked, so any 10.x or later passes.
            if (device.Configuration.OperatingSystemVersion.Major < 10)
            {
                throw new InvalidOperationException("Full device automation is supported on iOS 10 higher only.");
            }

            if (this.webDriverAgentBuilder == null)
            {
                throw new InvalidOperationException($"You must provide a {nameof(IWebDriverAgentBuilder)} before you can call {nameof(this.InstallDeviceAgent)}");
            }

            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            // Only the concrete OrchestrationSettings type is accepted, because the signing
            // certificates and profile are read from its properties.
            if (!(settings is OrchestrationSettings iosSettings))
            {
                throw new ArgumentOutOfRangeException(nameof(settings));
            }

            if (deviceProvider == null)
            {
                throw new InvalidOperationException("The application does not appear to be running on an iOS device");
            }

            Guid latestVersion = this.webDriverAgentBuilder.Id;
            Guid provisioningProfileId = iosSettings.DeviceAgentProvisioningProfile.Uuid;
            // The "as" cast yields null when the installed app is not an AutomatableApp. The
            // profile comparison below then fails, and the agent is reinstalled.
            var webdriverApp = await deviceProvider.GetInstalledApplication(device, "com.facebook.WebDriverAgentRunner.xctrunner", cancellationToken).ConfigureAwait(false) as AutomatableApp;
            var version = (ApplicationVersion)await deviceProvider.GetApplicationVersion(device, "com.facebook.WebDriverAgentRunner.xctrunner", cancellationToken).ConfigureAwait(false);

            // If the latest version is already installed, our work here is done.
            if (version != null && version.PackageBuild == latestVersion && provisioningProfileId == webdriverApp?.ProvisioningProfileId)
            {
                return;
            }

            // Apparently we need a new version of the WebDriverAgent. Check the
            // test server store to see if we have a packages with the correct version.
            // The Test Server Store is shared between instances of the orchestration
            // engine, so two instances could try to access/write to it at the same
            // time. Because we will be writing test servers to the store if they are
            // missing, we need to obtain exclusive access here.
            string fileName = "WebDriverAgent.ipa";

            Guid cacheVersion = Guid.Empty;
            Guid cacheProvisioningProfileId = Guid.Empty;
            // The per-device lock is held for the whole check-and-rebuild, so that two installs on
            // the same device do not both rebuild the cached package.
            await agentPackageLock.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
            using (await device.Lock.LockAsync(cancellationToken).ConfigureAwait(false))
            {
                // Check if we already have a WebDriverAgent with the right settings. If
                // the test server is present but we can't read it, it's incomplete/corrupt
                // so we'll delete it.
                if (this.testServerStore.Exists(fileName))
                {
                    try
                    {
                        // Make sure we can open the package and determine its version.
                        await this.testServerStore.ReadWithSharedAccess(
                            fileName,
                            async (stream) =>
                            {
                                using (IIpaPackage package = (IIpaPackage)this.ipaPackageFactory.Open(stream, true))
                                {
                                    cacheVersion = package.GetTestPackageBuild();
                                    cacheProvisioningProfileId = package.GetProvisioningProfileId();
                                }

                                await Task.CompletedTask.ConfigureAwait(false);
                            },
                            cancellationToken).ConfigureAwait(false);
                    }
                    catch (Exception)
                    {
                        // Resetting the version forces the rebuild below, because the version then
                        // no longer matches a non-empty latest version.
                        cacheVersion = Guid.Empty;
                        await this.testServerStore.Delete(fileName, cancellationToken).ConfigureAwait(false);
                    }
                }

                // An empty builder id never counts as cached, so every call rebuilds and re-signs.
                if (latestVersion == Guid.Empty || cacheVersion != latestVersion || cacheProvisioningProfileId != provisioningProfileId)
                {
                    try
                    {
                        progress?.Report("Preparing the agent...");

                        await this.testServerStore.UpdateWithExclusiveAccess(
                            fileName,
                            async (stream) =>
                            {
                                // Use the WebDriverAgent submodule to build an .ipa file that we can use for Calabash testing.
                                stream.Position = 0;
                                // Truncate before building. Otherwise a shorter new package would
                                // leave trailing bytes from the old one in the file.
                                stream.SetLength(0);
                                this.webDriverAgentBuilder.BuildWebDriverAgent(stream);

                                // Sign the test server.
                                stream.Position = 0;
                                using (IIpaPackage package = (IIpaPackage)this.ipaPackageFactory.Open(stream, false))
                                {
                                    var signingSettings = new OrchestrationSettings
                                    {
                                        Certificate = iosSettings.DeviceAgentCertificate,
                                        IntermediateCertificate = iosSettings.IntermediateCertificate,
                                        NoSign = false,
                                        ProvisioningProfile = iosSettings.DeviceAgentProvisioningProfile,
                                        RootCertificate = iosSettings.RootCertificate,
                                        SigningTime = iosSettings.SigningTime
                                    };

                                    package.SetProvisioningProfileId(iosSettings.DeviceAgentProvisioningProfile.Uuid);

                                    // The signer is built from a fresh settings object that copies
                                    // only the device agent certificate, chain, profile and
                                    // signing time, with signing always enabled.
                                    await this.ipaSignerFactory.Create(signingSettings, this.license).SignAsync(package, cancellationToken).ConfigureAwait(false);
                                }
                            },
                            cancellationToken).ConfigureAwait(false);
                    }
                    catch (Exception)
                    {
                        // A failed build or signing leaves a partial file. Deleting it stops the
                        // next call from reading it as cached, and the exception still reaches the
                        // caller.
                        await this.testServerStore.Delete(fileName, cancellationToken).ConfigureAwait(false);
                        throw;
                    }
                }
            }

            // The store is addressed by file name only. The full path goes into the Application,
            // and GetFileName strips it back for the store read.
            var preparedApp = new Application()
            {
                FileName = System.IO.Path.Combine(this.testServerStore.Path, fileName)
            };

            // The install runs under shared access, so the package cannot be rewritten while it is
            // being copied to the device.
            await this.testServerStore.ReadWithSharedAccess(
                System.IO.Path.GetFileName(preparedApp.FileName),
                async (stream) =>
                {
                    // Install the agent on the device
                    progress?.Report("Installing the agent...");

                    await deviceProvider.InstallApp(
                        device,
                        preparedApp,
                        false,
                        new InstallationProgressReporter(progress),
                        cancellationToken)
                        .ConfigureAwait(false);
                },
                cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                agentPackageLock.Release();
            }
        }

        /// <summary>
        /// Configures remote port forwarding and runs the device agent.
        /// </summary>
        /// <param name="device">The device to run the test server on.</param>
        /// <param name="progress">A <see cref="IProgress{T}"/> used to report progress.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> which allows the operation to be cancelled.</param>
        /// <returns>
        /// A <see cref="Task"/> which resolves to an <see cref="IPEndPoint"/> containing the IP address on which
        /// the device agent is listening.
        /// </returns>
        public Task<EndPoint> LaunchWebDriverAgent(IDevice device, IiOSDeviceProvider deviceProvider, IProgress<string> progress, CancellationToken cancellationToken)
        {
            // Launching from this overload always installs or refreshes the agent first.
            return this.LaunchWebDriverAgent(device, deviceProvider, progress, false, cancellationToken);
        }

        /// <summary>
        /// Configures remote port forwarding and runs the device agent.
        /// </summary>
        /// <param name="device">The device to run the device agent on.</param>
        /// <param name="skipInstall">Set to <value>true</value> to skip the installation of the agent, if it's not installed already.</param>
        /// <param name="progress">A <see cref="IProgress{T}"/> used to report progress.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> which allows the operation to be cancelled.</param>
        /// <returns>
        /// A <see cref="Task"/> which resolves to an <see cref="IPEndPoint"/> containing the IP address on which
        /// the device agent is listening.
        /// </returns>
        public async Task<EndPoint> LaunchWebDriverAgent(IDevice device, IiOSDeviceProvider deviceProvider, IProgress<string> progress, bool skipInstall, CancellationToken cancellationToken)
        {
            if (deviceProvider == null)
            {
                throw new ArgumentNullException(nameof(deviceProvider));
            }

            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            if (device.Configuration.OperatingSystem != MobileOperatingSystem.iOS)
            {
                throw new InvalidOperationException("The WebDriverAgent can be installed on iOS devices only.");
            }

            if (device.Configuration.OperatingSystemVersion.Major < 10)
            {
                throw new InvalidOperationException("The WebDriverAgent cannot be installed on devices running iOS 9 or earlier.");
            }

            // With skipInstall set, the caller must make sure a matching agent is already on the
            // device.
            if (!skipInstall)
            {
                await this.InstallDeviceAgent(device, deviceProvider, progress, cancellationToken).ConfigureAwait(false);
            }

            // The device lock covers forwarding, the readiness check, killing and relaunching, so
            // concurrent launches on one device cannot kill each other's agent.
            using (await device.Lock.LockAsync(cancellationToken).ConfigureAwait(false))
            {
                var endPoint = await deviceProvider.StartPortForwarding(device, WebDriverAgentPort).ConfigureAwait(false);

                // If the test server is already running, we can stop here.
                bool isPortOpen = deviceProvider.IsPortOpen(device, WebDriverAgentPort);
                var testServerClient = this.TestServerClientFactory(endPoint);

                Task xcuiTask;
                lock (this.xcuiTasks)
                {
                    xcuiTask = this.xcuiTasks.ContainsKey(device.UniqueId) ? this.xcuiTasks[device.UniqueId] : null;
                }

                // A running agent is reused only when it answers and its test run was started by
                // this instance and is still running. An agent that answers but was started
                // elsewhere is killed and relaunched.
                if (isPortOpen && await testServerClient.IsReady(cancellationToken).ConfigureAwait(false))
                {
                    if (xcuiTask != null && !xcuiTask.IsCompleted)
                    {
                        return endPoint;
                    }
                }

                // If the test server isn't running, check if there are any running processes
                // from previous attempts, and stop those.
                progress?.Report("Stopping the agent...");
                // Leftover runner processes are stopped before the new UI test run starts.
                await this.KillWebDriverAgent(device, deviceProvider, progress, cancellationToken).ConfigureAwait(false);

                var tester = this.XcuiTesterFactory();

                // The bundle properties come from the embedded unsigned package, not from the
                // cached signed one.
                var testBundleProperties = await this.GetTestBundleProperties(cancellationToken).ConfigureAwait(false);

                await tester.Launch(
                    testBundleProperties.TestBundleIdentifier,
                    testBundleProperties.PluginBundleExecutable,
                    testBundleProperties.XcodeVersion,
                    device.Configuration.OperatingSystemVersion,
                    device.UniqueId,
                    null,
                    null,
                    this.settings.XcuiTestPlanTimeout,
                    progress == null ? null as Action<string> : new Action<string>(progress.Report),
                    (task) => { lock (this.xcuiTasks) { this.xcuiTasks[device.UniqueId] = task; } xcuiTask = task; },
                    async () =>
                    {
                        // This hook starts the named app and then kills it by the process id that
                        // StartApp returned.
                        var processIdentifier = await deviceProvider.StartApp(device, "com.apple.DemoApp", null, cancellationToken).ConfigureAwait(false);
                        await deviceProvider.KillProcess(device, processIdentifier, cancellationToken).ConfigureAwait(false);
                    },
                    cancellationToken).ConfigureAwait(false);

                // Wait until the test server responds
                progress?.Report("Connecting to the agent...");

                // Resumes when the agent answers or the test run ends, whichever comes first. A
                // run that ends early does not leave the wait hanging.
                await Task.WhenAny(
                    testServerClient.WaitForReady(cancellationToken),
                    xcuiTask).ConfigureAwait(false);

                // Re-throw the exception which occured in the xcuebuild process, if any.
                xcuiTask.ThrowIfFaulted();

                return endPoint;
            }
        }

        /// <summary>
        /// Kills any running test server on a device.
        /// </summary>
        /// <param name="device">The device to run the test server on.</param>
        /// <param name="progress">A <see cref="IProgress{T}"/> used to report progress.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> which allows the operation to be cancelled.</param>
        public async Task KillWebDriverAgent(IDevice device, IiOSDeviceProvider deviceProvider, IProgress<string> progress, CancellationToken cancellationToken)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            if (deviceProvider == null)
            {
                throw new ArgumentNullException(nameof(deviceProvider));
            }

            // The process list is materialized before the loop, so it is fetched once. Names must
            // match exactly and case-sensitively; an empty list kills nothing.
            var oldServers = from process in (await deviceProvider.ListProcessesAsync(device, cancellationToken).ConfigureAwait(false)).ToArray()
                             where string.Equals(process.Name, "XCTRunner", StringComparison.Ordinal) ||
                                   string.Equals(process.Name, "testmanagerd", StringComparison.Ordinal)
                             select process;

            foreach (var oldServer in oldServers)
            {
                await deviceProvider.KillProcess(device, oldServer.ProcessId, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Reads the package embedded as a resource. Single() throws unless it holds exactly one
        /// plugin bundle.
        /// </summary>
        internal async Task<(string TestBundleIdentifier, string PluginBundleExecutable, AppleVersion XcodeVersion)> GetTestBundleProperties(CancellationToken cancellationToken)
        {
            string testBundleIdentifier;
            string testBundlePluginName;
            AppleVersion xctestVersion;

            using (Stream webDriverAgentIpa = WebDriverAgent.Resources.WebDriverAgent)
            using (IIpaPackage package = (IIpaPackage)this.ipaPackageFactory.Open(webDriverAgentIpa, true))
            {
                testBundleIdentifier = package.AppId;

                IPluginBundle pluginBundle = package.GetPluginBundles().Single();
                testBundlePluginName = pluginBundle.CoreFoundationProperties.BundleExecutable;

                XcuiTestBundle testBundle = new XcuiTestBundle(package);
                XcuiTestFrameworkBundle xctestBundle = testBundle.GetXCTestFramework();
                xctestVersion = xctestBundle.XcodeVersion;
            }

            // Keeps the method awaitable; all work above is synchronous.
            await Task.CompletedTask.ConfigureAwait(false);

            return (testBundleIdentifier, testBundlePluginName, xctestVersion);
        }

        private OrchestrationSettings GetOrchestrationSettings(IDevice device)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            SigningContext context = null;

            // The object initializer sets a flag on the generator's existing Context; it does not
            // replace the Context.
            var generator = new SigningSettingsGenerator(null, this.developerProfilePackage, device.UniqueId, this.CheckRevocation)
            {
                Context = { GetTaskAllowRequired = true }
            };

            generator.DeterminePreferences();
            generator.Select();
            context = generator.Context;

            // The certificate and profile are chosen for this device's serial number. The identity
            // is then looked up by the selected certificate's thumbprint.
            context.EnsureCertificateAndProfileSelected("Dalrilor Device Agent", device.SerialNumber);
            X509Certificate2 signingIdentity = this.developerProfilePackage.GetIdentityByThumbprint(context.SelectedCertificate.Thumbprint);

            return new OrchestrationSettings()
            {
                DeviceAgentCertificate = signingIdentity,
                DeviceAgentProvisioningProfile = this.developerProfilePackage.GetProvisioningProfile(context.SelectedProvisioningProfile.Uuid),
                IntermediateCertificate = CodeSignSettings.GetIntermediateCertificate(signingIdentity),
                RootCertificate = CodeSignSettings.DefaultRootCertificate
            };
        }

        /// <summary>
        /// Reports the status of an app installation.
        /// </summary>
        private class InstallationProgressReporter : IProgress<int>
        {
            private readonly IProgress<string> parent;

            /// <summary>
            /// Initializes a new instance of the <see cref="InstallationProgressReporter"/> class.
            /// </summary>
            /// <param name="parent">The <see cref="IProgress{String}"/> to report progress to.</param>
            public InstallationProgressReporter(IProgress<string> parent)
            {
                this.parent = parent;
            }

            /// <summary>
            /// Reports an updated value for the progress of the app installation.
            /// </summary>
            /// <param name="value">The
            /// value of the updated progress.
            /// </param>
            public void Report(int value)
            {
                // A value of 42 gives "Installing the agent: 42%". When there is no parent,
                // reports are dropped.
                this.parent?.Report($"Installing the agent: {value}%");
            }
        }
    }
}
