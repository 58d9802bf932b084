using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;

namespace Dalrilor.Devices.Android.ScrCpy
{
    /// <summary>
    /// Touch input through the control socket of scrcpy: scheduled contacts are sent on
    /// <see cref="Commit"/>. scrcpy takes positions in the orientation of the screen as it is
    /// shown, so coordinates are not rotated.
    /// </summary>
    internal class ScrCpyTouchProtocol : IAndroidTouchProtocol
    {
        private readonly ScrCpyController controller;

        private readonly List<InjectTouchEventMessage> scheduled = new List<InjectTouchEventMessage>();

        private readonly Dictionary<int, Point> lastLocations = new Dictionary<int, Point>();

        private Size display;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScrCpyTouchProtocol"/> class.
        /// </summary>
        /// <param name="controller">
        /// The controller of a running scrcpy server.
        /// </param>
        public ScrCpyTouchProtocol(ScrCpyController controller)
        {
            this.controller = controller ?? throw new ArgumentNullException(nameof(controller));
        }

        /// <summary>
        /// Keeps the location as it is, and remembers the display size, which every touch message
        /// carries.
        /// </summary>
        /// <param name="location">
        /// The location on the display.
        /// </param>
        /// <param name="display">
        /// The size of the display.
        /// </param>
        /// <param name="rotation">
        /// The rotation of the display; not used.
        /// </param>
        /// <returns>
        /// The location.
        /// </returns>
        public Point TransformCoordinates(Point location, Size display, int rotation)
        {
            this.display = display;
            return location;
        }

        /// <summary>
        /// Keeps the pressure between 0 and 0xFFFF, the full pressure in scrcpy.
        /// </summary>
        /// <param name="pressure">
        /// The pressure.
        /// </param>
        /// <returns>
        /// The pressure scrcpy takes.
        /// </returns>
        public int TransformPressure(int pressure)
        {
            return Math.Clamp(pressure, 0, 0xFFFF);
        }

        /// <inheritdoc/>
        public void Commit()
        {
            foreach (var message in this.scheduled)
            {
                this.controller.Send(message);
            }

            this.scheduled.Clear();
        }

        /// <inheritdoc/>
        public void Reset()
        {
            this.scheduled.Clear();
        }

        /// <inheritdoc/>
        public void ScheduleDown(int contact, int x, int y, int pressure)
        {
            this.Schedule(0, contact, x, y, pressure);
        }

        /// <inheritdoc/>
        public void ScheduleMove(int contact, int x, int y, int pressure)
        {
            this.Schedule(2, contact, x, y, pressure);
        }

        /// <inheritdoc/>
        public void ScheduleUp(int contact)
        {
            this.lastLocations.TryGetValue(contact, out Point location);
            this.Schedule(1, contact, location.X, location.Y, 0);
        }

        /// <summary>
        /// Sends what is scheduled, then waits.
        /// </summary>
        /// <param name="milliseconds">
        /// The time to wait.
        /// </param>
        public void Wait(int milliseconds)
        {
            this.Commit();
            Thread.Sleep(milliseconds);
        }

        private void Schedule(byte action, int contact, int x, int y, int pressure)
        {
            this.lastLocations[contact] = new Point(x, y);
            this.scheduled.Add(new InjectTouchEventMessage()
            {
                Action = action,
                PointerId = contact,
                X = x,
                Y = y,
                ScreenWidth = (ushort)this.display.Width,
                ScreenHeight = (ushort)this.display.Height,
                Pressure = (ushort)this.TransformPressure(pressure),
            });
        }
    }
}
