/*
 * Forwards VNC key events to an on-device keyboard agent. Printable ASCII keysyms are typed as
 * text on press. Shift and Control keys only update the remembered modifier flags. Any other key
 * is mapped to an Android key code and sent with the current modifiers on press. Releases send
 * nothing, and failures are logged instead of thrown.
 */
using Dalrilor.Common.Android;
using RemoteViewing.Vnc;
using System;

namespace Dalrilor.Devices.Android
{
    /// <summary>
    /// A remote viewing keyboard which provides interaction with an <see cref="AndroidDevice"/>.
    /// </summary>
    /// <remarks>
    /// Based on https://github.com/dotnetprojects/RemoteViewing.Vnc.Server-Tutorial/blob/master/15-TouchViaUiAutomator.cs
    /// </remarks>
    internal class AndroidRemoteKeyboard : IVncRemoteKeyboard
    {
        private readonly IKeyboardAgentClient client;
        /// <summary>
        /// Set on modifier press and cleared on release; applied only to mapped key codes, not to
        /// typed ASCII text.
        /// </summary>
        private bool shift;
        private bool ctrl;

        public AndroidRemoteKeyboard(IKeyboardAgentClient client)
        {
            if (client == null)
            {
                throw new ArgumentNullException(nameof(client));
            }

            this.client = client;
        }

        /// <summary>
        /// Process a key press.
        /// </summary>
        /// <param name="sender">The object that initiated the key press.</param>
        /// <param name="e">The key press to handle.</param>
        public void HandleKeyEvent(object sender, KeyChangedEventArgs e)
        {
            // A null event is thrown to the caller before the try block, unlike failures during
            // processing, which are only logged.
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            try
            {
                if (KeySymHelpers.IsAscii(e.Keysym))
                {
                    char c = KeySymHelpers.ToChar(e.Keysym);

                    if (e.Pressed)
                    {
                        this.client.TypeText(c.ToString());
                    }

                    // Returns on release too, so ASCII keys never fall through to key-code
                    // mapping.
                    return;
                }

                switch (e.Keysym)
                {
                    case KeySym.Shift_L:
                    case KeySym.Shift_R:
                        this.shift = e.Pressed;
                        return;
                    case KeySym.Control_L:
                    case KeySym.Control_R:
                        this.ctrl = e.Pressed;
                        return;
                }

                KeyCode keyCode = KeyCodeMapper.GetKeyCode(e.Keysym);

                // Keysyms with no mapping are ignored.
                if (keyCode == KeyCode.None)
                {
                    return;
                }

                if (e.Pressed)
                {
                    this.client.KeyPress(keyCode, this.shift, this.ctrl);
                }
            }
            catch (Exception ex)
            {
                // No device id is available here, so null is logged.
                AndroidEventSource.Instance.KeyEventFailed(null, ex?.Message);
            }
        }
    }
}
