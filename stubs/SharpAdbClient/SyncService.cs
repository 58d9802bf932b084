// Stands in for the SharpAdbClient library (not served by NuGet): the file sync service of a
// device (sync: STAT, RECV, SEND/DATA/DONE, QUIT).

using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;
using System.Threading;
using SharpAdbClient.Exceptions;

namespace SharpAdbClient
{
    /// <summary>
    /// The Unix file type bits of a file mode.
    /// </summary>
    [Flags]
    public enum UnixFileMode
    {
        /// <summary>The file is a directory (<c>S_IFDIR</c>).</summary>
        Directory = 0x4000,
    }

    /// <summary>
    /// The result of a sync <c>STAT</c>.
    /// </summary>
    public class FileStatistics
    {
        /// <summary>
        /// Gets or sets the mode of the file; 0 when it does not exist or cannot be read.
        /// </summary>
        public UnixFileMode FileMode { get; set; }
    }

    /// <summary>
    /// Moves files to and from a device.
    /// </summary>
    public interface ISyncService : IDisposable
    {
        /// <summary>
        /// Copies a stream to a file on the device.
        /// </summary>
        /// <param name="stream">The content, read from its current position to its end.</param>
        /// <param name="remotePath">The path on the device.</param>
        /// <param name="permissions">The mode of the file, such as <c>0x1ff</c> (octal 777).</param>
        /// <param name="timestamp">The modification time of the file.</param>
        /// <param name="progress">Receives the percentage done, or <c>null</c>.</param>
        /// <param name="cancellationToken">Stops between chunks.</param>
        void Push(Stream stream, string remotePath, int permissions, DateTime timestamp, IProgress<int> progress, CancellationToken cancellationToken);

        /// <summary>
        /// Copies a file on the device into a stream.
        /// </summary>
        /// <param name="remotePath">The path on the device.</param>
        /// <param name="stream">Receives the content.</param>
        /// <param name="progress">Receives the percentage done, or <c>null</c>.</param>
        /// <param name="cancellationToken">Stops between chunks.</param>
        void Pull(string remotePath, Stream stream, IProgress<int> progress, CancellationToken cancellationToken);

        /// <summary>
        /// Gets the mode of a file on the device.
        /// </summary>
        /// <param name="remotePath">The path on the device.</param>
        /// <returns>The statistics.</returns>
        FileStatistics Stat(string remotePath);
    }

    /// <summary>
    /// The sync service of one device over one adb server connection.
    /// </summary>
    public class SyncService : ISyncService
    {
        /// <summary>
        /// The largest DATA chunk the protocol allows.
        /// </summary>
        private const int MaxChunk = 64 * 1024;

        /// <summary>
        /// The connection, switched to the device's sync service.
        /// </summary>
        private readonly AdbSocket socket;

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncService"/> class and opens the sync
        /// service of the device on the connection.
        /// </summary>
        /// <param name="socket">A new connection to the adb server; disposed with this service.</param>
        /// <param name="device">The device.</param>
        public SyncService(AdbSocket socket, DeviceData device)
        {
            this.socket = socket ?? throw new ArgumentNullException(nameof(socket));

            try
            {
                socket.SetDevice(device);
                socket.Request("sync:");
            }
            catch
            {
                socket.Dispose();
                throw;
            }
        }

        /// <inheritdoc/>
        public void Push(Stream stream, string remotePath, int permissions, DateTime timestamp, IProgress<int> progress, CancellationToken cancellationToken)
        {
            this.Send("SEND", Encoding.UTF8.GetBytes($"{remotePath},{permissions}"));

            long total = stream.CanSeek ? stream.Length - stream.Position : -1;
            long done = 0;
            byte[] buffer = new byte[MaxChunk];
            int read;

            while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                cancellationToken.ThrowIfCancellationRequested();
                this.Send("DATA", buffer.AsSpan(0, read).ToArray());
                done += read;
                Report(progress, done, total);
            }

            this.Send("DONE", null, (int)new DateTimeOffset(timestamp).ToUnixTimeSeconds());

            string reply = this.ReadId();
            int length = this.ReadInt();

            if (reply != "OKAY")
            {
                this.Fail(reply, length, remotePath);
            }
        }

        /// <inheritdoc/>
        public void Pull(string remotePath, Stream stream, IProgress<int> progress, CancellationToken cancellationToken)
        {
            long total = progress == null ? -1 : this.StatValues(remotePath).Size;
            long done = 0;

            this.Send("RECV", Encoding.UTF8.GetBytes(remotePath));

            while (true)
            {
                string id = this.ReadId();
                int length = this.ReadInt();

                if (id == "DONE")
                {
                    return;
                }

                if (id != "DATA")
                {
                    this.Fail(id, length, remotePath);
                }

                stream.Write(this.socket.ReadBytes(length), 0, length);
                done += length;
                Report(progress, done, total);
                cancellationToken.ThrowIfCancellationRequested();
            }
        }

        /// <inheritdoc/>
        public FileStatistics Stat(string remotePath)
        {
            return new FileStatistics { FileMode = (UnixFileMode)this.StatValues(remotePath).Mode };
        }

        /// <summary>
        /// Ends the sync service and closes the connection.
        /// </summary>
        public void Dispose()
        {
            try
            {
                this.Send("QUIT", null);
            }
            catch (IOException)
            {
                // The connection is already gone.
            }
            catch (ObjectDisposedException)
            {
            }

            this.socket.Dispose();
        }

        /// <summary>
        /// Reports the percentage done when the total is known.
        /// </summary>
        private static void Report(IProgress<int> progress, long done, long total)
        {
            if (progress != null && total > 0)
            {
                progress.Report((int)(done * 100 / total));
            }
        }

        /// <summary>
        /// Sends <c>STAT</c> and reads mode, size and modification time.
        /// </summary>
        private (int Mode, int Size) StatValues(string remotePath)
        {
            this.Send("STAT", Encoding.UTF8.GetBytes(remotePath));

            string id = this.ReadId();
            byte[] values = this.socket.ReadBytes(12);

            if (id != "STAT")
            {
                throw new AdbException($"The device answered STAT with '{id}'.");
            }

            return (BinaryPrimitives.ReadInt32LittleEndian(values), BinaryPrimitives.ReadInt32LittleEndian(values.AsSpan(4)));
        }

        /// <summary>
        /// Sends a request: its 4-letter id, a little-endian 32-bit length (or value), and the data.
        /// </summary>
        private void Send(string id, byte[] data, int? value = null)
        {
            byte[] header = new byte[8];
            Encoding.ASCII.GetBytes(id, 0, 4, header, 0);
            BinaryPrimitives.WriteInt32LittleEndian(header.AsSpan(4), value ?? data?.Length ?? 0);
            this.socket.Stream.Write(header, 0, 8);

            if (data != null)
            {
                this.socket.Stream.Write(data, 0, data.Length);
            }
        }

        /// <summary>
        /// Reads a 4-letter reply id.
        /// </summary>
        private string ReadId()
        {
            return Encoding.ASCII.GetString(this.socket.ReadBytes(4));
        }

        /// <summary>
        /// Reads a little-endian 32-bit value.
        /// </summary>
        private int ReadInt()
        {
            return BinaryPrimitives.ReadInt32LittleEndian(this.socket.ReadBytes(4));
        }

        /// <summary>
        /// Throws for a FAIL reply (its message follows) or any other unexpected reply.
        /// </summary>
        private void Fail(string id, int length, string remotePath)
        {
            if (id != "FAIL")
            {
                throw new AdbException($"The device sent '{id}' during the transfer of '{remotePath}'.");
            }

            string message = Encoding.UTF8.GetString(this.socket.ReadBytes(length));

            if (message.Contains("Permission denied", StringComparison.OrdinalIgnoreCase))
            {
                throw new PermissionDeniedException(message);
            }

            throw new AdbException(message);
        }
    }
}
