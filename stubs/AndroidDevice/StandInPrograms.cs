// Stand-in for the device-side programs the Android provider pushes to a device and starts there:
// minicap (its banner, then JPEG frames of the stand-in's screen on @minicap), minitouch (its
// banner, then `d/m/u/c/r/w` lines on @minitouch), and the STF service and agent (length-delimited
// protobuf envelopes on @stfservice and @stfagent: the display size and rotation; key events and
// typed text). None of their code runs here: starting a pushed program opens its socket, and what
// reaches the socket as input is reported through InputReceived.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Dalrilor.Stubs.AndroidDevice
{
    /// <summary>
    /// The programs of the stand-in device.
    /// </summary>
    public sealed partial class StandInDevice
    {
        /// <summary>
        /// The package of the STF service and agent, which the stand-in device has installed.
        /// </summary>
        public const string StfPackage = "jp.co.welbelia.stf";

        private const int GetDisplay = 19;

        private const int DoKeyEvent = 2;

        private const int DoType = 3;

        private static readonly string[] KeyEvents = { "down", "up", "press" };

        /// <summary>
        /// The running programs: their abstract socket name to their process ID.
        /// </summary>
        private readonly ConcurrentDictionary<string, int> programs = new ConcurrentDictionary<string, int>();

        private int nextPid = 4000;

        private byte[] jpeg;

        /// <summary>
        /// Raised for each input a program receives: <c>touch d 0 10 20 50</c> for a minitouch
        /// line, <c>key press 29</c> for an STF key event, <c>type abc</c> for typed text.
        /// </summary>
        public event Action<string> InputReceived;

        /// <summary>
        /// Starts a pushed program when the command line runs one.
        /// </summary>
        /// <param name="command">The command line.</param>
        /// <returns>What the program prints, or <c>null</c> when the command runs none.</returns>
        private string StartProgram(string command)
        {
            List<string> args = Split(command);
            string program = args.FirstOrDefault(a => !a.Contains('=')) ?? string.Empty;

            if (Path.GetFileName(program) == "minicap" || Path.GetFileName(program) == "minitouch")
            {
                if (this.ReadFile(program) == null)
                {
                    return $"/system/bin/sh: {program}: not found\n";
                }

                int pid = this.Open(Path.GetFileName(program));
                return program.EndsWith("minicap", StringComparison.Ordinal) ? $"PID:{pid}\n" : string.Empty;
            }

            if (args.Contains("app_process") && args.Last() == StfPackage + ".Agent" && this.Packages.ContainsKey(StfPackage))
            {
                this.Open("stfagent");
                return string.Empty;
            }

            if (args.Count > 1 && args[0] == "am" && args[1] == "startservice" && args.Last() == StfPackage + "/.Service" && this.Packages.ContainsKey(StfPackage))
            {
                this.Open("stfservice");
                return $"Starting service: Intent {{ cmp={args.Last()} }}\n";
            }

            return null;
        }

        /// <summary>
        /// Lists the abstract sockets of the running programs, as <c>/proc/net/unix</c> rows.
        /// </summary>
        private string UnixSockets()
        {
            return string.Concat(this.programs.Keys.Select(s => $"0000000000000000: 00000002 00000000 00010000 0001 01 {10000 + s.Length} @{s}\n"));
        }

        private int Open(string socket)
        {
            return this.programs.AddOrUpdate(socket, _ => Interlocked.Increment(ref this.nextPid), (_, pid) => pid);
        }

        /// <summary>
        /// Serves a forwarded connection to an abstract socket of a running program.
        /// </summary>
        /// <param name="stream">The forwarded connection.</param>
        /// <param name="remote">The device-side socket, <c>localabstract:name</c>.</param>
        private void ConnectLocalSocket(Stream stream, string remote)
        {
            string name = remote.Substring(remote.IndexOf(':') + 1);

            if (!remote.StartsWith("localabstract:", StringComparison.Ordinal) || !this.programs.TryGetValue(name, out int pid))
            {
                return;
            }

            try
            {
                switch (name)
                {
                    case "minicap":
                        this.ServeMinicap(stream, pid);
                        break;

                    case "minitouch":
                        this.ServeMinitouch(stream, pid);
                        break;

                    case "stfservice":
                    case "stfagent":
                        this.ServeStf(stream);
                        break;
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is EndOfStreamException)
            {
                // The client closed the connection.
            }
        }

        /// <summary>
        /// The minicap protocol: a 24-byte banner (version 1, its size, the PID, the real and the
        /// virtual size as little-endian integers, the orientation and the quirks), then frames,
        /// each a little-endian length and a JPEG image.
        /// </summary>
        private void ServeMinicap(Stream stream, int pid)
        {
            var banner = new BinaryWriter(stream);
            banner.Write((byte)1);
            banner.Write((byte)24);
            banner.Write(pid);
            banner.Write(this.Width);
            banner.Write(this.Height);
            banner.Write(this.Width);
            banner.Write(this.Height);
            banner.Write((byte)0);
            banner.Write((byte)0);

            byte[] frame = this.Jpeg();

            while (true)
            {
                banner.Write(frame.Length);
                banner.Write(frame);
                banner.Flush();
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// The minitouch protocol: the version, the limits (contacts, x, y, pressure) and the PID,
        /// then one command a line.
        /// </summary>
        private void ServeMinitouch(Stream stream, int pid)
        {
            byte[] banner = Encoding.ASCII.GetBytes($"v 1\n^ 10 {this.Width - 1} {this.Height - 1} 255\n$ {pid}\n");
            stream.Write(banner, 0, banner.Length);

            using (var reader = new StreamReader(stream, Encoding.ASCII))
            {
                for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
                {
                    this.InputReceived?.Invoke("touch " + line);
                }
            }
        }

        /// <summary>
        /// The STF service and agent: envelopes (id 1, type 2, message 3), each preceded by its
        /// length as a varint. A display request is answered with the screen size and rotation 0;
        /// key events and typed text are input.
        /// </summary>
        private void ServeStf(Stream stream)
        {
            while (true)
            {
                var envelope = ReadFields(stream, (int)ReadVarint(stream));
                var message = ReadFields(new MemoryStream(envelope.TryGetValue(3, out object m) ? (byte[])m : Array.Empty<byte>()), -1);
                int type = (int)Get(envelope, 2);

                if (type == GetDisplay)
                {
                    var display = new MemoryStream();
                    WriteField(display, 1, 1);
                    WriteField(display, 2, (ulong)this.Width);
                    WriteField(display, 3, (ulong)this.Height);

                    var reply = new MemoryStream();
                    WriteField(reply, 1, Get(envelope, 1));
                    WriteField(reply, 2, GetDisplay);
                    WriteVarint(reply, (3 << 3) | 2);
                    WriteVarint(reply, (ulong)display.Length);
                    display.WriteTo(reply);

                    WriteVarint(stream, (ulong)reply.Length);
                    reply.WriteTo(stream);
                    stream.Flush();
                }
                else if (type == DoKeyEvent)
                {
                    this.InputReceived?.Invoke($"key {KeyEvents[Get(message, 1)]} {Get(message, 2)}");
                }
                else if (type == DoType)
                {
                    this.InputReceived?.Invoke("type " + Encoding.UTF8.GetString(message.TryGetValue(1, out object text) ? (byte[])text : Array.Empty<byte>()));
                }
            }
        }

        /// <summary>
        /// Draws the screen as a JPEG image, in the colour of <see cref="StandInScreen.Png"/>.
        /// </summary>
        private byte[] Jpeg()
        {
            if (this.jpeg == null)
            {
                using (var bitmap = new Bitmap(this.Width, this.Height))
                using (var graphics = Graphics.FromImage(bitmap))
                using (var stream = new MemoryStream())
                {
                    graphics.Clear(Color.FromArgb(0x30, 0x80, 0xC0));
                    bitmap.Save(stream, ImageFormat.Jpeg);
                    this.jpeg = stream.ToArray();
                }
            }

            return this.jpeg;
        }

        private static ulong Get(Dictionary<int, object> fields, int number)
        {
            return fields.TryGetValue(number, out object value) && value is ulong number_ ? number_ : 0;
        }

        /// <summary>
        /// Reads the fields of a protobuf message: varints as <see cref="ulong"/>, length-delimited
        /// fields as byte arrays.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="length">The length of the message, or -1 to read to the end.</param>
        private static Dictionary<int, object> ReadFields(Stream stream, int length)
        {
            if (length >= 0)
            {
                byte[] body = new byte[length];
                stream.ReadExactly(body, 0, length);
                stream = new MemoryStream(body);
            }

            var fields = new Dictionary<int, object>();

            while (stream.Position < stream.Length)
            {
                ulong key = ReadVarint(stream);

                switch (key & 7)
                {
                    case 0:
                        fields[(int)(key >> 3)] = ReadVarint(stream);
                        break;

                    case 2:
                        byte[] value = new byte[(int)ReadVarint(stream)];
                        stream.ReadExactly(value, 0, value.Length);
                        fields[(int)(key >> 3)] = value;
                        break;

                    case 5:
                        stream.Seek(4, SeekOrigin.Current);
                        break;

                    default:
                        stream.Seek(8, SeekOrigin.Current);
                        break;
                }
            }

            return fields;
        }

        private static ulong ReadVarint(Stream stream)
        {
            ulong value = 0;

            for (int shift = 0; ; shift += 7)
            {
                int b = stream.ReadByte();

                if (b < 0)
                {
                    throw new EndOfStreamException();
                }

                value |= (ulong)(b & 0x7F) << shift;

                if ((b & 0x80) == 0)
                {
                    return value;
                }
            }
        }

        private static void WriteField(Stream stream, int number, ulong value)
        {
            WriteVarint(stream, (ulong)(number << 3));
            WriteVarint(stream, value);
        }

        private static void WriteVarint(Stream stream, ulong value)
        {
            for (; value >= 0x80; value >>= 7)
            {
                stream.WriteByte((byte)(value | 0x80));
            }

            stream.WriteByte((byte)value);
        }
    }
}
