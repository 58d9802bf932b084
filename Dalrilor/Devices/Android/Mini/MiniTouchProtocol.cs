using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;

namespace Dalrilor.Devices.Android.Mini
{
    /// <summary>
    /// Line-based text protocol over a single stream. The three banner lines are read first; after
    /// that, one-line commands are written. Down, move and up commands take effect when "c" is
    /// written.
    /// </summary>
    public class MiniTouchProtocol : IMiniTouchProtocol
    {
        private readonly Stream stream;

        private readonly StreamReader reader;

        /// <summary>
        /// Contacts that already received a command since the last Commit or Reset. Each contact
        /// may take at most one command per batch.
        /// </summary>
        private readonly List<int> scheduledContacts = new List<int>();

        /// <summary>
        /// Initializes a new instance of the <see cref="MiniTouchProtocol"/> class.
        /// </summary>
        /// <param name="stream">
        /// The <see cref="Stream"/> on which to communicate with minitouch.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <para>
        /// <paramref name="stream"/> is <see langword="null"/>.
        /// </para>
        /// </exception>
        public MiniTouchProtocol(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            this.stream = stream;
            // leaveOpen is true, so disposing the reader never closes the stream that the client
            // owns. The reader buffers ahead, so every read must go through it rather than the
            // stream.
            this.reader = new StreamReader(this.stream, Encoding.UTF8, false, 1024, true);
        }

        /// <summary>
        /// Gets or sets the <see cref="MiniTouchArguments"/> of the minitouch service for the current
        /// device.
        /// </summary>
        public MiniTouchArguments Arguments { get; set; }

        /// <summary>
        /// Reads the version of minitouch from the the current <see cref="MiniTouchProtocol"/>.
        /// </summary>
        /// <returns>
        /// The version that was read.
        /// </returns>
        public int ReadVersion()
        {
            return int.Parse(this.ReadLine('v'));
        }

        /// <summary>
        /// Reads the minitouch parameters from the the current <see cref="MiniTouchProtocol"/>.
        /// </summary>
        /// <returns>
        /// The parameters of minitouch.
        /// </returns>
        public virtual MiniTouchArguments ReadArguments()
        {
            // Expects exactly four space-separated integers: max contacts, max X, max Y, max
            // pressure. For example, "^ 10 1079 1919 255". A doubled space yields an empty field
            // and fails the count.
            string[] parameters = this.ReadLine('^').Split(' ');
            if (parameters.Length != 4)
            {
                throw new InvalidDataException();
            }

            this.Arguments = new MiniTouchArguments()
            {
                MaxContacts = int.Parse(parameters[0]),
                MaxX = int.Parse(parameters[1]),
                MaxY = int.Parse(parameters[2]),
                MaxPressure = int.Parse(parameters[3])
            };

            return this.Arguments;
        }

        /// <summary>
        /// Reads the process id from the current <see cref="MiniTouchProtocol"/>.
        /// </summary>
        /// <returns>
        /// The process id that was read.
        /// </returns>
        public virtual int ReadPid()
        {
            // The line has the form "$ <pid>", and only the number after the prefix is parsed.
            return int.Parse(this.ReadLine('$'));
        }

        /// <summary>
        /// Commits the contact update requests.
        /// </summary>
        public virtual void Commit()
        {
            // Sends the pending batch, then clears the scheduled list so every contact can take a
            // command again.
            this.WriteLine("c");

            this.scheduledContacts.Clear();
        }

        /// <summary>
        /// Resets minitouch.
        /// </summary>
        public virtual void Reset()
        {
            // Clears the scheduled list, as Commit does, so contacts can be used again after the
            // reset.
            this.WriteLine("r");

            this.scheduledContacts.Clear();
        }

        /// <summary>
        /// Schedules a down event for the specified contact.
        /// </summary>
        /// <param name="contact">
        /// The identifier of the contact.
        /// </param>
        /// <param name="x">
        /// The X coordinate of the contact.
        /// </param>
        /// <param name="y">
        /// The Y coordinate of the contact.
        /// </param>
        /// <param name="pressure">
        /// The amount of pressure on the tap screen.
        /// </param>
        public virtual void ScheduleDown(int contact, int x, int y, int pressure)
        {
            // The duplicate check runs first and records the contact even if validation then
            // throws. A rejected contact stays blocked until Commit or Reset.
            this.EnsureNotScheduled(contact);
            this.ValidateContact(contact, x, y, pressure);

            this.WriteLine($"d {contact} {x} {y} {pressure}");
        }

        /// <summary>
        /// Schedules a move event for the specified contact.
        /// </summary>
        /// <param name="contact">
        /// The identifier of the contact.
        /// </param>
        /// <param name="x">
        /// The X coordinate of the contact.
        /// </param>
        /// <param name="y">
        /// The Y coordinate of the contact.
        /// </param>
        /// <param name="pressure">
        /// The amount of pressure on the tap screen.
        /// </param>
        public virtual void ScheduleMove(int contact, int x, int y, int pressure)
        {
            this.EnsureNotScheduled(contact);
            this.ValidateContact(contact, x, y, pressure);

            this.WriteLine($"m {contact} {x} {y} {pressure}");
        }

        /// <summary>
        /// Schedules an up event for the specified contact.
        /// </summary>
        /// <param name="contact">
        /// The identifier of the contact.
        /// </param>
        public virtual void ScheduleUp(int contact)
        {
            this.EnsureNotScheduled(contact);
            this.ValidateContact(contact);

            this.WriteLine($"u {contact}");
        }

        /// <summary>
        /// Waits for the specified number of milliseconds.
        /// </summary>
        /// <param name="milliseconds">
        /// The number of milliseconds to wait.
        /// </param>
        public virtual void Wait(int milliseconds)
        {
            // Wait is not tracked in scheduledContacts, so it can appear anywhere in a batch, and
            // any number of times.
            this.WriteLine($"w {milliseconds}");
        }

        /// <summary>
        /// Transforms the location of a mouse click as visible on the device to a touch position.
        /// </summary>
        /// <param name="location">
        /// The location of a mouse click in the display.
        /// </param>
        /// <param name="display">
        /// The size of the display.
        /// </param>
        /// <param name="rotation">
        /// The rotation of the device.
        /// </param>
        /// <returns>
        /// The location of the click within the minitouch coordinate space.
        /// </returns>
        public virtual Point TransformCoordinates(Point location, Size display, int rotation)
        {
            Point touchLocation;

            // Rotation must be exactly 0, 90, 180 or 270, otherwise this throws. Example: rotation
            // 90, display 1920×1080, click (100, 50) gives (1920 − 50, 100) = (1870, 100) before
            // scaling.
            switch (rotation)
            {
                case 0:
                    touchLocation = location;
                    break;

                case 90:
                    touchLocation = new Point(display.Width - location.Y, location.X);
                    break;

                case 180:
                    touchLocation = new Point(display.Width - location.X, display.Height - location.Y);
                    break;

                case 270:
                    touchLocation = new Point(location.Y, display.Height - location.X);
                    break;

                default:
                    throw new InvalidOperationException();
            }

            // Scales display pixels into minitouch's range. With MaxX 1079 and width 1080, x 540
            // becomes (int)539.5 = 539, because the cast truncates toward zero.
            double scaleX = (double)this.Arguments.MaxX / (double)display.Width;
            double scaleY = (double)this.Arguments.MaxY / (double)display.Height;
            touchLocation.X = (int)(touchLocation.X * scaleX);
            touchLocation.Y = (int)(touchLocation.Y * scaleY);

            // Ensure that the number is within bounds.
            if (touchLocation.X < 0)
            {
                touchLocation.X = 0;
            }

            if (touchLocation.Y < 0)
            {
                touchLocation.Y = 0;
            }

            // Clamping to [0, MaxX] and [0, MaxY] lets a click on or past the display edge still
            // pass ValidateContact.
            if (touchLocation.X > this.Arguments.MaxX)
            {
                touchLocation.X = this.Arguments.MaxX;
            }

            if (touchLocation.Y > this.Arguments.MaxY)
            {
                touchLocation.Y = this.Arguments.MaxY;
            }

            return touchLocation;
        }

        /// <summary>
        /// Transforms the pressure on a mouse click as visible on the device to a touch pressure.
        /// </summary>
        /// <param name="pressure">
        /// The pressure on a mouse click in the display.
        /// </param>
        /// <returns>
        /// The pressure that corresponds to a mouse click within the minitouch coordinate space.
        /// </returns>
        public virtual int TransformPressure(int pressure)
        {
            // Only caps at MaxPressure. Values below that, including negative ones, are returned
            // unchanged.
            return Math.Min(pressure, this.Arguments.MaxPressure);
        }

        /// <summary>
        /// Throws a <see cref="InvalidOperationException"/> if an update request for
        /// the specified contact already exists.
        /// </summary>
        /// <param name="contact">
        /// The contact the check.
        /// </param>
        protected void EnsureNotScheduled(int contact)
        {
            if (this.scheduledContacts.Contains(contact))
            {
                throw new InvalidOperationException();
            }

            this.scheduledContacts.Add(contact);
        }

        /// <summary>
        /// Reads a line from the minitouch stream.
        /// </summary>
        /// <param name="prefix">
        /// The expected line prefix.
        /// </param>
        /// <returns>
        /// The line that was read.
        /// </returns>
        protected string ReadLine(char prefix)
        {
            // Blocks until a full line arrives. At end of stream it returns null, which the check
            // below rejects.
            string line = this.reader.ReadLine();

            // Lines have the form "<prefix> <value>", so at least three characters. The value
            // starts at index 2; for example, "v 1" yields "1". The character at index 1 is not
            // checked.
            if (string.IsNullOrEmpty(line) || line.Length < 3)
            {
                throw new InvalidDataException();
            }

            if (line[0] != prefix)
            {
                throw new InvalidDataException();
            }

            return line.Substring(2);
        }

        /// <summary>
        /// Writes a line to the minitouch stream.
        /// </summary>
        /// <param name="content">
        /// The content to write to the stream.
        /// </param>
        protected void WriteLine(string content)
        {
            // Every command ends with '\n' and is written straight to the stream as UTF-8 bytes.
            byte[] data = Encoding.UTF8.GetBytes($"{content}\n");

            this.stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Validates the arguments of a contact-related method.
        /// </summary>
        /// <param name="contact">
        /// The identifier of the contact to validate.
        /// </param>
        /// <param name="x">
        /// The X coordinate of the contact to validate.
        /// </param>
        /// <param name="y">
        /// The Y coordinate of the contact to validate.
        /// </param>
        /// <param name="pressure">
        /// The pressure of the contact to validate.
        /// </param>
        /// <exception cref="InvalidOperationException">
        /// <para>
        /// The <see cref="MiniTouchArguments"/> for this instance are not yet available.
        /// </para>
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <para>
        /// <paramref name="contact"/>, <paramref name="x"/>, <paramref name="y"/> or
        /// <paramref name="pressure"/> are outside the range which was reported by minitouch.
        /// </para>
        /// </exception>
        protected void ValidateContact(int contact, int x, int y, int pressure)
        {
            this.ValidateContact(contact);

            // Only values above the limits reported by minitouch are rejected. A value equal to
            // MaxX, MaxY or MaxPressure passes.
            if (x > this.Arguments.MaxX)
            {
                throw new ArgumentOutOfRangeException(nameof(x));
            }

            if (y > this.Arguments.MaxY)
            {
                throw new ArgumentOutOfRangeException(nameof(y));
            }

            if (pressure > this.Arguments.MaxPressure)
            {
                throw new ArgumentOutOfRangeException(nameof(pressure));
            }
        }

        /// <summary>
        /// Validates the arguments of a contact-related method.
        /// </summary>
        /// <param name="contact">
        /// The contact to validate.
        /// </param>
        /// <exception cref="InvalidOperationException">
        /// <para>
        /// The <see cref="MiniTouchArguments"/> for this instance are not yet available.
        /// </para>
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <para>
        /// <paramref name="contact"/> is outside the range which was reported by minitouch.
        /// </para>
        /// </exception>
        protected void ValidateContact(int contact)
        {
            // Arguments stays null until ReadArguments runs or a caller sets it.
            if (this.Arguments == null)
            {
                throw new InvalidOperationException("You must first read the minitouch parameters.");
            }

            if (contact > this.Arguments.MaxContacts)
            {
                throw new ArgumentOutOfRangeException(nameof(contact));
            }
        }
    }
}
