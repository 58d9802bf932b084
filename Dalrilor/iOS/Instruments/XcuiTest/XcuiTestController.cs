using Microsoft.Extensions.Logging;
using Dalrilor.iOS.Instruments.Channels;
using Dalrilor.iOS.Instruments.Channels.XCTestManagerIDEInterface;
using Dalrilor.iOS.Instruments.Dtx;
using Dalrilor.iOS.Instruments.RemoteServer;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.iOS.Instruments.XcuiTest
{
    /// <summary>
    /// The main controller used for interaction with XCUITest interactions on iOS devices. Can be used as a part of
    /// automation tooling, such as Xcode.
    /// </summary>
    public class XcuiTestController : IDisposable
    {
        private readonly TestManagerClient testManagerClient;
        private readonly ILogger logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="XcuiTestController"/> class.
        /// </summary>
        /// <param name="testManagerClient">
        /// The <see cref="TestManagerClient"/> which serves as the underlying communication mechanism
        /// between the host and the device.
        /// </param>
        /// <param name="logger">
        /// A logger which can be used to log debugging information and errors.
        /// </param>
        public XcuiTestController(TestManagerClient testManagerClient, ILogger<XcuiTestController> logger)
        {
            // The protected constructor leaves both fields null, so members that use them fail on
            // an instance built that way.
            this.testManagerClient = testManagerClient ?? throw new ArgumentNullException(nameof(testManagerClient));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XcuiTestController"/> class. 
        /// </summary>
        /// <remarks>
        /// This constructor is used solely for unit testing.
        /// </remarks>
        protected XcuiTestController()
        {
        }

        /// <summary>
        /// A <see cref="XCTestManagerIDEInterfaceChannel"/> which can be used to directly interact with
        /// the underlying communication channel between the host and the iOS device.
        /// </summary>
        public virtual XCTestManagerIDEInterfaceChannel? XCTestManagerIDEInterfaceChannel { get; set; }

        /// <summary>
        /// Gets or sets a callback class which is used whenever an event occurs in the communication
        /// between the host and the iOS device.
        /// </summary>
        public IXcuiTestControllerEventSink? XcuiTestControllerEventSink { get; set; }

        /// <summary>
        /// Start the XCTest testing by sending the testing request to the device through TestManager/
        /// IDE Interface.
        /// </summary>
        /// <param name="testProcessId">
        /// The pid of the testing process (also known as the test runner application).
        /// </param>
        /// <param name="testBundle">
        /// Then <see cref="Kaponata.iOS.InstallationProxy.InstalledApp"/> which represents the test bundle.
        /// </param>
        /// <param name="protocolVersion">
        /// The version number of the DTX protocol to use. Earlier versions may support more iOS/XCTest
        /// versions at the cost of less features being supported.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which can be used to cancel the asynchronous operation.
        /// The default value is <see cref="CancellationToken.None"/>.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public virtual async Task InitiateControlSession(int testProcessId, Kaponata.iOS.InstallationProxy.InstalledApp testBundle, int protocolVersion, CancellationToken cancellationToken)
        {
            if (testBundle is null)
            {
                throw new ArgumentNullException(nameof(testBundle));
            }

            // Protocol versions below 29 take this pid-based overload; versions 29 and up use the
            // overload without a pid, and the two are mutually exclusive.
            if (protocolVersion >= 29)
            {
                throw new InstrumentsException($"You cannot call {nameof(this.InitiateControlSession)} using protocol version 29 or later");
            }

            this.XCTestManagerIDEInterfaceChannel = await this.testManagerClient.RequestChannel<XCTestManagerIDEInterfaceChannel>(1, "dtxproxy:XCTestManager_IDEInterface:XCTestManager_DaemonConnectionInterface", cancellationToken);

            if (this.XcuiTestControllerEventSink != null)
            {
                // The debug handler is attached before the session starts, so messages sent during
                // startup reach the sink.
                this.XCTestManagerIDEInterfaceChannel.DebugMessageReceived += this.XcuiTestControllerEventSink.DebugMessageReceived;
            }

            await this.XCTestManagerIDEInterfaceChannel.InitiateControlSession(testProcessId, protocolVersion, cancellationToken).ConfigureAwait(false);

            // Crash report collection runs only on iOS 14 and later.
            if (this.testManagerClient.iOSVersion.Major > 13)
            {
                await this.XCTestManagerIDEInterfaceChannel.CollectNewCrashReports(new string[] { @"/var/mobile/Library/Logs/CrashReporter/" }, new string[] { @"XCTRunner", testBundle.BundleExecutable, "xctest" }, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Start the XCTest testing by sending the testing request to the device through TestManager/
        /// IDE Interface.
        /// </summary>
        /// <param name="testBundle">
        /// Then <see cref="Kaponata.iOS.InstallationProxy.InstalledApp"/> which represents the test bundle.
        /// </param>
        /// <param name="protocolVersion">
        /// The version number of the DTX protocol to use. Earlier versions may support more iOS/XCTest
        /// versions at the cost of less features being supported.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which can be used to cancel the asynchronous operation.
        /// The default value is <see cref="CancellationToken.None"/>.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public virtual async Task InitiateControlSession(Kaponata.iOS.InstallationProxy.InstalledApp testBundle, int protocolVersion, CancellationToken cancellationToken)
        {
            if (testBundle is null)
            {
                throw new ArgumentNullException(nameof(testBundle));
            }

            // Versions 28 and below must use the pid-based overload.
            if (protocolVersion < 29)
            {
                throw new InstrumentsException($"You cannot call {nameof(this.InitiateControlSession)} using protocol version 28 or earlier");
            }

            this.XCTestManagerIDEInterfaceChannel = await this.testManagerClient.RequestChannel<XCTestManagerIDEInterfaceChannel>(1, "dtxproxy:XCTestManager_IDEInterface:XCTestManager_DaemonConnectionInterface", cancellationToken);

            // Three handshake forms are tried in order: capabilities, then protocol version alone,
            // then a null first argument with the version. Only InstrumentsException moves on to
            // the next form, and a failure of the last form propagates.
            if (this.testManagerClient.XcodeVersion.Major >= 12)
            {
                bool didInitiateControlSession = false;

                try
                {
                    await this.XCTestManagerIDEInterfaceChannel.InitiateControlSession(new XCTCapabilities(), cancellationToken).ConfigureAwait(false);
                    didInitiateControlSession = true;
                }
                catch (InstrumentsException)
                {
                }

                if (!didInitiateControlSession)
                {
                    try
                    {
                        await this.XCTestManagerIDEInterfaceChannel.InitiateControlSession(protocolVersion, cancellationToken).ConfigureAwait(false);
                        didInitiateControlSession = true;
                    }
                    catch (InstrumentsException)
                    {
                    }
                }

                if (!didInitiateControlSession)
                {
                    await this.XCTestManagerIDEInterfaceChannel.InitiateControlSession(null, protocolVersion, cancellationToken).ConfigureAwait(false);
                }
            }
            else
            {
                await this.XCTestManagerIDEInterfaceChannel.InitiateControlSession(protocolVersion, cancellationToken).ConfigureAwait(false);
            }

            string[] processNames;

            // From protocol version 36 on, crash reports are also gathered for system processes
            // and the test bundle executable.
            if (protocolVersion >= 36)
            {
                processNames = new string[] { "SpringBoard", "backboardd", "xctest", testBundle.BundleExecutable! };
            }
            else
            {
                processNames = new string[] { "xctest" };
            }

            if (this.testManagerClient.iOSVersion.Major > 13)
            {
                await this.XCTestManagerIDEInterfaceChannel.CollectNewCrashReports(new string[] { @"/var/mobile/Library/Logs/CrashReporter/" }, processNames, cancellationToken).ConfigureAwait(false);

                // With Xcode 12 or later the same collection request is sent a second time.
                if (this.testManagerClient.XcodeVersion.Major >= 12)
                {
                    await this.XCTestManagerIDEInterfaceChannel.CollectNewCrashReports(new string[] { @"/var/mobile/Library/Logs/CrashReporter/" }, processNames, cancellationToken).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Authorizes the test session on the iOS device.
        /// </summary>
        /// <param name="testProcessId">
        /// The pid of the test runner process which runs the XCTest cases, also known as the test runner application.
        /// </param>
        /// <param name="testBundle">
        /// Then <see cref="Kaponata.iOS.InstallationProxy.InstalledApp"/> which represents the test runner bundle/xcrunner.
        /// </param>
        /// <param name="protocolVersion">
        /// The version number of the DTX protocol to use. Earlier versions may support more iOS/XCTest
        /// versions at the cost of less features being supported.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which can be used to cancel the asynchronous operation.
        /// The default value is <see cref="CancellationToken.None"/>.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public virtual async Task AuthorizeTestSession(int testProcessId, Kaponata.iOS.InstallationProxy.InstalledApp testBundle, int protocolVersion, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(testBundle);

            // Version 28 and below must use the pid-based InitiateControlSession instead.
            if (protocolVersion < 29)
            {
                throw new InstrumentsException($"You cannot call {nameof(this.AuthorizeTestSession)} using protocol version 28 or earlier");
            }

            if (this.testManagerClient.iOSVersion.Major > 13)
            {
                // The channel comes from InitiateControlSession; if that method has not run, this
                // line throws a NullReferenceException.
                await this.XCTestManagerIDEInterfaceChannel!.AuthorizeTestSession(testProcessId, cancellationToken).ConfigureAwait(false);

                if (this.testManagerClient.XcodeVersion.Major < 12)
                {
                    await this.XCTestManagerIDEInterfaceChannel.CollectNewCrashReports(new string[] { @"/var/mobile/Library/Logs/CrashReporter/" }, new string[] { @"SpringBoard", "xctest", testBundle.BundleExecutable!, "backboardd" }, cancellationToken).ConfigureAwait(false);
                }
            }
            else
            {
                // On iOS 13 and below, authorization is done by starting a pid-based control
                // session.
                await this.XCTestManagerIDEInterfaceChannel!.InitiateControlSession(testProcessId, protocolVersion, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="XcuiTestController"/> and
        /// optionally releases the managed resources.
        /// </summary>
        public virtual void Dispose()
        {
            // Disposing the controller also disposes the TestManagerClient passed to the
            // constructor.
            this.testManagerClient.Dispose();
        }
    }
}
