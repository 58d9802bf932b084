// Stand-in for the activity manager's instrumentation of an Android device: `am instrument` of an
// installed test package for an installed target app starts a StandInTestServer for its target
// app, reachable on the device ports the instrumentation arguments name (test_server_port,
// recorder_port); `am force-stop` stops it. Device-side TCP ports without a running server are
// this computer's loopback ports.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Dalrilor.Stubs.AndroidDevice
{
    /// <summary>
    /// The instrumentation part of the <see cref="StandInDevice"/>.
    /// </summary>
    public sealed partial class StandInDevice
    {
        private readonly ConcurrentDictionary<int, int> devicePorts = new ConcurrentDictionary<int, int>();

        /// <summary>
        /// Gets the test servers that run on the device, by the package of the app they test.
        /// </summary>
        public ConcurrentDictionary<string, StandInTestServer> TestServers { get; } = new ConcurrentDictionary<string, StandInTestServer>();

        private int LoopbackPort(int devicePort)
        {
            return this.devicePorts.TryGetValue(devicePort, out int port) ? port : devicePort;
        }

        private string ActivityManager(List<string> args)
        {
            string verb = args.Count > 1 ? args[1] : string.Empty;

            if (verb == "force-stop" && args.Count > 2 && this.TestServers.TryRemove(args[2], out StandInTestServer stopped))
            {
                stopped.Dispose();
            }

            if (verb != "instrument")
            {
                return string.Empty;
            }

            string agent = this.StartAgent(args[args.Count - 1]);

            if (agent != null)
            {
                return agent;
            }

            var extras = new Dictionary<string, string>();

            for (int i = 2; i + 2 < args.Count; i++)
            {
                if (args[i] == "-e")
                {
                    extras[args[i + 1]] = args[i + 2];
                    i += 2;
                }
            }

            string component = args[args.Count - 1];

            if (!extras.TryGetValue("target_package", out string target) || !this.Packages.ContainsKey(target) || !this.Packages.ContainsKey(component.Split('/')[0]))
            {
                return $"INSTRUMENTATION_STATUS: Error=Unable to find instrumentation info for: ComponentInfo{{{component}}}\nINSTRUMENTATION_FAILED: {component}\n";
            }

            var server = new StandInTestServer(target);
            this.TestServers.AddOrUpdate(target, server, (key, old) => { old.Dispose(); return server; });
            server.Killed += (sender, e) => this.TestServers.TryRemove(new KeyValuePair<string, StandInTestServer>(target, server));
            this.OpenWebView(target);
            this.focused = target;

            if (extras.TryGetValue("test_server_port", out string port))
            {
                this.devicePorts[int.Parse(port, CultureInfo.InvariantCulture)] = server.Port;
            }

            if (extras.TryGetValue("recorder_port", out string recorderPort))
            {
                this.devicePorts[int.Parse(recorderPort, CultureInfo.InvariantCulture)] = server.RecorderPort;
            }

            return $"INSTRUMENTATION_STATUS: test_server={target}\n";
        }
    }
}
