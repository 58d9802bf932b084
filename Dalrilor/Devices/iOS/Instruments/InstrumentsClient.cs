using Dalrilor.Devices.iOS.Managed;
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Dalrilor.iOS.Instruments.Channels;
using Dalrilor.iOS.Instruments.Channels.ApplicationListing;
using Dalrilor.iOS.Instruments.Channels.DeviceInfo;
using Dalrilor.iOS.Instruments.Dtx;

namespace Dalrilor.Devices.iOS.Instruments
{
    /// <summary>
    /// Communicates with an iOS device through the DTX Distributed Test eXecution protocol.
    /// </summary>
    public class InstrumentsClient : IDisposable
    {
        /// <summary>
        /// The name of the service to connect to over an insecure TLS connection.
        /// </summary>
        public const string ServiceName = "com.apple.instruments.remoteserver";

        /// <summary>
        /// The name of the service to connect to over a secure TLS connection.
        /// </summary>
        public const string SecureServiceName = "com.apple.instruments.remoteserver.DVTSecureSocketProxy";

        /// <summary>
        /// Owned by the client: Dispose always disposes it.
        /// </summary>
        private readonly Stream stream;
        private readonly CancellationTokenSource runLoopCancellationTokenSource = new CancellationTokenSource();

        private ControlChannel controlChannel;
        private ApplicationListingChannel applicationListingChannel;
        private ProcessControlChannel processControlChannel;
        private AssetsChannel assetsChannel;

        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentsClient"/> class.
        /// </summary>
        /// <param name="stream">
        /// A <see cref="Stream"/> which is connected to the instruments service on
        /// the device.
        /// </param>
        /// <param name="iosVersion">
        /// The version of iOS which is running on the device.
        /// </param>
        public InstrumentsClient(Stream stream, AppleVersion iosVersion)
            : this(stream, iosVersion, AppleVersion.Xcode12_0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentsClient"/> class.
        /// </summary>
        /// <param name="stream">
        /// A <see cref="Stream"/> which is connected to the instruments service on
        /// the device.
        /// </param>
        /// <param name="iosVersion">
        /// The version of iOS which is running on the device.
        /// </param>
        /// <param name="xcodeVersion">The version of Xcode which is used to connect to the device.</param>
        public InstrumentsClient(Stream stream, AppleVersion iosVersion, AppleVersion xcodeVersion)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            this.stream = stream;
            // Used in Create to choose the secure service on iOS 13.6 and later.
            this.iOSVersion = iosVersion ?? throw new ArgumentNullException(nameof(iosVersion));
            this.XcodeVersion = xcodeVersion ?? throw new ArgumentException(nameof(xcodeVersion));
        }

        protected InstrumentsClient()
        {
        }

        public bool IsConnected { get; protected set; }

        /// <summary>
        /// Gets the version number of iOS.
        /// </summary>
        public AppleVersion iOSVersion { get; private set; }

        /// <summary>
        /// Gets the version of Xcode which is connecting to the device.
        /// </summary>
        public AppleVersion XcodeVersion { get; private set; }

        protected UIAutomationChannel UiAutomationChannel { get; set; }

        protected Dispatcher Dispatcher { get; set; }

        /// <summary>
        /// Creates an instance of the <see cref="InstrumentsClient"/> class from an existing muxer connection..
        /// </summary>
        /// <param name="muxer">The connection to the iOS muxer.</param>
        /// <param name="device">The device to which to connect.</param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which can be used to cancel the connection operation.
        /// </param>
        /// <returns>
        /// The instrument client which can be used to communicate with the device.
        /// </returns>
        public static async Task<InstrumentsClient> Create(IMuxerDeviceClient muxer, IMuxerDevice device, CancellationToken cancellationToken)
        {
            if (muxer == null)
            {
                throw new ArgumentNullException(nameof(muxer));
            }

            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            AppleVersion iosVersion;
            using (var lockdown = await Managed.LockdownClient.Connect(muxer, device, cancellationToken).ConfigureAwait(false))
            {
                await lockdown.StartSession(cancellationToken).ConfigureAwait(false);
                string version = await lockdown.GetBuildVersion(cancellationToken).ConfigureAwait(false);
                await lockdown.StopSession(cancellationToken).ConfigureAwait(false);

                iosVersion = AppleVersion.Parse(version);
            }

            // Devices at iOS 13.6 or later are reached through the secure proxy service; earlier
            // ones use the plain service name.
            var stream = await muxer.Connect(device, InstrumentsClient.ServiceName, InstrumentsClient.SecureServiceName, iosVersion >= AppleVersion.iOS13_6, cancellationToken).ConfigureAwait(false);
            return new InstrumentsClient(stream, iosVersion);
        }

        /// <summary>
        /// Connects to the instruments service on the device.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which can be used to cancel the connect operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public virtual async Task Connect(CancellationToken cancellationToken)
        {
            // The capability exchange and connection enqueue setting precede every channel
            // request; the channel numbers requested here are reused by Disconnect.
            this.Dispatcher = new Dispatcher(this.stream, this.iOSVersion, this.XcodeVersion);
            this.controlChannel = new ControlChannel(this.Dispatcher);
            await this.controlChannel.NotifyOfPublishedCapabilities(true, cancellationToken).ConfigureAwait(false);

            cancellationToken.ThrowIfCancellationRequested();

            await this.controlChannel.ReadNotifyOfPublishedCapabilitiesMessage(cancellationToken).ConfigureAwait(false);

            cancellationToken.ThrowIfCancellationRequested();

            await this.controlChannel.SetMaxConnectionEnqueue(cancellationToken).ConfigureAwait(false);

            cancellationToken.ThrowIfCancellationRequested();

            await this.controlChannel.RequestChannel(3, "com.apple.instruments.server.services.processcontrol", cancellationToken).ConfigureAwait(false);

            cancellationToken.ThrowIfCancellationRequested();

            this.processControlChannel = new ProcessControlChannel(this.Dispatcher, 3);

            cancellationToken.ThrowIfCancellationRequested();

            await this.controlChannel.RequestChannel(6, "com.apple.instruments.server.services.device.applictionListing", cancellationToken).ConfigureAwait(false);
            // Set before the first listing call because GetInstalledApplications checks it through
            // EnsureConnected.
            this.IsConnected = true;

            this.applicationListingChannel = new ApplicationListingChannel(this.Dispatcher, 6);
            await this.GetInstalledApplications(cancellationToken).ConfigureAwait(false);

            cancellationToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Disconnects the instrument client from the device.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which can be used to cancel the connect operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public virtual async Task Disconnect(CancellationToken cancellationToken)
        {
            // Channels are unregistered and cancelled with the same numbers, 3 and 6, that Connect
            // requested, before the control channel itself is closed.
            await this.controlChannel.UnregisterChannel("com.apple.instruments.server.services.processcontrol", cancellationToken).ConfigureAwait(false);
            await this.controlChannel.ChannelCancelled(3, cancellationToken).ConfigureAwait(false);

            await this.controlChannel.UnregisterChannel("com.apple.instruments.server.services.device.applictionListing", cancellationToken).ConfigureAwait(false);
            await this.controlChannel.ChannelCancelled(6, cancellationToken).ConfigureAwait(false);

            // Close the control channel
            await this.controlChannel.Cancel(cancellationToken).ConfigureAwait(false);

            this.IsConnected = false;
        }

        /// <summary>
        /// Gets a list of installed applications from the device, as well as information about those applications.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which can be used to cancel the asynchronous operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public virtual async Task<IEnumerable<App>> GetInstalledApplications(CancellationToken cancellationToken)
        {
            this.EnsureConnected();
            return await this.applicationListingChannel.InstalledApplications(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Starts the specified app on the device.
        /// </summary>
        /// <param name="app">
        /// The app to start.
        /// </param>
        /// <param name="arguments">
        /// The arguments to pass to the app.
        /// </param>
        /// <param name="forAutomation">
        /// <see langword="true"/> to start the app in preparation for automation; otherwise <see langword="false"/>.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which can be used to cancel the asynchronous operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which returns the pid of the app which has been launched.
        /// </returns>
        public virtual Task<int> StartApp(App app, IEnumerable<string> arguments, bool forAutomation, CancellationToken cancellationToken)
        {
            if (app == null)
            {
                throw new ArgumentNullException(nameof(app));
            }

            return this.StartApp(app.BundlePath, app.CFBundleIdentifier, arguments, forAutomation, cancellationToken);
        }

        /// <summary>
        /// Starts the specified app on the device.
        /// </summary>
        /// <param name="bundlePath">
        /// The path to the application to start.
        /// </param>
        /// <param name="bundleIdentifier">
        /// The identifier of the application to start.
        /// </param>
        /// <param name="arguments">
        /// The arguments to pass to the app.
        /// </param>
        /// <param name="forAutomation">
        /// <see langword="true"/> to start the app in preparation for automation; otherwise <see langword="false"/>.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which can be used to cancel the asynchronous operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which returns the pid of the app which has been launched.
        /// </returns>
        public virtual async Task<int> StartApp(string bundlePath, string bundleIdentifier, IEnumerable<string> arguments, bool forAutomation, CancellationToken cancellationToken)
        {
            this.EnsureConnected();

            if (forAutomation)
            {
                // For automation the UI automation channel and asset server must exist before
                // launch, so the process starts suspended and is resumed only afterwards.
                await this.EnsureUiAutomationChannelOpen(cancellationToken).ConfigureAwait(false);

                // Channel 10 is requested again on every automation launch, replacing any earlier
                // AssetsChannel.
                await this.controlChannel.RequestChannel(10, "com.apple.instruments.server.services.assets", cancellationToken).ConfigureAwait(false);
                assetsChannel = new AssetsChannel(this.Dispatcher, 10);
                await assetsChannel.StartServerForApplication(bundlePath, cancellationToken).ConfigureAwait(false);
            }

            int pid = await this.processControlChannel.LaunchSuspendedProcess(bundlePath, bundleIdentifier, arguments, forAutomation, cancellationToken).ConfigureAwait(false);

            if (forAutomation)
            {
                await this.processControlChannel.ResumePid(pid, cancellationToken).ConfigureAwait(false);
            }

            return pid;
        }

        /// <summary>
        /// Kills the app with the <paramref name="pid"/> on the device.
        /// </summary>
        /// <param name="pid">
        /// The pid of the app to kill.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which can be used to cancel the asynchronous operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public virtual Task KillApp(int pid, CancellationToken cancellationToken)
        {
            this.EnsureConnected();
            return this.processControlChannel.KillPid(pid, cancellationToken);
        }

        public async Task<IEnumerable<Process>> GetRunningProcesses(CancellationToken cancellationToken)
        {
            this.EnsureConnected();

            // Channel 2 is opened per call and closed before returning, so process lists do not
            // keep a channel registered.
            await this.controlChannel.RequestChannel(2, "com.apple.instruments.server.services.deviceinfo", cancellationToken).ConfigureAwait(false);
            var deviceInfoChannel = new DeviceInfoChannel(this.Dispatcher, 2);
            var runningProcesses = await deviceInfoChannel.GetRunningProcesses(cancellationToken).ConfigureAwait(false);

            // Each entry is expected to be a dictionary; any other shape throws an invalid cast.
            var processes = runningProcesses.Select(o => new Process((Dictionary<string, object>)o)).ToArray();

            await this.controlChannel.UnregisterChannel("com.apple.instruments.server.services.deviceinfo", cancellationToken).ConfigureAwait(false);
            await this.controlChannel.ChannelCancelled(2, cancellationToken).ConfigureAwait(false);

            return processes;
        }

        public async Task<int> GetProcessIdentifierForBundleIdentifier(string bundleIdentifier, CancellationToken cancellationToken)
        {
            this.EnsureConnected();

            return await this.processControlChannel.GetProcessIdentifierForBundleIdentifier(bundleIdentifier, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Runs the specified UI Automation script.
        /// </summary>
        /// <param name="bundleIdentifier">
        /// The bundle identifier of the application which should be run.
        /// </param>
        /// <param name="pid">
        /// The pid of the application, as returned by the <see cref="StartApp(string, string, IEnumerable{string}, bool, CancellationToken)"/> method.
        /// </param>
        /// <param name="script">
        /// The script which should be sent to the UI Automation Agent. If <see langword="null"/>, the
        /// UI Automation agent will simply wait for scripts to be delivered.
        /// </param>
        /// <param name="messageSink">
        /// An action which processes the messages which the UI Automation Agent outputs.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> which can be used to cancel the asynchronous operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public async Task RunAutomationScript(string bundleIdentifier, int pid, string script, Action<UIAutomationMessage> messageSink, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(bundleIdentifier))
            {
                throw new ArgumentNullException(nameof(bundleIdentifier));
            }

            // The identifier is restricted to letters, digits, dots and hyphens before it is sent
            // to the agent.
            EnsureValidBundleIdentifier(bundleIdentifier);
            this.EnsureConnected();

            // Open the UIAutomation channel
            await EnsureUiAutomationChannelOpen(cancellationToken).ConfigureAwait(false);
            await UiAutomationChannel.StartAgent(bundleIdentifier, pid, cancellationToken).ConfigureAwait(false);
            // Each stage waits for the status the device reports before the next one; the error
            // messages are passed along but not thrown by these helpers.
            await this.WaitForStatus(channel => channel.AgentStatus == UIAutomationAgentStatus.Running, "The UI Automation Agent failed to start on the device").ConfigureAwait(false);

            await UiAutomationChannel.StartScript(bundleIdentifier, script, cancellationToken).ConfigureAwait(false);
            await this.WaitForStatus(channel => channel.ScriptStatus == UIAutomationScriptStatus.Running, "The UI Automation Script failed to start on the device.").ConfigureAwait(false);
            // Script output is forwarded to messageSink until the script reports Stopped, then
            // again until the agent reports it is no longer running.
            await this.ProcessMessages(channel => channel.ScriptStatus == UIAutomationScriptStatus.Stopped, messageSink, "The UI Automation Script failed to stop on the device.").ConfigureAwait(false);

            await UiAutomationChannel.StopScript(cancellationToken).ConfigureAwait(false);
            await this.ProcessMessages(channel => channel.AgentStatus == UIAutomationAgentStatus.NotRunning, messageSink, "The UI Automation Agent failed to stop on the device.").ConfigureAwait(false);
        }

        public virtual void Dispose()
        {
            this.stream.Dispose();
        }

        protected async Task EnsureUiAutomationChannelOpen(CancellationToken cancellationToken)
        {
            // Opened lazily on channel 9 and reused, so StartApp and RunAutomationScript share one
            // UI automation channel.
            if (this.UiAutomationChannel == null)
            {
                await this.controlChannel.RequestChannel(9, "com.apple.instruments.UIAutomation", cancellationToken).ConfigureAwait(false);
                this.UiAutomationChannel = new UIAutomationChannel(this.Dispatcher, 9);
            }
        }

        /// <summary>
        /// Ensures that this <see cref="InstrumentsClient"/> is connected to the device.
        /// </summary>
        protected void EnsureConnected()
        {
            if (!this.IsConnected)
            {
                throw new InvalidOperationException("The instruments client is not connected to a device. Call Connect first.");
            }
        }

        /// <summary>
        /// Ensures that a bundle identifier conforms.
        /// </summary>
        /// <param name="bundleIdentifier">The bundle identifier.</param>
        private static void EnsureValidBundleIdentifier(string bundleIdentifier)
        {
            if (bundleIdentifier.Any(c => !(char.IsLetterOrDigit(c) || c == '.' || c == '-')))
            {
                throw new ArgumentOutOfRangeException(nameof(bundleIdentifier), $"'{bundleIdentifier}' is not a valid bundle identifier. A bundle identifier must only contain letters, digits, dots or hyphens");
            }
        }

        private async Task ProcessMessages(Func<UIAutomationChannel, bool> untilStatusReached, Action<UIAutomationMessage> messageSink, string errorMessage)
        {
            if (untilStatusReached == null)
            {
                throw new ArgumentNullException(nameof(untilStatusReached));
            }

            // Stops on the target status or when the dispatcher returns null;
            // CancellationToken.None means the loop cannot be cancelled from here.
            while (!untilStatusReached(this.UiAutomationChannel))
            {
                var receivedMessage = await Dispatcher.ReadMessage((uint)UiAutomationChannel.ChannelIndex, CancellationToken.None).ConfigureAwait(false);

                if (receivedMessage == null)
                {
                    break;
                }

                // Requests from the device update channel status; results are output messages for
                // the sink; other types are ignored.
                if ((receivedMessage.MessageType == DtxMessageType.InvokeMethodRequest))
                {
                    this.UiAutomationChannel.HandleMethodInvokeRequest(this, MethodInvokeRequestReceivedEventArgs.FromMessage(receivedMessage));
                }
                else if (receivedMessage.MessageType == DtxMessageType.InvokeMethodResult)
                {
                    var deviceMessage = UIAutomationMessage.FromMessage(receivedMessage);
                    messageSink?.Invoke(deviceMessage);
                }
            }
        }

        private async Task WaitForStatus(Func<UIAutomationChannel, bool> desiredStatus, string errorMessage)
        {
            // Each request read may change the channel status; the loop has no timeout.
            while (!desiredStatus(this.UiAutomationChannel))
            {
                await this.UiAutomationChannel.ReadMethodInvokeRequest().ConfigureAwait(false);
            }
        }
    }
}
