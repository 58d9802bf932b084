// Stand-in for the device side of the adb sync service (sync:): STAT, SEND (DATA chunks, DONE),
// RECV and QUIT against the files of a StandInDevice.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;

namespace Dalrilor.Stubs.AndroidDevice
{
    /// <summary>
    /// Serves the sync sub-protocol on one connection: 4-letter ids, little-endian lengths.
    /// </summary>
    internal sealed class SyncHandler
    {
        private readonly StandInDevice device;

        private readonly Stream stream;

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncHandler"/> class.
        /// </summary>
        /// <param name="device">The device whose files are served.</param>
        /// <param name="stream">The connection, after the OKAY for <c>sync:</c>.</param>
        public SyncHandler(StandInDevice device, Stream stream)
        {
            this.device = device;
            this.stream = stream;
        }

        /// <summary>
        /// Serves requests until QUIT or the end of the connection.
        /// </summary>
        public void Run()
        {
            while (true)
            {
                byte[] header = new byte[8];
                this.stream.ReadExactly(header, 0, 8);
                string id = Encoding.ASCII.GetString(header, 0, 4);
                int length = BinaryPrimitives.ReadInt32LittleEndian(header.AsSpan(4));

                if (id == "QUIT")
                {
                    return;
                }

                // Unlike adbd, which answers FAIL with "path too long" when a request's path is
                // longer than 1024 bytes, this stub reads and serves a path of any length.
                byte[] argument = new byte[length];
                this.stream.ReadExactly(argument, 0, length);
                string path = Encoding.UTF8.GetString(argument);

                switch (id)
                {
                    case "STAT":
                        var (mode, size, time) = this.device.Stat(path);
                        this.Reply("STAT", mode, size, time);
                        break;

                    case "SEND":
                        this.Receive(path);
                        break;

                    case "RECV":
                        this.Send(path);
                        break;

                    default:
                        this.Fail($"unknown sync request {id}");
                        return;
                }
            }
        }

        private void Receive(string pathAndMode)
        {
            int comma = pathAndMode.LastIndexOf(',');
            string path = comma < 0 ? pathAndMode : pathAndMode.Substring(0, comma);
            int mode = comma < 0 ? 420 : int.Parse(pathAndMode.Substring(comma + 1));
            var data = new MemoryStream();

            while (true)
            {
                byte[] header = new byte[8];
                this.stream.ReadExactly(header, 0, 8);
                string id = Encoding.ASCII.GetString(header, 0, 4);
                int value = BinaryPrimitives.ReadInt32LittleEndian(header.AsSpan(4));

                if (id == "DONE")
                {
                    this.device.WriteFile(path, data.ToArray(), mode, value);
                    this.Reply("OKAY", 0);
                    return;
                }

                if (id != "DATA" || value > 64 * 1024)
                {
                    this.Fail($"unexpected {id} in SEND");
                    return;
                }

                byte[] chunk = new byte[value];
                this.stream.ReadExactly(chunk, 0, value);
                data.Write(chunk, 0, value);
            }
        }

        private void Send(string path)
        {
            byte[] data = this.device.ReadFile(path);

            if (data == null)
            {
                this.Fail($"remote object '{path}' does not exist");
                return;
            }

            for (int offset = 0; offset < data.Length; offset += 64 * 1024)
            {
                int count = Math.Min(64 * 1024, data.Length - offset);
                this.Reply("DATA", count);
                this.stream.Write(data, offset, count);
            }

            this.Reply("DONE", 0);
        }

        private void Fail(string message)
        {
            byte[] text = Encoding.UTF8.GetBytes(message);
            this.Reply("FAIL", text.Length);
            this.stream.Write(text, 0, text.Length);
        }

        private void Reply(string id, params int[] values)
        {
            byte[] reply = new byte[4 + (4 * values.Length)];
            Encoding.ASCII.GetBytes(id, 0, 4, reply, 0);

            for (int i = 0; i < values.Length; i++)
            {
                BinaryPrimitives.WriteInt32LittleEndian(reply.AsSpan(4 + (4 * i)), values[i]);
            }

            this.stream.Write(reply, 0, reply.Length);
        }
    }
}
