/*
 * Declares a disposable keyboard client with an asynchronous, cancellable Start and calls for
 * whole text, combined key presses, and separate key down and up.
 */
using Dalrilor.Common.Android;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Devices.Android
{
    /// <summary>
    /// Sends keyboard input to an Android device.
    /// </summary>
    internal interface IKeyboardAgentClient : IDisposable
    {
        bool Disposed { get; }

        Task Start(CancellationToken cancellationToken);

        void TypeText(string text);

        /// <summary>
        /// Shift and Ctrl states are passed as flags alongside the key code.
        /// </summary>
        void KeyPress(KeyCode keyCode, bool shifted, bool ctrl);

        void KeyDown(KeyCode keyCode);

        void KeyUp(KeyCode keyCode);
    }
}
