using Dalrilor.Common.Android;
using Dalrilor.Primitives;
using Dalrilor.Runtime;
using Jp.Co.Welbelia.Stf.Proto;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Devices.Android.OpenStf
{
    /// <summary>
    /// Sends keyboard input through the STF agent (the socket <c>@stfagent</c>), which runs as an
    /// <c>app_process</c> from the STF package.
    /// </summary>
    internal class StfAgentClient : StfConnection, IKeyboardAgentClient
    {
        private CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// Initializes a new instance of the <see cref="StfAgentClient"/> class.
        /// </summary>
        /// <param name="device">
        /// The device on which the agent runs.
        /// </param>
        /// <param name="deviceProvider">
        /// The provider of the device.
        /// </param>
        public StfAgentClient(IDevice device, IDeviceProvider deviceProvider)
            : base(device, deviceProvider)
        {
        }

        /// <summary>
        /// Starts the agent from the installed STF package and connects to it. The agent runs
        /// until this client is disposed.
        /// </summary>
        /// <param name="cancellationToken">
        /// A cancellation token.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public async Task Start(CancellationToken cancellationToken)
        {
            this.EnsureNotDisposed();

            // "pm path" prints "package:<path>".
            string pmPathOutput = await this.DeviceProvider.ExecuteShellCommand(this.Device, $"pm path {PackageName}", cancellationToken).ConfigureAwait(false);
            string devicePath = pmPathOutput.Trim().Substring("package:".Length);

            this.cancellationTokenSource = new CancellationTokenSource();
            string command = $"export CLASSPATH='{devicePath}'; exec app_process /system/bin {PackageName}.Agent";
            _ = this.DeviceProvider.ExecuteShellCommand(this.Device, command, (line) => { }, this.cancellationTokenSource.Token);

            await this.Connect("stfagent", cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public void TypeText(string text)
        {
            this.Send(MessageType.DoType, new DoTypeRequest() { Text = text });
        }

        /// <inheritdoc/>
        public void KeyPress(KeyCode keyCode, bool shifted, bool ctrl)
        {
            this.Send(MessageType.DoKeyevent, new KeyEventRequest() { Event = KeyEvent.Press, KeyCode = (int)keyCode, ShiftKey = shifted, CtrlKey = ctrl });
        }

        /// <inheritdoc/>
        public void KeyDown(KeyCode keyCode)
        {
            this.Send(MessageType.DoKeyevent, new KeyEventRequest() { Event = KeyEvent.Down, KeyCode = (int)keyCode });
        }

        /// <inheritdoc/>
        public void KeyUp(KeyCode keyCode)
        {
            this.Send(MessageType.DoKeyevent, new KeyEventRequest() { Event = KeyEvent.Up, KeyCode = (int)keyCode });
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            this.cancellationTokenSource?.Cancel();
            base.Dispose(disposing);
        }
    }
}
