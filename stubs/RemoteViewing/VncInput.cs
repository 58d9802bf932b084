// Stands in for the RemoteViewing library (RFB/VNC server), which NuGet does not serve here:
// the keyboard and pointer events a VNC client sends, and the hooks that take them.
using System;

namespace RemoteViewing.Vnc
{
    /// <summary>
    /// Buttons of an RFB pointer event's button mask.
    /// </summary>
    [Flags]
    public enum X11MouseEventFlags : byte
    {
        None = 0,
        Left = 1,
        Middle = 2,
        Right = 4,
        ScrollUp = 8,
        ScrollDown = 16,
    }

    /// <summary>
    /// A key press or release from the client.
    /// </summary>
    public class KeyChangedEventArgs : EventArgs
    {
        public KeyChangedEventArgs(KeySym keysym, bool pressed)
        {
            this.Keysym = keysym;
            this.Pressed = pressed;
        }

        /// <summary>Gets the key symbol.</summary>
        public KeySym Keysym { get; }

        /// <summary>Gets a value indicating whether the key went down (<c>true</c>) or up.</summary>
        public bool Pressed { get; }
    }

    /// <summary>
    /// A pointer move or button change from the client.
    /// </summary>
    public class PointerChangedEventArgs : EventArgs
    {
        public PointerChangedEventArgs(int x, int y, int pressedButtons)
        {
            this.X = x;
            this.Y = y;
            this.PressedButtons = pressedButtons;
        }

        /// <summary>Gets the X coordinate, in framebuffer pixels.</summary>
        public int X { get; }

        /// <summary>Gets the Y coordinate, in framebuffer pixels.</summary>
        public int Y { get; }

        /// <summary>Gets the button mask (see <see cref="X11MouseEventFlags"/>).</summary>
        public int PressedButtons { get; }
    }

    /// <summary>
    /// Takes the key events of a VNC session.
    /// </summary>
    public interface IVncRemoteKeyboard
    {
        void HandleKeyEvent(object sender, KeyChangedEventArgs e);
    }

    /// <summary>
    /// Takes the pointer events of a VNC session.
    /// </summary>
    public interface IVncRemoteController
    {
        void HandleTouchEvent(object sender, PointerChangedEventArgs e);
    }
}
