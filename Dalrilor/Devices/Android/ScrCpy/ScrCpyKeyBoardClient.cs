using Dalrilor.Common.Android;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Devices.Android.ScrCpy
{
    /// <summary>
    /// Sends keyboard input through the control socket of scrcpy.
    /// </summary>
    internal class ScrCpyKeyBoardClient : IKeyboardAgentClient
    {
        private const int MetaShiftOn = 0x1 | 0x40;

        private const int MetaCtrlOn = 0x1000 | 0x2000;

        private readonly ScrCpyController controller;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScrCpyKeyBoardClient"/> class.
        /// </summary>
        /// <param name="controller">
        /// The controller of a running scrcpy server.
        /// </param>
        public ScrCpyKeyBoardClient(ScrCpyController controller)
        {
            this.controller = controller ?? throw new ArgumentNullException(nameof(controller));
        }

        /// <inheritdoc/>
        public bool Disposed { get; private set; }

        /// <summary>
        /// Does nothing: the scrcpy server is already running.
        /// </summary>
        /// <param name="cancellationToken">
        /// A cancellation token.
        /// </param>
        /// <returns>
        /// A completed task.
        /// </returns>
        public Task Start(CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public void TypeText(string text)
        {
            this.controller.Send(new InjectTextMessage() { Text = text });
        }

        /// <inheritdoc/>
        public void KeyPress(KeyCode keyCode, bool shifted, bool ctrl)
        {
            int metaState = (shifted ? MetaShiftOn : 0) | (ctrl ? MetaCtrlOn : 0);
            this.controller.Send(new InjectKeycodeMessage() { Action = (byte)KeyEventAction.DOWN, KeyCode = (int)keyCode, MetaState = metaState });
            this.controller.Send(new InjectKeycodeMessage() { Action = (byte)KeyEventAction.UP, KeyCode = (int)keyCode, MetaState = metaState });
        }

        /// <inheritdoc/>
        public void KeyDown(KeyCode keyCode)
        {
            this.controller.Send(new InjectKeycodeMessage() { Action = (byte)KeyEventAction.DOWN, KeyCode = (int)keyCode });
        }

        /// <inheritdoc/>
        public void KeyUp(KeyCode keyCode)
        {
            this.controller.Send(new InjectKeycodeMessage() { Action = (byte)KeyEventAction.UP, KeyCode = (int)keyCode });
        }

        /// <summary>
        /// Marks this client disposed; the scrcpy client stays with the provider.
        /// </summary>
        public void Dispose()
        {
            this.Disposed = true;
        }
    }
}
