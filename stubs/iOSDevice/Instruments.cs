// Stand-in for an iOS device: the instruments remote server lockdown starts. It speaks DTX
// (Dtx.cs) and serves the control channel (published capabilities, channel requests), the
// application listing channel, the device info channel (running processes), the activity trace
// tap channel (its configuration; the stand-in's processes log no faults) and the process control
// channel (launch, pid lookup, resume, kill). A launched app opens the in-app test server; an app
// launched with an XCTest session identifier is a test runner, which connects to testmanagerd.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace iOSDevice
{
    /// <summary>
    /// Serves one instruments connection.
    /// </summary>
    internal sealed class Instruments : DtxConnection
    {
        /// <summary>
        /// The service names lockdown starts the instruments server under.
        /// </summary>
        public static readonly string[] ServiceNames = { "com.apple.instruments.remoteserver", "com.apple.instruments.remoteserver.DVTSecureSocketProxy" };

        private static int nextPid = 1000;

        private readonly DeviceStandIn standIn;
        private readonly Dictionary<int, string> channels = new Dictionary<int, string>();

        private Instruments(DeviceStandIn standIn, Stream stream)
            : base(stream)
        {
            this.standIn = standIn;
        }

        /// <summary>
        /// Publishes the server's capabilities, then answers the client's messages until the connection closes.
        /// </summary>
        public static async Task Serve(DeviceStandIn standIn, Stream stream, CancellationToken cancellationToken)
        {
            var capabilities = new Dictionary<string, object> { ["com.apple.private.DTXConnection"] = 1, ["com.apple.private.DTXBlockCompression"] = 2 };
            await new Instruments(standIn, stream).Run(capabilities, cancellationToken).ConfigureAwait(false);
        }

        protected override async Task Handle(Message message, CancellationToken cancellationToken)
        {
            object result = null;
            switch (message.Selector)
            {
                case "_notifyOfPublishedCapabilities:":
                case "setMaxConnectionEnqueue:":
                case "resumePid:":
                case "startObservingPid:":
                    break;
                case "_requestChannelWithCode:identifier:":
                    this.channels[Convert.ToInt32(message.Arguments[0])] = (string)message.Arguments[1];
                    break;
                case "_channelCanceled:":
                    this.channels.Remove(Convert.ToInt32(message.Arguments[0]));
                    break;
                case "_unregisterChannel:":
                    break;
                case "installedApplicationsMatching:registerUpdateToken:":
                    lock (this.standIn.State)
                    {
                        result = this.standIn.State.Apps.Values.Select(a => (object)new Dictionary<string, object>
                        {
                            ["CFBundleIdentifier"] = a.BundleId,
                            ["BundlePath"] = $"/private/var/containers/Bundle/Application/{a.BundleName ?? a.BundleId}.app",
                            ["DisplayName"] = a.BundleName ?? a.BundleId,
                            ["Type"] = "User",
                        }).ToList();
                    }

                    break;
                case "launchSuspendedProcessWithDevicePath:bundleIdentifier:environment:arguments:options:":
                    string bundleId = (string)message.Arguments[1];
                    InstalledApp app;
                    lock (this.standIn.State)
                    {
                        if (!this.standIn.State.Apps.TryGetValue(bundleId, out app))
                        {
                            throw new InvalidOperationException($"No app {bundleId} is installed.");
                        }
                    }

                    int pid = Interlocked.Increment(ref nextPid);
                    this.standIn.Processes[pid] = app;
                    this.standIn.State.Log(bundleId, "Launched by instruments");
                    if (message.Arguments[2] is Dictionary<string, object> environment && environment.TryGetValue("XCTestSessionIdentifier", out object session))
                    {
                        // A test runner: it reports to the test session of its identifier through testmanagerd.
                        this.standIn.TestRunners.GetOrAdd((string)session, _ => new TestRunner()).Launch(pid, app);
                    }
                    else
                    {
                        this.standIn.StartTestServer();
                    }

                    result = pid;
                    break;
                case "processIdentifierForBundleIdentifier:":
                    result = this.standIn.Processes.Where(p => p.Value.BundleId == (string)message.Arguments[0]).Select(p => p.Key).FirstOrDefault();
                    break;
                case "runningProcesses":
                    result = this.standIn.Processes.Select(p => (object)new Dictionary<string, object>
                    {
                        ["pid"] = p.Key,
                        ["name"] = p.Value.Info["CFBundleExecutable"].ToString(),
                        ["realAppName"] = p.Value.Info["Path"].ToString(),
                        ["isApplication"] = true,
                    }).ToList();
                    break;
                case "killPid:":
                    this.standIn.Processes.TryRemove(Convert.ToInt32(message.Arguments[0]), out _);
                    this.standIn.State.Log("instruments", $"Killed {message.Arguments[0]}");
                    break;
                case "setConfig:":
                case "start":
                    if (this.channels.GetValueOrDefault(message.Channel) != "com.apple.instruments.server.services.activitytracetap")
                    {
                        throw new NotSupportedException($"The instruments stand-in does not serve {message.Selector} on channel {message.Channel}.");
                    }

                    break;
                default:
                    throw new NotSupportedException($"The instruments stand-in does not serve {message.Selector} on channel {message.Channel}.");
            }

            await this.Reply(message, result, cancellationToken).ConfigureAwait(false);
        }
    }
}
