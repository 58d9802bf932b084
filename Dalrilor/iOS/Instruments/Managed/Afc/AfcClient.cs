using Dalrilor.Devices.iOS;
using Dalrilor.Devices.iOS.Managed;
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.iOS.Instruments.Managed.Afc
{
    /// <summary>
    /// A client of the Apple File Conduit (AFC) service, which reads and writes the media folder of
    /// an iOS device. Each packet is a 40-byte header (<c>CFA6LPAA</c>, the entire length, the
    /// length of header and data, the packet number and the operation, all little-endian 64-bit
    /// values), the data of the operation and a payload.
    /// </summary>
    public class AfcClient : IDisposable
    {
        /// <summary>
        /// The name of the AFC service.
        /// </summary>
        public const string ServiceName = "com.apple.afc";

        private const int HeaderSize = 40;
        private const int ChunkSize = 64 * 1024;

        private const ulong StatusOperation = 1;
        private const ulong DataOperation = 2;
        private const ulong ReadDirectoryOperation = 3;
        private const ulong RemovePathOperation = 8;
        private const ulong MakeDirectoryOperation = 9;
        private const ulong GetFileInfoOperation = 10;
        private const ulong FileOpenOperation = 13;
        private const ulong FileOpenResultOperation = 14;
        private const ulong FileReadOperation = 15;
        private const ulong FileWriteOperation = 16;
        private const ulong FileCloseOperation = 20;

        private const ulong ReadOnlyMode = 1;
        private const ulong WriteTruncateMode = 3;

        private static readonly byte[] Magic = Encoding.ASCII.GetBytes("CFA6LPAA");

        private readonly Stream stream;
        private readonly SemaphoreSlim semaphore = new SemaphoreSlim(1);
        private ulong packetNumber;

        /// <summary>
        /// Initializes a new instance of the <see cref="AfcClient"/> class.
        /// </summary>
        /// <param name="stream">
        /// A connection to an AFC service.
        /// </param>
        public AfcClient(Stream stream)
        {
            this.stream = stream ?? throw new ArgumentNullException(nameof(stream));
        }

        /// <summary>
        /// Connects to the AFC service of a device.
        /// </summary>
        /// <param name="muxer">The <see cref="IMuxerDeviceClient"/> that is connected to the device.</param>
        /// <param name="device">The device to connect to.</param>
        /// <param name="cancellationToken">A cancellation token that allows the process to be cancelled.</param>
        /// <returns>The connected client.</returns>
        public static Task<AfcClient> Create(IMuxerDeviceClient muxer, IMuxerDevice device, CancellationToken cancellationToken)
        {
            return Create(muxer, device, ServiceName, cancellationToken);
        }

        /// <summary>
        /// Connects to a service of a device which speaks AFC, such as the crash report service.
        /// </summary>
        /// <param name="muxer">The <see cref="IMuxerDeviceClient"/> that is connected to the device.</param>
        /// <param name="device">The device to connect to.</param>
        /// <param name="serviceName">The name of the service.</param>
        /// <param name="cancellationToken">A cancellation token that allows the process to be cancelled.</param>
        /// <returns>The connected client.</returns>
        public static async Task<AfcClient> Create(IMuxerDeviceClient muxer, IMuxerDevice device, string serviceName, CancellationToken cancellationToken)
        {
            if (muxer == null)
            {
                throw new ArgumentNullException(nameof(muxer));
            }

            Stream stream = await muxer.Connect(device, serviceName, true, cancellationToken).ConfigureAwait(false);
            return new AfcClient(stream);
        }

        /// <summary>
        /// Creates a directory, and its parents, unless it exists.
        /// </summary>
        /// <param name="path">The path of the directory.</param>
        /// <param name="cancellationToken">A cancellation token that allows the process to be cancelled.</param>
        /// <returns>A <see cref="Task"/> which represents the asynchronous operation.</returns>
        public async Task CreateDirectoryIfRequired(string path, CancellationToken cancellationToken)
        {
            AfcClientEventSource.Instance.CreatingDirectoryIfRequired(path);

            if (await this.GetFileInfo(path, cancellationToken).ConfigureAwait(false) == null)
            {
                AfcClientEventSource.Instance.CreatingDirectory(path);
                await this.Run(MakeDirectoryOperation, PathData(path), null, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Gets information about a file or directory.
        /// </summary>
        /// <param name="path">The path of the file.</param>
        /// <param name="cancellationToken">A cancellation token that allows the process to be cancelled.</param>
        /// <returns>The information, or <see langword="null"/> when there is no such file.</returns>
        public async Task<AfcFileInfo> GetFileInfo(string path, CancellationToken cancellationToken)
        {
            (AfcStatus status, byte[] _, byte[] payload) = await this.TryRun(GetFileInfoOperation, PathData(path), null, cancellationToken).ConfigureAwait(false);

            if (status == AfcStatus.ObjectNotFound)
            {
                return null;
            }

            ThrowOnError(status, path);

            string[] values = Strings(payload);
            var info = new Dictionary<string, string>();
            for (int i = 0; i + 1 < values.Length; i += 2)
            {
                info[values[i]] = values[i + 1];
            }

            return new AfcFileInfo
            {
                Size = info.TryGetValue("st_size", out string size) ? int.Parse(size) : 0,
                Blocks = info.TryGetValue("st_blocks", out string blocks) ? int.Parse(blocks) : 0,
                NumberOfLinks = info.TryGetValue("st_nlink", out string links) ? int.Parse(links) : 0,
                LinkTarget = info.TryGetValue("LinkTarget", out string target) ? target : null,
                Modified = info.TryGetValue("st_mtime", out string modified) ? FromNanoseconds(modified) : default,
                BirthTime = info.TryGetValue("st_birthtime", out string birth) ? FromNanoseconds(birth) : default,
                FileType = info.TryGetValue("st_ifmt", out string type) ? type switch
                {
                    "S_IFREG" => AfcFileType.RegularFile,
                    "S_IFDIR" => AfcFileType.Directory,
                    "S_IFLNK" => AfcFileType.SymbolicLink,
                    _ => AfcFileType.Unknown,
                }
                : AfcFileType.Unknown,
            };
        }

        /// <summary>
        /// Lists the entries of a directory.
        /// </summary>
        /// <param name="path">The path of the directory.</param>
        /// <param name="cancellationToken">A cancellation token that allows the process to be cancelled.</param>
        /// <returns>The names of the entries, without <c>.</c> and <c>..</c>.</returns>
        public async Task<Collection<string>> ReadDirectory(string path, CancellationToken cancellationToken)
        {
            (_, byte[] payload) = await this.Run(ReadDirectoryOperation, PathData(path), null, cancellationToken).ConfigureAwait(false);
            return new Collection<string>(Strings(payload).Where(n => n != "." && n != "..").ToList());
        }

        /// <summary>
        /// Removes a file or an empty directory.
        /// </summary>
        /// <param name="path">The path to remove.</param>
        /// <param name="cancellationToken">A cancellation token that allows the process to be cancelled.</param>
        /// <returns>A <see cref="Task"/> which represents the asynchronous operation.</returns>
        public Task RemovePath(string path, CancellationToken cancellationToken)
        {
            return this.Run(RemovePathOperation, PathData(path), null, cancellationToken);
        }

        /// <summary>
        /// Uploads a folder and all it holds.
        /// </summary>
        /// <param name="source">The local folder.</param>
        /// <param name="destination">The path of the folder on the device.</param>
        /// <param name="progress">Receives the percentage of files done.</param>
        /// <param name="cancellationToken">A cancellation token that allows the process to be cancelled.</param>
        /// <returns>A <see cref="Task"/> which represents the asynchronous operation.</returns>
        public async Task UploadFolder(string source, string destination, IProgress<int> progress, CancellationToken cancellationToken)
        {
            AfcClientEventSource.Instance.UploadingFolder(source, destination);
            await this.CreateDirectoryIfRequired(destination, cancellationToken).ConfigureAwait(false);

            foreach (var directory in Directory.EnumerateDirectories(source, "*", SearchOption.AllDirectories))
            {
                await this.CreateDirectoryIfRequired(Combine(destination, Path.GetRelativePath(source, directory)), cancellationToken).ConfigureAwait(false);
            }

            var files = Directory.GetFiles(source, "*", SearchOption.AllDirectories);
            for (int i = 0; i < files.Length; i++)
            {
                await this.UploadFile(files[i], Combine(destination, Path.GetRelativePath(source, files[i])), null, cancellationToken).ConfigureAwait(false);
                progress?.Report((i + 1) * 100 / files.Length);
            }
        }

        /// <summary>
        /// Uploads a file, replacing the file at <paramref name="destination"/>.
        /// </summary>
        /// <param name="source">The local file.</param>
        /// <param name="destination">The path of the file on the device.</param>
        /// <param name="progress">Receives the percentage of bytes done.</param>
        /// <param name="cancellationToken">A cancellation token that allows the process to be cancelled.</param>
        /// <returns>A <see cref="Task"/> which represents the asynchronous operation.</returns>
        public async Task UploadFile(string source, string destination, IProgress<int> progress, CancellationToken cancellationToken)
        {
            AfcClientEventSource.Instance.UploadingFile(destination);

            using (var file = File.OpenRead(source))
            {
                AfcClientEventSource.Instance.OpeningFile(destination);
                ulong handle = await this.Open(destination, WriteTruncateMode, cancellationToken).ConfigureAwait(false);
                AfcClientEventSource.Instance.OpenedFile(destination, AfcStatus.Success);

                byte[] buffer = new byte[ChunkSize];
                long written = 0;
                int read;
                while ((read = await file.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false)) > 0)
                {
                    AfcClientEventSource.Instance.WritingFileChunk(destination, read);
                    (AfcStatus status, _, _) = await this.TryRun(FileWriteOperation, HandleData(handle), buffer.AsSpan(0, read).ToArray(), cancellationToken).ConfigureAwait(false);
                    AfcClientEventSource.Instance.WrittenFileChunk(destination, (uint)read, status);
                    ThrowOnError(status, destination);

                    written += read;
                    progress?.Report(file.Length == 0 ? 100 : (int)(written * 100 / file.Length));
                }

                AfcClientEventSource.Instance.ClosingFile(destination);
                await this.Run(FileCloseOperation, HandleData(handle), null, cancellationToken).ConfigureAwait(false);
                AfcClientEventSource.Instance.UploadedFile(destination);
            }
        }

        /// <summary>
        /// Downloads a file.
        /// </summary>
        /// <param name="source">The path of the file on the device.</param>
        /// <param name="destination">The stream to write the file to.</param>
        /// <param name="cancellationToken">A cancellation token that allows the process to be cancelled.</param>
        /// <returns>A <see cref="Task"/> which represents the asynchronous operation.</returns>
        public async Task DownloadFile(string source, Stream destination, CancellationToken cancellationToken)
        {
            if (destination == null)
            {
                throw new ArgumentNullException(nameof(destination));
            }

            ulong handle = await this.Open(source, ReadOnlyMode, cancellationToken).ConfigureAwait(false);

            byte[] request = new byte[16];
            BinaryPrimitives.WriteUInt64LittleEndian(request, handle);
            BinaryPrimitives.WriteUInt64LittleEndian(request.AsSpan(8), ChunkSize);

            while (true)
            {
                (_, byte[] data) = await this.Run(FileReadOperation, request, null, cancellationToken).ConfigureAwait(false);

                if (data.Length == 0)
                {
                    break;
                }

                await destination.WriteAsync(data, 0, data.Length, cancellationToken).ConfigureAwait(false);
            }

            await this.Run(FileCloseOperation, HandleData(handle), null, cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            this.stream.Dispose();
            this.semaphore.Dispose();
        }

        private static string Combine(string directory, string relativePath)
        {
            return directory.TrimEnd('/') + "/" + relativePath.Replace(Path.DirectorySeparatorChar, '/');
        }

        private static byte[] PathData(string path)
        {
            return Encoding.UTF8.GetBytes((path ?? throw new ArgumentNullException(nameof(path))) + "\0");
        }

        private static byte[] HandleData(ulong handle)
        {
            byte[] data = new byte[8];
            BinaryPrimitives.WriteUInt64LittleEndian(data, handle);
            return data;
        }

        private static string[] Strings(byte[] payload)
        {
            return Encoding.UTF8.GetString(payload).Split('\0', StringSplitOptions.RemoveEmptyEntries);
        }

        private static DateTime FromNanoseconds(string value)
        {
            return DateTimeOffset.FromUnixTimeMilliseconds(long.Parse(value) / 1000000).UtcDateTime;
        }

        private static void ThrowOnError(AfcStatus status, string path)
        {
            if (status != AfcStatus.Success)
            {
                throw new IOException($"The AFC operation on '{path}' failed: {status}.");
            }
        }

        private async Task<ulong> Open(string path, ulong mode, CancellationToken cancellationToken)
        {
            byte[] data = new byte[8];
            BinaryPrimitives.WriteUInt64LittleEndian(data, mode);
            (byte[] reply, _) = await this.Run(FileOpenOperation, data.Concat(PathData(path)).ToArray(), null, cancellationToken).ConfigureAwait(false);
            return BinaryPrimitives.ReadUInt64LittleEndian(reply);
        }

        private async Task<(byte[] Data, byte[] Payload)> Run(ulong operation, byte[] data, byte[] payload, CancellationToken cancellationToken)
        {
            (AfcStatus status, byte[] replyData, byte[] replyPayload) = await this.TryRun(operation, data, payload, cancellationToken).ConfigureAwait(false);
            ThrowOnError(status, Encoding.UTF8.GetString(data.Where(b => b >= 0x20).ToArray()));
            return (replyData, replyPayload);
        }

        private async Task<(AfcStatus Status, byte[] Data, byte[] Payload)> TryRun(ulong operation, byte[] data, byte[] payload, CancellationToken cancellationToken)
        {
            payload = payload ?? Array.Empty<byte>();

            await this.semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                byte[] packet = new byte[HeaderSize + data.Length + payload.Length];
                Magic.CopyTo(packet, 0);
                BinaryPrimitives.WriteUInt64LittleEndian(packet.AsSpan(8), (ulong)packet.Length);
                BinaryPrimitives.WriteUInt64LittleEndian(packet.AsSpan(16), (ulong)(HeaderSize + data.Length));
                BinaryPrimitives.WriteUInt64LittleEndian(packet.AsSpan(24), this.packetNumber++);
                BinaryPrimitives.WriteUInt64LittleEndian(packet.AsSpan(32), operation);
                data.CopyTo(packet, HeaderSize);
                payload.CopyTo(packet, HeaderSize + data.Length);

                await this.stream.WriteAsync(packet, 0, packet.Length, cancellationToken).ConfigureAwait(false);
                await this.stream.FlushAsync(cancellationToken).ConfigureAwait(false);

                byte[] header = new byte[HeaderSize];
                if (!await this.stream.TryReadAllAsync(header, cancellationToken).ConfigureAwait(false) || !header.AsSpan(0, 8).SequenceEqual(Magic))
                {
                    throw new IOException("The AFC service closed the connection or sent an invalid packet.");
                }

                long entireLength = (long)BinaryPrimitives.ReadUInt64LittleEndian(header.AsSpan(8));
                long thisLength = (long)BinaryPrimitives.ReadUInt64LittleEndian(header.AsSpan(16));
                ulong replyOperation = BinaryPrimitives.ReadUInt64LittleEndian(header.AsSpan(32));

                byte[] replyData = new byte[thisLength - HeaderSize];
                byte[] replyPayload = new byte[entireLength - thisLength];
                if (!await this.stream.TryReadAllAsync(replyData, cancellationToken).ConfigureAwait(false)
                    || !await this.stream.TryReadAllAsync(replyPayload, cancellationToken).ConfigureAwait(false))
                {
                    throw new IOException("The AFC service closed the connection.");
                }

                if (replyOperation == StatusOperation)
                {
                    return ((AfcStatus)BinaryPrimitives.ReadUInt64LittleEndian(replyData), replyData, replyPayload);
                }

                return (replyOperation == DataOperation || replyOperation == FileOpenResultOperation ? AfcStatus.Success : AfcStatus.UnknownPacketType, replyData, replyPayload);
            }
            finally
            {
                this.semaphore.Release();
            }
        }
    }
}
