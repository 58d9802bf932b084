// Stand-in for an iOS device: testmanagerd, which lockdown starts under both testmanagerd service
// names. It speaks DTX (Dtx.cs) with the IDE's two connections. On the control session the IDE
// gives its capabilities, asks for crash reports and authorizes the test runner's process. On the
// test session, initiated with its identifier, the test runner instruments launched with that
// identifier opens its proxied channel to the IDE and asks it for its test configuration. When the
// IDE starts the test plan of an authorized runner whose configuration names a test bundle the
// runner holds, the runner's XCUITest run starts the device agent and reports the plan, UI testing
// and its test suite as begun.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace iOSDevice
{
    /// <summary>
    /// A test runner app launched through instruments, as testmanagerd sees it.
    /// </summary>
    internal sealed class TestRunner
    {
        private readonly TaskCompletionSource<bool> launched = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        public int Pid { get; private set; }

        public InstalledApp App { get; private set; }

        public bool Authorized { get; set; }

        public Dictionary<string, object> Configuration { get; set; }

        public Task Launched => this.launched.Task;

        public void Launch(int pid, InstalledApp app)
        {
            this.Pid = pid;
            this.App = app;
            this.launched.TrySetResult(true);
        }
    }

    /// <summary>
    /// Serves one testmanagerd connection.
    /// </summary>
    internal sealed class TestManager : DtxConnection
    {
        /// <summary>
        /// The service names lockdown starts testmanagerd under.
        /// </summary>
        public static readonly string[] ServiceNames = { "com.apple.testmanagerd.lockdown", "com.apple.testmanagerd.lockdown.secure" };

        private const string DaemonInterface = "dtxproxy:XCTestManager_IDEInterface:XCTestManager_DaemonConnectionInterface";

        // The channel the runner opens to the IDE; the IDE's messages on it come with the code negated.
        private const int RunnerChannel = 1;

        private static readonly Dictionary<string, object> Capabilities = new Dictionary<string, object>
        {
            ["capabilities-dictionary"] = new Dictionary<string, object> { ["test timeout capability"] = 1, ["skipped test capability"] = 1, ["XCTIssue capability"] = 1 },
        };

        private readonly DeviceStandIn standIn;
        private readonly Dictionary<int, string> channels = new Dictionary<int, string>();
        private TestRunner runner;

        private TestManager(DeviceStandIn standIn, Stream stream)
            : base(stream)
        {
            this.standIn = standIn;
        }

        /// <summary>
        /// Publishes the daemon's capabilities, then answers the IDE's messages until the connection closes.
        /// </summary>
        public static async Task Serve(DeviceStandIn standIn, Stream stream, CancellationToken cancellationToken)
        {
            await new TestManager(standIn, stream).Run(new Dictionary<string, object> { ["com.apple.private.DTXConnection"] = 1 }, cancellationToken).ConfigureAwait(false);
        }

        protected override async Task Handle(Message message, CancellationToken cancellationToken)
        {
            if (message.Channel > 0 && this.channels.GetValueOrDefault(message.Channel) != DaemonInterface)
            {
                throw new NotSupportedException($"No channel {message.Channel} to the daemon is open.");
            }

            object result = null;
            switch (message.Selector)
            {
                case "_notifyOfPublishedCapabilities:":
                    break;
                case "_requestChannelWithCode:identifier:":
                    this.channels[Convert.ToInt32(message.Arguments[0])] = (string)message.Arguments[1];
                    break;
                case "_IDE_initiateControlSessionWithCapabilities:":
                    result = Capabilities;
                    break;
                case "_IDE_initiateSessionWithIdentifier:capabilities:":
                    this.runner = this.standIn.TestRunners.GetOrAdd((string)message.Arguments[0], _ => new TestRunner());
                    result = Capabilities;
                    break;
                case "_IDE_collectNewCrashReportsInDirectories:matchingProcessNames:":
                    // The stand-in's processes leave no crash reports.
                    break;
                case "_IDE_authorizeTestSessionWithProcessID:":
                    int pid = Convert.ToInt32(message.Arguments[0]);
                    this.standIn.TestRunners.Values.Single(r => r.Pid == pid).Authorized = true;
                    result = true;
                    break;
                case "_IDE_startExecutingTestPlanWithProtocolVersion:" when message.Channel == -RunnerChannel:
                    this.EnsureCanStart();
                    break;
                default:
                    throw new NotSupportedException($"The testmanagerd stand-in does not serve {message.Selector} on channel {message.Channel}.");
            }

            await this.Reply(message, result, cancellationToken).ConfigureAwait(false);

            if (message.Selector == "_IDE_initiateSessionWithIdentifier:capabilities:")
            {
                _ = this.ConnectRunner(cancellationToken);
            }
            else if (message.Selector == "_IDE_startExecutingTestPlanWithProtocolVersion:")
            {
                // The runner's test runs the device agent, which serves until the runner is killed.
                this.standIn.StartDeviceAgent();
                string suite = (string)this.runner.Configuration["productModuleName"] + ".xctest";
                await this.Post(RunnerChannel, "_XCT_didBeginExecutingTestPlan", cancellationToken).ConfigureAwait(false);
                await this.Post(RunnerChannel, "_XCT_didBeginInitializingForUITesting", cancellationToken).ConfigureAwait(false);
                await this.Post(RunnerChannel, "_XCT_testSuite:didStartAt:", cancellationToken, suite, DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss K")).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Once the session's runner is launched, opens its channel to the IDE and reads its test configuration.
        /// </summary>
        private async Task ConnectRunner(CancellationToken cancellationToken)
        {
            await this.runner.Launched.ConfigureAwait(false);
            await this.Invoke(0, "_requestChannelWithCode:identifier:", true, cancellationToken, RunnerChannel, "dtxproxy:XCTestDriverInterface:XCTestManager_IDEInterface").ConfigureAwait(false);
            this.runner.Configuration = (Dictionary<string, object>)await this.Invoke(RunnerChannel, "_XCT_testRunnerReadyWithCapabilities:", true, cancellationToken, Capabilities).ConfigureAwait(false);
        }

        /// <summary>
        /// A test plan starts only for an authorized runner that holds the test bundle its configuration names.
        /// </summary>
        private void EnsureCanStart()
        {
            if (this.runner?.Configuration == null || !this.runner.Authorized)
            {
                throw new InvalidOperationException("No authorized test runner is ready in this session.");
            }

            string bundle = (string)this.runner.Configuration["testBundleURL"];
            string prefix = "file://" + this.runner.App.Info["Path"] + "/";
            if (!bundle.StartsWith(prefix, StringComparison.Ordinal) || !this.runner.App.Files.Keys.Any(f => f.StartsWith(bundle.Substring(prefix.Length).TrimEnd('/') + "/", StringComparison.Ordinal)))
            {
                throw new InvalidOperationException($"The runner holds no test bundle at {bundle}.");
            }
        }
    }
}
