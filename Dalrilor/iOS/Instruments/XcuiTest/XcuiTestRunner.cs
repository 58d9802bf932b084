using Microsoft.Extensions.Logging;
using Dalrilor.iOS.Instruments.Archives;
using Dalrilor.iOS.Instruments.Channels;
using Dalrilor.iOS.Instruments.Channels.ProcessControl;
using Dalrilor.iOS.Instruments.RemoteServer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.iOS.Instruments.XcuiTest
{
    /// <summary>
    /// The <see cref="XcuiTestRunner"/> class is used to run XCUITests on iOS devices using the DTX protocol.
    /// </summary>
    public class XcuiTestRunner : IDisposable
    {
        /// <summary>
        /// A collection of known bundle ID's for XCUITest runners.
        /// </summary>
        internal List<string> KnownXcuitBundleIds { get; set; } = new List<string>()
        {
            // Old WDA found at https://github.com/appium/WebDriverAgent 
            // (mentioned in https://github.com/appium/WebDriverAgent/blob/4ddc95ab24f03b17e4d82ab9e54d0bde8fd4f969/WebDriverAgent.xcodeproj/project.pbxproj#L1446)
            "com.apple.test.WebDriverAgentRunner-Runner",

            // New WDA found at https://github.com/appium/appium-xcuitest-driver/tree/master/WebDriverAgent https://github.com/appium/WebDriverAgent
            // identified in appium-xcuitest-driver/docs/wda-custom-server-usage.md#XCUI_BUNDLE_ID
            "com.facebook.WebDriverAgentRunner.xctrunner",
        };

        private readonly RemoteServerClient remoteServerClient;

        /// <summary>
        /// Zero means no process is known: Run refuses to start until Connect has stored a launched
        /// pid.
        /// </summary>
        private int pid;

        /// <summary>
        /// Initializes a new instance of the <see cref="XcuiTestRunner"/> class.
        /// </summary>
        /// <param name="remoteServerClient">
        /// The <see cref="RemoteServerClient"/> which communicates with the iOS device.
        /// </param>
        /// <param name="knownXcuitBundleIds">
        /// A collection of known bundle ID's for XCUITest runners.
        /// </param>
        public XcuiTestRunner(RemoteServerClient remoteServerClient, List<string>? knownXcuitBundleIds = null)
        {
            // A null knownXcuitBundleIds keeps the default list; a non-null list replaces it
            // entirely, including an empty list.
            this.remoteServerClient = remoteServerClient ?? throw new ArgumentNullException(nameof(remoteServerClient));

            if (knownXcuitBundleIds != null)
            {
                this.KnownXcuitBundleIds = knownXcuitBundleIds;
            }
        }

        /// <summary>
        /// An event which is raised whenever the xcuitest process itself emits output.
        /// </summary>
        public event EventHandler<OutputReceivedEventArgs>? OutputReceived;

        /// <summary>
        /// Gets or sets a communication channel to the process control module on the iOS device.
        /// </summary>
        public Channels.ProcessControl.ProcessControlChannel? ProcessControlChannel { get; set; }

        /// <summary>
        /// Initializes the xcuitest driver on the remote iOS device.
        /// </summary>
        /// <param name="app">
        /// The bundle identifier of the app to test.
        /// </param>
        /// <param name="testModuleName">
        /// The name of the XCUITest module which is in the PlugIns folder of the app referred to by <paramref name="app"/>.
        /// </param>
        /// <param name="testConfigurationPath">
        /// The path of the XCTest configuration file, for example /tmp/.com.apple.XCTestConfiguration.
        /// </param>
        /// <param name="frameworksPath">
        /// The path of the development frameworks bundle on the device, for example /Developer/Library/PrivateFrameworks.
        /// </param>
        /// <param name="sessionIdentifier">
        /// The session identifier of the XCTest session. This value is stored in the XCTest configuration file. 
        /// <paramref name="testConfigurationPath"/>.
        /// </param>
        /// <param name="customEnvironment">
        /// An object which describes the test execution environment.
        /// Corresponds to the methods and properties on the <see cref="XctestConfiguration"/> class. This dictionary will
        /// override the default configuration. We translate VS Code project file format to the Xctest file 
        /// configuration format.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which can be used to cancel the asynchronous operation.
        /// The default value is <see cref="CancellationToken.None"/>.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation. The return value
        /// is the process ID of the xcuitest driver.
        /// </returns>
        public virtual Task<int> Connect(Kaponata.iOS.InstallationProxy.InstalledApp app, string testModuleName, string testConfigurationPath, string frameworksPath, Guid sessionIdentifier, Dictionary<string, object>? customEnvironment, CancellationToken cancellationToken)
        {
            if (app is null)
            {
                throw new ArgumentNullException(nameof(app));
            }

            // Container is passed as given; it may be null only with Xcode 12 or later, which the
            // overload checks.
            return this.Connect(app.BundleIdentifier, app.Path, app.Container, testModuleName, testConfigurationPath, frameworksPath, sessionIdentifier, customEnvironment, cancellationToken);
        }

        /// <summary>
        /// Sensure that the test app is not running and host side URLs have been created.
        /// </summary>
        /// <param name="bundleIdentifier">
        /// The bundle identifier of the app to test.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which can be used to cancel the asynchronous operation.
        /// The default value is <see cref="CancellationToken.None"/>.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public virtual async Task PrepareToConnect(string bundleIdentifier, CancellationToken cancellationToken)
        {
            // The channel is created here and reused by Connect, Run and Stop, so this method must
            // be called first.
            this.ProcessControlChannel = await this.remoteServerClient.RequestChannel<ProcessControlChannel>(1, "com.apple.instruments.server.services.processcontrol", cancellationToken);

            this.pid = await this.ProcessControlChannel.GetProcessIdentifierForBundleIdentifier(bundleIdentifier, cancellationToken).ConfigureAwait(false);

            // A pid of 0 is taken to mean the bundle is not running, so nothing is killed.
            if (this.pid != 0)
            {
                await this.ProcessControlChannel.KillPid(this.pid, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Initializes the xcuitest driver on the remote iOS device.
        /// </summary>
        /// <param name="bundleIdentifier">
        /// The bundle identifier of the app to test.
        /// </param>
        /// <param name="bundlePath">
        /// The path of the app to test, for example /private/var/containers/Bundle/Application/3E033865-18EB-487C-AFD5-CBAA4C1B3A39/Runner-rtijnbcqzcqbptevjigelsindbcj.app.
        /// </param>
        /// <param name="containerPath">
        /// The path of the container which belongs to the app to test, for example /private/var/containers/Shared/SystemGroup/1F94EF66-1704-43D3-96A3-28671323F311.
        /// </param>
        /// <param name="testModuleName">
        /// The name of the XCUITest module which is in the PlugIns folder of the app referred to by <paramref name="bundleIdentifier"/>.
        /// </param>
        /// <param name="testConfigurationPath">
        /// The path of the XCTest configuration file, for example /tmp/.com.apple.XCTestConfiguration.
        /// </param>
        /// <param name="frameworksPath">
        /// The path of the development frameworks bundle on the device, for example /Developer/Library/PrivateFrameworks.
        /// </param>
        /// <param name="xctestSessionIdentifier">
        /// The session identifier of the XCTest session. This value is stored in the XCTest configuration file. 
        /// </param>
        /// <param name="customEnvironment">
        /// An object which describes the test execution environment.
        /// Corresponds to the methods and properties on the <see cref="XctestConfiguration"/> class. This dictionary will
        /// override the default configuration. We translate VS Code project file format to the Xctest file 
        /// configuration format.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which can be used to cancel the asynchronous operation.
        /// The default value is <see cref="CancellationToken.None"/>.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation. The return value
        /// is the process ID of the xcuitest driver.
        /// </returns>
        public virtual async Task<int> Connect(string bundleIdentifier, string bundlePath, string containerPath, string testModuleName, string testConfigurationPath, string frameworksPath, Guid xctestSessionIdentifier, Dictionary<string, object>? customEnvironment, CancellationToken cancellationToken)
        {
            // Arguments are checked before the process control channel, so argument errors are
            // reported even when PrepareToConnect has not run.
            if (bundleIdentifier is null)
            {
                throw new ArgumentNullException(nameof(bundleIdentifier));
            }

            if (bundlePath is null)
            {
                throw new ArgumentNullException(nameof(bundlePath));
            }

            // Since Xcode 12, containerPath is not used, so it may be null
            if (containerPath is null && this.remoteServerClient.XcodeVersion.Major < 12)
            {
                throw new ArgumentNullException(nameof(containerPath));
            }

            // Since Xcode 12, testConfigurationPath is not used, so it may be null
            if (testConfigurationPath is null && this.remoteServerClient.XcodeVersion.Major < 12)
            {
                throw new ArgumentNullException(nameof(testConfigurationPath));
            }

            // Set by PrepareToConnect.
            if (this.ProcessControlChannel == null)
            {
                throw new InvalidOperationException("The process control channel is not initialized.");
            }

            string? dyldLibraryPath = null;
            string? dyldFrameworkPath = null;
            // Concatenated without a separator, so containerPath must not end with the slash that
            // testConfigurationPath begins with. For example "/private/var/x" + "/tmp/cfg" gives
            // "/private/var/x/tmp/cfg". The value is unused for Xcode 12 and later, where either
            // part may be null.
            string xcTestConfigurationFilePath = containerPath + testConfigurationPath;

            InstrumentsMutableDictionary? env = null;
            Dictionary<string, object>? options = null;

            // Since iOS 16
            if (this.remoteServerClient.iOSVersion.Major < 16)
            {
                options = new InstrumentsDictionary
                {
                    { "StartSuspendedKey", false },
                };
            }
            else
            {
                options = new InstrumentsMutableDictionary
                {
                    { "ActivateSuspended", true },
                    { "StartSuspendedKey", false },
                };
            }

            if (this.remoteServerClient.XcodeVersion.Major < 10)
            {
                // Before Xcode 10, both search paths list the bundle's Frameworks folder, then
                // frameworksPath, separated by a colon.
                dyldLibraryPath = bundlePath + "/Frameworks:" + frameworksPath;
                dyldFrameworkPath = bundlePath + "/Frameworks:" + frameworksPath;
                // DYLD_FRAMEWORK_PATH is given dyldLibraryPath here, not dyldFrameworkPath; in
                // this branch both strings are equal.
                env = new InstrumentsMutableDictionary
                {
                    { "DYLD_LIBRARY_PATH", new InstrumentsMutableString(dyldLibraryPath) },
                    { "XCODE_DBG_XPC_EXCLUSIONS", "com.apple.dt.xctestSymbolicator" },
                    { "NSUnbufferedIO", "YES" },
                    { "XCTestConfigurationFilePath", xcTestConfigurationFilePath },
                    { "DYLD_FRAMEWORK_PATH", new InstrumentsMutableString(dyldLibraryPath) },
                    { "OS_ACTIVITY_DT_MODE", "YES" },
                    { "DTX_CONNECTION_SERVICES_PATH", "/Developer/Library/PrivateFrameworks/DTXConnectionServices.framework" },
                };
            }
            else if (this.remoteServerClient.XcodeVersion.Major < 12)
            {
                // The library path has no trailing colon and the framework path does.
                dyldLibraryPath = bundlePath + "/Frameworks";
                dyldFrameworkPath = bundlePath + "/Frameworks:";
                env = new InstrumentsMutableDictionary
                {
                    { "WDA_PRODUCT_BUNDLE_IDENTIFIER", string.Empty },
                    { "XCTestConfigurationFilePath", xcTestConfigurationFilePath },
                    { "MJPEG_SERVER_PORT", string.Empty },
                    { "OS_ACTIVITY_DT_MODE", "YES" },
                    { "UPGRADE_TIMESTAMP", string.Empty },
                    { "MTC_CRASH_ON_REPORT", "1" },
                    { "USE_PORT", string.Empty },
                    { "SQLITE_ENABLE_THREAD_ASSERTIONS", "1" },
                    { "NSUnbufferedIO", "YES" },
                    { "CA_ASSERT_MAIN_THREAD_TRANSACTIONS", "0" },
                    { "DYLD_LIBRARY_PATH", dyldLibraryPath },
                    { "DYLD_INSERT_LIBRARIES", "/Developer/usr/lib/libMainThreadChecker.dylib" },
                    { "CA_DEBUG_TRANSACTIONS", "0" },
                    { "DYLD_FRAMEWORK_PATH", new InstrumentsMutableString(dyldFrameworkPath) },
                };
            }
            else
            {
                // From Xcode 12 on, no configuration file path is passed; the session is
                // identified by the identifier and bundle path below.
                env = new InstrumentsMutableDictionary()
                {
                    { "XCTestConfigurationFilePath", new NSUniqueString(string.Empty) },
                    { "MJPEG_SERVER_PORT", string.Empty },
                    { "OS_ACTIVITY_DT_MODE", "YES" },
                    { "UPGRADE_TIMESTAMP", string.Empty },
                    { "MTC_CRASH_ON_REPORT", "1" },
                    { "USE_PORT", string.Empty },
                    { "SQLITE_ENABLE_THREAD_ASSERTIONS", "1" },
                    { "NSUnbufferedIO", "YES" },
                    { "XCTestSessionIdentifier", xctestSessionIdentifier.ReverseEndianness().ToString("D").ToUpperInvariant() },
                    { "CA_ASSERT_MAIN_THREAD_TRANSACTIONS", "0" },
                    { "XCTestBundlePath", bundlePath + "/PlugIns/" + testModuleName + ".xctest" },
                    { "DYLD_INSERT_LIBRARIES", "/Developer/usr/lib/libMainThreadChecker.dylib" },
                    { "CA_DEBUG_TRANSACTIONS", "0" },
                    { "WDA_PRODUCT_BUNDLE_IDENTIFIER", string.Empty },
                };
            }

            // These two keys are removed for devices before iOS 16, whichever Xcode branch
            // produced the dictionary.
            if (this.remoteServerClient.iOSVersion.Major < 16)
            {
                if (env.ContainsKey("MTC_CRASH_ON_REPORT"))
                {
                    env.Remove("MTC_CRASH_ON_REPORT");
                }

                if (env.ContainsKey("DYLD_INSERT_LIBRARIES"))
                {
                    env.Remove("DYLD_INSERT_LIBRARIES");
                }
            }

            // Custom entries are applied last, so they override or add to the keys set above,
            // including keys removed for iOS before 16.
            if (customEnvironment != null)
            {
                foreach (KeyValuePair<string, object> entry in customEnvironment)
                {
                    env[entry.Key] = entry.Value;
                }
            }

            this.pid = await this.ProcessControlChannel.LaunchSuspendedProcess(bundlePath, bundleIdentifier, env, new InstrumentsMutableArray { "-NSTreatUnknownArgumentsAsOpen", "NO", "-ApplePersistenceIgnoreState", "YES" }, options, cancellationToken).ConfigureAwait(false);

            // Output and death events arrive for observed pids, and Run filters those events by
            // this pid.
            await this.ProcessControlChannel.StartObservingPid(this.pid, cancellationToken).ConfigureAwait(false);
            return this.pid;
        }

        /// <summary>
        /// Run the XCUITests on the iOS device.
        /// </summary>
        /// <param name="protocolVersion">
        /// The version number of the DTX protocol to use.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which can be used to cancel the asynchronous operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public virtual async Task Run(int protocolVersion, CancellationToken cancellationToken)
        {
            // Zero means Connect has not stored a launched process.
            if (this.pid == 0)
            {
                throw new InvalidOperationException();
            }

            TaskCompletionSource processDied = new();

            EventHandler<ProcessDiedEventArgs> processDiedHandler = (object? sender, ProcessDiedEventArgs e) =>
            {
                // ProcessDied fires for every observed process, so only this pid completes the
                // wait. SetResult would throw if the same pid were reported twice.
                if (e.ProcessId == this.pid)
                {
                    processDied.SetResult();
                }
            };

            // Both handlers are attached before waiting, so events raised during the wait are not
            // lost.
            this.ProcessControlChannel!.ProcessDied += processDiedHandler;

            EventHandler<OutputReceivedEventArgs> handler = (object? sender, OutputReceivedEventArgs e) =>
            {
                if (e.ProcessId == this.pid)
                {
                    this.OnOutputReceived(sender, e);
                }
            };

            this.ProcessControlChannel.OutputReceived += handler;

            // This cannot time out; using a timeout would require us to keep track of any channels
            // sent to the remote server.
            await processDied.Task.WaitAsync(cancellationToken);

            this.ProcessControlChannel.OutputReceived -= handler;
            this.ProcessControlChannel.ProcessDied -= processDiedHandler;

            // Protocol versions before 29 and from 36 on require explicitly cancelling test reporting
            if (protocolVersion < 29 || protocolVersion >= 36)
            {
                await this.remoteServerClient.ChannelCancelled(1, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Stop the XCUITests on the iOS device.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which can be used to cancel the asynchronous operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public virtual Task Stop(CancellationToken cancellationToken)
        {
            // Kills whatever pid is stored; a channel that was never created throws a
            // NullReferenceException.
            return this.ProcessControlChannel!.KillPid(this.pid, cancellationToken);
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="XcuiTestRunner"/> and
        /// optionally releases the managed resources.
        /// </summary>
        public void Dispose()
        {
            // Disposing the runner also disposes the RemoteServerClient passed to the constructor.
            this.remoteServerClient.Dispose();
        }

        /// <summary>
        /// Raises the <see cref="XcuiTestRunner.OutputReceived"/> event.
        /// </summary>
        /// <param name="sender">
        /// The object which raised the event.
        /// </param>
        /// <param name="e">
        /// The <see cref="OutputReceivedEventArgs"/> which describe the event.
        /// </param>
        public void OnOutputReceived(object? sender, OutputReceivedEventArgs e)
        {
            this.OutputReceived?.Invoke(sender, e);
        }
    }
}
