// Stand-in for the on-device agent's instrumentation on an Android device: `am instrument` of the
// agent's test package starts a StandInDeviceAgent on the device port 6790, once the agent and
// its test package are installed.
using System;

namespace Dalrilor.Stubs.AndroidDevice
{
    /// <summary>
    /// The on-device agent part of the <see cref="StandInDevice"/>.
    /// </summary>
    public sealed partial class StandInDevice
    {
        /// <summary>
        /// The package of the on-device agent; its instrumentation package adds <c>.test</c>.
        /// </summary>
        public const string AgentPackage = "io.appium.uiautomator2.server";

        /// <summary>
        /// The device port the agent listens on.
        /// </summary>
        public const int AgentPort = 6790;

        /// <summary>
        /// Gets the running on-device agent, or <c>null</c>.
        /// </summary>
        public StandInDeviceAgent Agent { get; private set; }

        /// <summary>
        /// Starts the on-device agent when the instrumented component is the agent's.
        /// </summary>
        /// <param name="component">The instrumentation component, <c>package/runner</c>.</param>
        /// <returns>What <c>am instrument</c> prints, or <c>null</c> for another component.</returns>
        private string StartAgent(string component)
        {
            if (!component.StartsWith(AgentPackage + ".test/", StringComparison.Ordinal))
            {
                return null;
            }

            if (!this.Packages.ContainsKey(AgentPackage) || !this.Packages.ContainsKey(AgentPackage + ".test"))
            {
                return $"INSTRUMENTATION_STATUS: Error=Unable to find instrumentation info for: ComponentInfo{{{component}}}\nINSTRUMENTATION_FAILED: {component}\n";
            }

            this.Agent?.Dispose();
            this.Agent = new StandInDeviceAgent(this.Width, this.Height);
            this.devicePorts[AgentPort] = this.Agent.Port;
            return $"INSTRUMENTATION_STATUS: agent={AgentPort}\n";
        }
    }
}
