using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Devices.iOS.Instruments
{
    /// <summary>
    /// The UI automation service of instruments: starts the automation agent in an app, runs a
    /// script in it, and follows the status the device reports back on this channel.
    /// </summary>
    public class UIAutomationChannel : Channel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UIAutomationChannel"/> class.
        /// </summary>
        public UIAutomationChannel(IDispatcher dispatcher, int channelIndex)
            : base(dispatcher, channelIndex)
        {
        }

        /// <summary>
        /// Gets the status of the automation agent, as last reported by the device.
        /// </summary>
        public UIAutomationAgentStatus AgentStatus { get; private set; }

        /// <summary>
        /// Gets the status of the automation script, as last reported by the device.
        /// </summary>
        public UIAutomationScriptStatus ScriptStatus { get; private set; }

        /// <summary>
        /// Starts the automation agent in the app <paramref name="bundleIdentifier"/>, process <paramref name="pid"/>.
        /// </summary>
        public Task StartAgent(string bundleIdentifier, int pid, CancellationToken cancellationToken)
        {
            return this.InvokeMethod("startAgentForAppWithPID:bundleIdentifier:", cancellationToken, pid, bundleIdentifier);
        }

        /// <summary>
        /// Runs <paramref name="script"/> in the automation agent of the app.
        /// </summary>
        public Task StartScript(string bundleIdentifier, string script, CancellationToken cancellationToken)
        {
            return this.InvokeMethod("startScript:forAppWithBundleIdentifier:", cancellationToken, script, bundleIdentifier);
        }

        /// <summary>
        /// Stops the running script.
        /// </summary>
        public Task StopScript(CancellationToken cancellationToken)
        {
            return this.InvokeMethod("stopScript", cancellationToken);
        }

        /// <summary>
        /// Reads the next request the device sends on this channel, and applies it.
        /// </summary>
        public async Task ReadMethodInvokeRequest()
        {
            var request = await this.Dispatcher.ReadMethodInvokeRequest(CancellationToken.None, (uint)this.ChannelIndex, null).ConfigureAwait(false);
            if (request == null)
            {
                throw new InstrumentsException("The server unexpectedly closed the connection");
            }

            this.HandleMethodInvokeRequest(this, request);
        }

        /// <summary>
        /// Applies the status changes the device reports.
        /// </summary>
        public override void HandleMethodInvokeRequest(object sender, MethodInvokeRequestReceivedEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            switch (e.Name)
            {
                case "agentStatusChanged:":
                    this.AgentStatus = (UIAutomationAgentStatus)Convert.ToInt32(e.Arguments[0]);
                    e.Handled = true;
                    break;

                case "scriptStatusChanged:":
                    this.ScriptStatus = (UIAutomationScriptStatus)Convert.ToInt32(e.Arguments[0]);
                    e.Handled = true;
                    break;
            }
        }
    }
}
