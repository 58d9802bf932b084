/*
 * Drives an XCUITest run on a device over a single instruments stream, which Create opens through
 * the muxer. The calls must come in the order PrepareToConnect, Connect, Run, because each step
 * stores state that the next one reads. PrepareToConnect builds the dispatcher, the control
 * channel and the process control channel, then kills any running instance of the app. Connect
 * launches the app through LaunchSuspendedProcess, with an environment chosen by the XCTest and
 * iOS versions, and records its pid. Run forwards that pid's output and waits for the process to
 * exit, while Stop and Dispose act on the stored pid and the shared stream.
 */
using Microsoft.Extensions.Logging;
using Dalrilor.Devices.iOS.Instruments;
using Dalrilor.Devices.iOS.Managed;
using Dalrilor.iOS.Instruments.Tracing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Dalrilor.iOS.Instruments.Archives;
using Dalrilor.iOS.Instruments.Channels;
using Dalrilor.iOS.Instruments.Channels.XCTestManagerIDEInterface;
using Dalrilor.iOS.Instruments.Channels.ProcessControl;
using Dalrilor.iOS.Instruments.XcuiTest;
using Dalrilor.iOS.Instruments.Dtx;

namespace Dalrilor.Devices.iOS.XcuiTest
{
    /// <summary>
    /// Initializes the XCUI test on the device, and runs it.
    /// </summary>
    internal class XcuiTestRunner : IXcuiTestRunner, IDisposable
    {
        /// <summary>
        /// Create passes both service names to the muxer, together with whether the device runs iOS
        /// 13.6 or later.
        /// </summary>
        public const string ServiceName = "com.apple.instruments.remoteserver";
        public const string SecureServiceName = "com.apple.instruments.remoteserver.DVTSecureSocketProxy";

        private readonly Stream stream;

        /// <summary>
        /// Created in PrepareToConnect; Connect later uses it to request the activity trace
        /// channel, and Run uses it to send the channel-cancelled notice.
        /// </summary>
        private ControlChannel controlChannel;

        /// <summary>
        /// Set by PrepareToConnect or through the internal property; Connect, Run and Stop all call
        /// through it without a null check.
        /// </summary>
        private IProcessControlChannel processControlChannel;

        /// <summary>
        /// Created only in Connect, and only when the XCTest major version is 12 or higher and the
        /// iOS major version is 16 or higher.
        /// </summary>
        private ActivityTraceTapChannel activityTraceTapChannel;

        /// <summary>
        /// Zero means no process is recorded, and Run refuses to proceed while it is zero.
        /// PrepareToConnect stores the pid of an already running instance, and Connect overwrites
        /// it with the pid of the launched process.
        /// </summary>
        private int pid = 0;

        /// <summary>
        /// Both versions are required because they select the capability handshake, the archive
        /// order, the environment layout and the channel setup later on.
        /// </summary>
        public XcuiTestRunner(Stream stream, AppleVersion iosVersion, AppleVersion xctestVersion, List<string> knownXcuitBundleIds = null)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            this.stream = stream;
            this.iOSVersion = iosVersion ?? throw new ArgumentNullException(nameof(iosVersion));
            this.XCTestVersion = xctestVersion ?? throw new ArgumentNullException(nameof(xctestVersion));

            // A null list keeps the default list declared on the property.
            if (knownXcuitBundleIds != null)
            {
                KnownXcuitBundleIds = knownXcuitBundleIds;
            }
        }

        /// <summary>
        /// Default bundle identifiers, replaced wholesale when the constructor gets a non-null
        /// list.
        /// </summary>
        internal List<string> KnownXcuitBundleIds { get; set; } = new List<string>() { "com.apple.test.WebDriverAgentRunner-Runner", "com.facebook.WebDriverAgentRunner.xctrunner" };
        /// <summary>
        /// Raised by Run only for output whose process id matches the stored pid.
        /// </summary>
        public event EventHandler<OutputReceivedEventArgs> OutputReceived;

        /// <summary>
        /// Gets the <see cref="Stream"/> that represents the connection to the XCUITest runner.
        /// </summary>
        public Stream Stream
        {
            get
            {
                return this.stream;
            }
        }

        /// <summary>
        /// Gets the version number of iOS which the device is running.
        /// </summary>
        public AppleVersion iOSVersion { get; private set; }

        /// <summary>
        /// Gets the version number of the XCTest framework.
        /// </summary>
        public AppleVersion XCTestVersion { get; private set; }

        /// <summary>
        /// The internal setter lets callers supply the channel directly; Connect, Run and Stop use
        /// whatever value is stored here.
        /// </summary>
        internal IProcessControlChannel ProcessControlChannel
        {
            get
            {
                return this.processControlChannel;
            }

            set
            {
                this.processControlChannel = value;
            }
        }

        /// <summary>
        /// Only PrepareToConnect assigns this in this class, and Connect treats null as a sign that
        /// PrepareToConnect has not run.
        /// </summary>
        protected internal IDispatcher Dispatcher { get; set; }

        /// <summary>
        /// Checks the muxer and the device, opens the stream, then hands it and both versions to
        /// the constructor.
        /// </summary>
        public static async Task<XcuiTestRunner> Create(IMuxerDeviceClient muxer, IMuxerDevice device, AppleVersion iosVersion, AppleVersion xctestVersion, List<string> knownXcuitBundleIds, CancellationToken cancellationToken)
        {
            if (muxer == null)
            {
                throw new ArgumentNullException(nameof(muxer));
            }

            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            Stream stream = await muxer.Connect(device, XcuiTestRunner.ServiceName, XcuiTestRunner.SecureServiceName, iosVersion >= AppleVersion.iOS13_6, cancellationToken).ConfigureAwait(false);
            return new XcuiTestRunner(stream, iosVersion, xctestVersion, knownXcuitBundleIds);
        }

        /// <summary>
        /// Takes the bundle identifier, path and container from the installed app and forwards them
        /// to the full Connect overload.
        /// </summary>
        public Task<int> Connect(IInstalledApp app, string testModuleName, string testConfigurationPath, string frameworksPath, Guid sessionIdentifier, Dictionary<string, object> customEnvironment, CancellationToken cancellationToken)
        {
            if (app == null)
            {
                throw new ArgumentNullException(nameof(app));
            }

            return this.Connect(app.BundleIdentifier, app.Path, app.Container, testModuleName, testConfigurationPath, frameworksPath, sessionIdentifier, customEnvironment, cancellationToken);
        }

        /// <summary>
        /// Initialize the XCUI test.
        /// </summary>
        /// <param name="bundleIdentifier">
        /// The bundle identifier of the app.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token for cancelling the task.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public async Task PrepareToConnect(string bundleIdentifier, CancellationToken cancellationToken)
        {
            // Reads and writes both go through the one stream, and the dispatcher also receives
            // both versions.
            this.Dispatcher = new Dispatcher(this.stream, this.stream, this.iOSVersion, this.XCTestVersion);

            // From XCTest 12 on, keyed archives use the Vato order.
            if (this.XCTestVersion.Major >= 12)
            {
                this.Dispatcher.KeyedArchiveOrder = NSKeyedArchiveOrder.Vato;
            }

            // The control channel wraps the dispatcher and is the parent through which the process
            // control and activity trace channels are opened.
            this.controlChannel = new ControlChannel(this.Dispatcher);
            // The device's published capabilities are read before the client publishes its own.
            await this.controlChannel.ReadNotifyOfPublishedCapabilitiesMessage(cancellationToken).ConfigureAwait(false);

            if (this.XCTestVersion.Major >= 12)
            {
                // XCTest 12 and newer send an explicit capability set, while older versions use
                // the overload that takes a boolean.
                await this.controlChannel.NotifyOfPublishedCapabilities(
                    new DtxCapabilities()
                    {
                        DtxBlockCompression = 2,
                        DtxConnection = 1,
                        ProcessTerminationCallback = 1
                    },
                    cancellationToken).ConfigureAwait(false);
            }
            else
            {
                await this.controlChannel.NotifyOfPublishedCapabilities(true, cancellationToken).ConfigureAwait(false);
            }

            // Sent after the capability exchange and before the process control channel is opened.
            await this.Dispatcher.SendNoData5(0, false, cancellationToken).ConfigureAwait(false);

            // The process control channel is opened on channel index 1; Connect later requests
            // index 2 for the activity trace tap.
            this.processControlChannel = await Instruments.ProcessControlChannel.Create(this.controlChannel, 1, cancellationToken).ConfigureAwait(false);
            // A nonzero pid means the app is already running, so it is killed and Connect starts a
            // fresh process.
            this.pid = await this.processControlChannel.GetProcessIdentifierForBundleIdentifier(bundleIdentifier, cancellationToken).ConfigureAwait(false);

            if (this.pid != 0)
            {
                await this.processControlChannel.KillPid(this.pid, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Runs the XCUI test on the device.
        /// </summary>
        /// <param name="bundleIdentifier">
        /// The bundle identifier of the app to run.
        /// </param>
        /// <param name="bundlePath">
        /// The path to the .app file in which the app is found.
        /// </param>
        /// <param name="containerPath">
        /// The path to the container directory.
        /// </param>
        /// <param name="testModuleName">
        /// The name of the test module, which is found in the PlugIns directory of the app.
        /// </param>
        /// <param name="testConfigurationPath">
        /// The path to the .xctestconfiguration file.
        /// </param>
        /// <param name="frameworksPath">
        /// The path to the Frameworks directory.
        /// </param>
        /// <param name="xctestSessionIdentifier">
        /// The identifier of the XCTest session.
        /// </param>
        /// <param name="customEnvironment">
        /// Custom additional environment variables passed to the app.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token for cancelling the task.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation. The result of the task
        /// is the PID of the process which was launched.
        /// </returns>
        public async Task<int> Connect(string bundleIdentifier, string bundlePath, string containerPath, string testModuleName, string testConfigurationPath, string frameworksPath, Guid xctestSessionIdentifier, Dictionary<string, object> customEnvironment, CancellationToken cancellationToken)
        {
            // The dispatcher is set together with the channels this method needs, so a null
            // dispatcher means none of them exist yet.
            if (this.Dispatcher == null)
            {
                throw new InvalidOperationException($"Please call {nameof(this.PrepareToConnect)} first");
            }

            if (bundleIdentifier == null)
            {
                throw new ArgumentNullException(nameof(bundleIdentifier));
            }

            if (bundlePath == null)
            {
                throw new ArgumentNullException(nameof(bundlePath));
            }

            // The container and configuration paths are required only below XCTest 12. From 12 on,
            // the environment carries an empty XCTestConfigurationFilePath and a session
            // identifier instead.
            if (containerPath == null && this.XCTestVersion.Major < 12)
            {
                throw new ArgumentNullException(nameof(containerPath));
            }

            if (testConfigurationPath == null && this.XCTestVersion.Major < 12)
            {
                throw new ArgumentNullException(nameof(testConfigurationPath));
            }

            string libraryPath = null;
            string frameworks = null;
            InstrumentsMutableDictionary environment = null;
            Dictionary<string, object> options = null;

            // The two parts are joined with no separator, and a null part counts as empty. For
            // example, "/var/c" and "/tmp/a.xctestconfiguration" give
            // "/var/c/tmp/a.xctestconfiguration". Only the layouts below XCTest 12 put this into
            // the environment.
            var testConfigurationFile = containerPath + testConfigurationPath;

            // Before iOS 16 the launch options only set StartSuspendedKey to false; from iOS 16
            // on, a mutable dictionary also sets ActivateSuspended to true.
            if (this.iOSVersion.Major < 16)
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

            // There are three environment layouts by XCTest major version: below 10, 10 or 11, and
            // 12 or higher.
            if (this.XCTestVersion.Major < 10)
            {
                // Colon-joined search path with the app bundle's Frameworks first, e.g. bundle
                // "/a.app" and frameworksPath "/d/F" give "/a.app/Frameworks:/d/F".
                libraryPath = $"{bundlePath}/Frameworks:{frameworksPath}";
                frameworks = $"{bundlePath}/Frameworks:{frameworksPath}";

                environment = new InstrumentsMutableDictionary()
                {
                    { "DYLD_LIBRARY_PATH", new InstrumentsMutableString(libraryPath) },
                    { "XCODE_DBG_XPC_EXCLUSIONS", "com.apple.dt.xctestSymbolicator" },
                    { "NSUnbufferedIO", "YES" },
                    { "XCTestConfigurationFilePath", testConfigurationFile },
                    { "DYLD_FRAMEWORK_PATH", new InstrumentsMutableString(frameworks) },
                    { "OS_ACTIVITY_DT_MODE", "YES" },
                    { "DTX_CONNECTION_SERVICES_PATH", "/Developer/Library/PrivateFrameworks/DTXConnectionServices.framework" }
                };
            }
            else if (this.XCTestVersion.Major < 12)
            {
                libraryPath = bundlePath + "/Frameworks";
                // Unlike libraryPath, this value ends with a colon, e.g. "/a.app/Frameworks:".
                frameworks = bundlePath + "/Frameworks:";
                environment = new InstrumentsMutableDictionary
                {
                    { "WDA_PRODUCT_BUNDLE_IDENTIFIER", string.Empty },
                    { "XCTestConfigurationFilePath", testConfigurationFile },
                    { "MJPEG_SERVER_PORT", string.Empty },
                    { "OS_ACTIVITY_DT_MODE", "YES" },
                    { "UPGRADE_TIMESTAMP", string.Empty },
                    { "MTC_CRASH_ON_REPORT", "1" },
                    { "USE_PORT", string.Empty },
                    { "SQLITE_ENABLE_THREAD_ASSERTIONS", "1" },
                    { "NSUnbufferedIO", "YES" },
                    { "CA_ASSERT_MAIN_THREAD_TRANSACTIONS", "0" },
                    { "DYLD_LIBRARY_PATH", libraryPath },
                    { "DYLD_INSERT_LIBRARIES", "/Developer/usr/lib/libMainThreadChecker.dylib" },
                    { "CA_DEBUG_TRANSACTIONS", "0" },
                    { "DYLD_FRAMEWORK_PATH", new InstrumentsMutableString(frameworks) },
                };
            }
            else
            {
                // The test bundle path is built from the module name, e.g. bundle "/a.app" and
                // module "UITests" give "/a.app/PlugIns/UITests.xctest". The session GUID is
                // byte-reversed by ReverseEndianness and then written in uppercase "D" format.
                environment = new InstrumentsMutableDictionary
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

            // Get rid of the additional variables on iOS versions before 16
            if (this.iOSVersion.Major < 16)
            {
                // Only the layouts for XCTest 10 and higher include these two keys, and the checks
                // leave the layout below 10 unchanged.
                if (environment.ContainsKey("MTC_CRASH_ON_REPORT"))
                {
                    environment.Remove("MTC_CRASH_ON_REPORT");
                }

                if (environment.ContainsKey("DYLD_INSERT_LIBRARIES"))
                {
                    environment.Remove("DYLD_INSERT_LIBRARIES");
                }
            }

            // Add custom additional environment variables.
            if (customEnvironment != null)
            {
                // Assigning through the indexer lets a custom entry with the same name as a
                // built-in variable replace it.
                foreach (var pair in customEnvironment)
                {
                    environment[pair.Key] = pair.Value;
                }
            }

            // The launched pid replaces any value stored by PrepareToConnect, and the same fixed
            // arguments are passed on every launch.
            this.pid = await this.processControlChannel.LaunchSuspendedProcess(
                    bundlePath,
                    bundleIdentifier,
                    environment: environment,
                    arguments: new InstrumentsMutableArray
                    {
                            "-NSTreatUnknownArgumentsAsOpen", "NO",
                            "-ApplePersistenceIgnoreState", "YES"
                    },
                    options: options,
                    cancellationToken: cancellationToken)
                .ConfigureAwait(false);

            // For XCTest 12+ on iOS 16+, channel 2 is requested and configured with a predicate
            // naming the new pid, so this must follow the launch. For pid 412, the predicate
            // starts with "processID == 412".
            if (this.XCTestVersion.Major >= 12 && this.iOSVersion.Major >= 16)
            {
                await this.controlChannel.RequestChannel(2, "com.apple.instruments.server.services.activitytracetap", cancellationToken).ConfigureAwait(false);
                this.activityTraceTapChannel = new ActivityTraceTapChannel(this.Dispatcher, 2);

                await this.activityTraceTapChannel.SetConfig(new ActivityTraceTapConfig
                {
                    WindowSize = 500,
                    OnlySignPosts = false,
                    ExcludeDebug = true,
                    Predicate = $"processID == {pid} && messageType == 'fault' && subsystem == 'com.apple.runtime-issues'",
                    Filter = 0,
                    ExcludeInfo = true,
                }, cancellationToken).ConfigureAwait(false);
            }

            // Observation begins before the trace tap starts. The condition below matches the one
            // that created the tap channel, so that channel has been set whenever Start is called.
            await this.processControlChannel.StartObservingPid(this.pid, cancellationToken).ConfigureAwait(false);

            if (this.XCTestVersion.Major >= 12 && this.iOSVersion.Major >= 16)
            {
                await this.activityTraceTapChannel.Start(cancellationToken).ConfigureAwait(false);
            }

            return this.pid;
        }

        /// <summary>
        /// Run the XCUI test.
        /// </summary>
        /// <param name="protocolVersion">
        /// The protocol version number.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token for cancelling the task.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        /// <exception cref="InvalidOperationException">
        /// <see cref="Connect(string, string, string, string, string, string, Guid, Dictionary{string, object}, CancellationToken)"/> must have succeeded before
        /// running the test.
        /// </exception>
        public async Task Run(int protocolVersion, CancellationToken cancellationToken)
        {
            // Zero means neither PrepareToConnect nor Connect has recorded a pid.
            if (this.pid == 0)
            {
                throw new InvalidOperationException();
            }

            // The process control channel may report output for several processes, so only the
            // tracked pid's output is re-raised as this runner's OutputReceived.
            EventHandler<OutputReceivedEventArgs> invokeHandler = (object sender, OutputReceivedEventArgs e) =>
            {
                if (e.ProcessId == this.pid)
                {
                    this.OnOutputReceived(sender, e);
                }
            };

            // The handler is attached only for the wait, so output that arrives after the process
            // exits is not forwarded.
            this.processControlChannel.OutputReceived += invokeHandler;
            await this.processControlChannel.WaitForProcessExit(this.pid, cancellationToken).ConfigureAwait(false);
            this.processControlChannel.OutputReceived -= invokeHandler;

            // The channel-cancelled notice is sent for protocol versions below 29 or from 36 up:
            // 28 and 36 send it, while 29 through 35 do not.
            if (protocolVersion < 29 || protocolVersion >= 36)
            {
                await this.controlChannel.ChannelCancelled(this.processControlChannel.ChannelIndex, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Kills the stored pid through the process control channel, which PrepareToConnect
        /// creates.
        /// </summary>
        public Task Stop(CancellationToken cancellationToken)
        {
            return this.processControlChannel.KillPid(this.pid, cancellationToken);
        }

        /// <summary>
        /// Closes the stream that underlies the dispatcher and every channel built on it.
        /// </summary>
        public void Dispose()
        {
            this.stream.Dispose();
        }

        /// <summary>
        /// Fires the <see cref="OutputReceived"/> event.
        /// </summary>
        /// <param name="sender">
        /// The object which sent the event.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        protected void OnOutputReceived(object sender, OutputReceivedEventArgs e) => this.OutputReceived?.Invoke(sender, e);
    }
}
