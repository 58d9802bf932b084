/*
 * Turns VNC pointer events into single-finger touch gestures on an Android device. Each event's
 * point is mapped through the touch protocol using the device resolution and GetRotation. Its
 * left-button bit is then compared with the state remembered from the previous event: a new press
 * schedules a down, a held button a move, and a release a final move and then an up, each
 * committed at once. The remembered state is read and updated under a lock on the protocol, and
 * any failure is logged instead of thrown.
 */
using Dalrilor.Common;
using Dalrilor.Primitives;
using RemoteViewing.Vnc;
using RemoteViewing.Vnc.Server;
using System;
using System.Drawing;

namespace Dalrilor.Devices.Android
{
    /// <summary>
    /// A remote viewing controller which provides interaction with an <see cref="AndroidDevice"/>.
    /// </summary>
    /// <remarks>
    /// Based on https://github.com/dotnetprojects/RemoteViewing.Vnc.Server-Tutorial/blob/master/15-TouchViaUiAutomator.cs.
    /// </remarks>
    internal class AndroidRemoteController : IVncRemoteController
    {
        /// <summary>
        /// A fixed pressure is sent with every touch, after passing through the protocol's own
        /// scaling.
        /// </summary>
        private const int DefaultPressure = 50;
        /// <summary>
        /// Button bits from the last event handled; only the Left bit is ever set or cleared.
        /// </summary>
        private byte x11MouseState;

        public AndroidRemoteController(IAndroidTouchProtocol protocol, IDevice device)
        {
            if (protocol == null)
            {
                throw new ArgumentNullException(nameof(protocol));
            }

            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            this.Protocol = protocol;
            this.Device = device;
        }

        protected IAndroidTouchProtocol Protocol { get; private set; }

        protected IDevice Device { get; private set; }

        /// <summary>
        /// Send a touch event to the device.
        /// </summary>
        /// <param name="sender">The object that initiated the touch.</param>
        /// <param name="e">The touch event to send.</param>
        public void HandleTouchEvent(object sender, PointerChangedEventArgs e)
        {
            try
            {
                // Get the current state.
                byte x11MouseState = (byte)e.PressedButtons;
                // The local x11MouseState holds the new buttons while the field keeps the old
                // ones, so the checks below can tell a press from a drag from a release.
                int pressure = this.Protocol.TransformPressure(DefaultPressure);
                Point point = new Point(e.X, e.Y);
                point = this.Protocol.TransformCoordinates(
                    point,
                    this.Device.Resolution.Size, this.GetRotation());

                // Locking the shared protocol keeps the compare-and-update of the field, and the
                // commands it schedules, from interleaving across threads.
                lock (this.Protocol)
                {
                    // Up to down: contact 1 goes down at the mapped point. When the button is up
                    // both before and after, no branch matches and nothing is sent.
                    if (!this.IsButtonDown(this.x11MouseState, X11MouseEventFlags.Left) && this.IsButtonDown(x11MouseState, X11MouseEventFlags.Left))
                    {
                        this.x11MouseState = this.SetButtonDown(this.x11MouseState, X11MouseEventFlags.Left);

                        this.Protocol.ScheduleDown(1, point.X, point.Y, pressure);
                        this.Protocol.Commit();
                    }
                    else if (this.IsButtonDown(this.x11MouseState, X11MouseEventFlags.Left) && this.IsButtonDown(x11MouseState, X11MouseEventFlags.Left))
                    {
                        // The button is still held, so a drag of the same contact is reported.
                        this.Protocol.ScheduleMove(1, point.X, point.Y, pressure);
                        this.Protocol.Commit();
                    }
                    else if (this.IsButtonDown(this.x11MouseState, X11MouseEventFlags.Left) && !this.IsButtonDown(x11MouseState, X11MouseEventFlags.Left))
                    {
                        // Down to up: the contact moves to the release point before lifting so the
                        // final position is delivered, with each step committed separately.
                        this.x11MouseState = this.SetButtonUp(this.x11MouseState, X11MouseEventFlags.Left);
                        this.Protocol.ScheduleMove(1, point.X, point.Y, pressure);
                        this.Protocol.Commit();

                        this.Protocol.ScheduleUp(1);
                        this.Protocol.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged with the serial number and not rethrown, so the caller never
                // sees an exception from this handler.
                AndroidEventSource.Instance.AndroidRemoteControllerFailed(this.Device?.SerialNumber, ex?.Message);
            }
        }

        /// <summary>
        /// Always 0 here; subclasses can override it to supply the screen rotation used for
        /// coordinate mapping.
        /// </summary>
        internal virtual int GetRotation()
        {
            return 0;
        }

        private bool IsButtonDown(byte state, X11MouseEventFlags flag)
        {
            // True when any of the flag's bits are set in state.
            return (state & (int)flag) != 0;
        }

        private byte SetButtonDown(byte state, X11MouseEventFlags flags)
        {
            return state |= (byte)flags;
        }

        private byte SetButtonUp(byte state, X11MouseEventFlags flags)
        {
            // Clears the flag's bits; for example, state 0b101 with flag 0b001 gives 0b100.
            return state &= (byte)~flags;
        }
    }
}
