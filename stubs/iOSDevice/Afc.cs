// Stand-in for an iOS device: the Apple File Conduit service over the stand-in's media tree.
// Packets: a 40-byte header ("CFA6LPAA", entire length, header+data length, packet number,
// operation; all little-endian 64-bit), the operation's data and a payload.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace iOSDevice
{
    /// <summary>
    /// One AFC connection.
    /// </summary>
    internal class Afc
    {
        private const ulong Status = 1;
        private const ulong Data = 2;
        private const ulong ReadDirectory = 3;
        private const ulong RemovePath = 8;
        private const ulong MakeDirectory = 9;
        private const ulong GetFileInfo = 10;
        private const ulong FileOpen = 13;
        private const ulong FileOpenResult = 14;
        private const ulong FileRead = 15;
        private const ulong FileWrite = 16;
        private const ulong FileClose = 20;

        private const ulong Success = 0;
        private const ulong UnknownPacketType = 6;
        private const ulong ObjectNotFound = 8;
        private const ulong ObjectIsDirectory = 9;
        private const ulong DirectoryNotEmpty = 33;

        private static readonly byte[] Magic = Encoding.ASCII.GetBytes("CFA6LPAA");

        private readonly DeviceState state;
        private readonly string root;
        private readonly Dictionary<ulong, (string Path, MemoryStream Content, bool Write)> handles = new Dictionary<ulong, (string, MemoryStream, bool)>();
        private ulong nextHandle = 1;

        /// <summary>
        /// Initializes a new instance of the <see cref="Afc"/> class.
        /// </summary>
        public Afc(DeviceState state, string root)
        {
            this.state = state;
            this.root = root;
        }

        /// <summary>
        /// Serves requests until the connection closes.
        /// </summary>
        public async Task Serve(Stream stream, CancellationToken cancellationToken)
        {
            while (true)
            {
                byte[] header = await DeviceStandIn.ReadExactly(stream, 40, cancellationToken).ConfigureAwait(false);
                if (header == null || !header.AsSpan(0, 8).SequenceEqual(Magic))
                {
                    return;
                }

                int entireLength = (int)BinaryPrimitives.ReadUInt64LittleEndian(header.AsSpan(8));
                int thisLength = (int)BinaryPrimitives.ReadUInt64LittleEndian(header.AsSpan(16));
                ulong number = BinaryPrimitives.ReadUInt64LittleEndian(header.AsSpan(24));
                ulong operation = BinaryPrimitives.ReadUInt64LittleEndian(header.AsSpan(32));

                byte[] data = await DeviceStandIn.ReadExactly(stream, thisLength - 40, cancellationToken).ConfigureAwait(false);
                byte[] payload = await DeviceStandIn.ReadExactly(stream, entireLength - thisLength, cancellationToken).ConfigureAwait(false);
                if (data == null || payload == null)
                {
                    return;
                }

                (ulong op, byte[] replyData, byte[] replyPayload) = this.Handle(operation, data, payload);
                Write(stream, number, op, replyData, replyPayload);
            }
        }

        private static (ulong, byte[], byte[]) Reply(ulong status)
        {
            byte[] data = new byte[8];
            BinaryPrimitives.WriteUInt64LittleEndian(data, status);
            return (Status, data, Array.Empty<byte>());
        }

        private static void Write(Stream stream, ulong number, ulong operation, byte[] data, byte[] payload)
        {
            byte[] packet = new byte[40 + data.Length + payload.Length];
            Magic.CopyTo(packet, 0);
            BinaryPrimitives.WriteUInt64LittleEndian(packet.AsSpan(8), (ulong)packet.Length);
            BinaryPrimitives.WriteUInt64LittleEndian(packet.AsSpan(16), (ulong)(40 + data.Length));
            BinaryPrimitives.WriteUInt64LittleEndian(packet.AsSpan(24), number);
            BinaryPrimitives.WriteUInt64LittleEndian(packet.AsSpan(32), operation);
            data.CopyTo(packet, 40);
            payload.CopyTo(packet, 40 + data.Length);
            stream.Write(packet, 0, packet.Length);
            stream.Flush();
        }

        private static byte[] Strings(IEnumerable<string> values)
        {
            return Encoding.UTF8.GetBytes(string.Concat(values.Select(v => v + "\0")));
        }

        private string PathOf(byte[] data, int offset)
        {
            string path = Encoding.UTF8.GetString(data, offset, data.Length - offset).TrimEnd('\0');
            return DeviceState.Normalize(this.root + "/" + path);
        }

        private (ulong, byte[], byte[]) Handle(ulong operation, byte[] data, byte[] payload)
        {
            lock (this.state)
            {
                switch (operation)
                {
                    case ReadDirectory:
                    {
                        string path = this.PathOf(data, 0);
                        if (!this.state.Directories.Contains(path))
                        {
                            return Reply(ObjectNotFound);
                        }

                        string prefix = path.Length == 0 ? string.Empty : path + "/";
                        var names = this.state.Directories.Concat(this.state.Files.Keys)
                            .Where(p => p.Length > prefix.Length && p.StartsWith(prefix, StringComparison.Ordinal) && p.IndexOf('/', prefix.Length) < 0)
                            .Select(p => p.Substring(prefix.Length))
                            .OrderBy(p => p, StringComparer.Ordinal);
                        return (Data, Array.Empty<byte>(), Strings(new[] { ".", ".." }.Concat(names)));
                    }

                    case GetFileInfo:
                    {
                        string path = this.PathOf(data, 0);
                        bool directory = this.state.Directories.Contains(path);
                        if (!directory && !this.state.Files.ContainsKey(path))
                        {
                            return Reply(ObjectNotFound);
                        }

                        long size = directory ? 64 : this.state.Files[path].Length;
                        // In this stub, st_mtime and st_birthtime are both the current time on
                        // every call, whereas a device's file system reports the times it stores
                        // for each file, so two queries of the same file give different values
                        // here.
                        string time = (DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() * 1000000).ToString();
                        return (Data, Array.Empty<byte>(), Strings(new[]
                        {
                            "st_size", size.ToString(), "st_blocks", ((size + 511) / 512).ToString(), "st_nlink", directory ? "2" : "1",
                            "st_ifmt", directory ? "S_IFDIR" : "S_IFREG", "st_mtime", time, "st_birthtime", time,
                        }));
                    }

                    case MakeDirectory:
                    {
                        string path = this.PathOf(data, 0);
                        string current = string.Empty;
                        foreach (var part in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
                        {
                            current = current.Length == 0 ? part : current + "/" + part;
                            this.state.Directories.Add(current);
                        }

                        return Reply(Success);
                    }

                    case RemovePath:
                    {
                        string path = this.PathOf(data, 0);
                        if (this.state.Files.Remove(path))
                        {
                            return Reply(Success);
                        }

                        if (!this.state.Directories.Contains(path) || path.Length == 0)
                        {
                            return Reply(ObjectNotFound);
                        }

                        if (this.state.Files.Keys.Concat(this.state.Directories).Any(p => p.StartsWith(path + "/", StringComparison.Ordinal)))
                        {
                            return Reply(DirectoryNotEmpty);
                        }

                        this.state.Directories.Remove(path);
                        return Reply(Success);
                    }

                    case FileOpen:
                    {
                        ulong mode = BinaryPrimitives.ReadUInt64LittleEndian(data);
                        string path = this.PathOf(data, 8);
                        bool write = mode != 1;

                        if (this.state.Directories.Contains(path))
                        {
                            return Reply(ObjectIsDirectory);
                        }

                        if (!this.state.Files.TryGetValue(path, out byte[] content) && !write)
                        {
                            return Reply(ObjectNotFound);
                        }

                        // Modes 3 (w) and 5 (w+) truncate; 2 (r+), 4 (a) and 6 (a+) keep the content.
                        var buffer = new MemoryStream();
                        if (content != null && mode != 3 && mode != 5)
                        {
                            buffer.Write(content, 0, content.Length);
                            buffer.Position = mode == 4 || mode == 6 ? buffer.Length : 0;
                        }

                        ulong handle = this.nextHandle++;
                        this.handles[handle] = (path, buffer, write);
                        byte[] reply = new byte[8];
                        BinaryPrimitives.WriteUInt64LittleEndian(reply, handle);
                        return (FileOpenResult, reply, Array.Empty<byte>());
                    }

                    case FileWrite:
                    {
                        if (!this.handles.TryGetValue(BinaryPrimitives.ReadUInt64LittleEndian(data), out var file))
                        {
                            return Reply(ObjectNotFound);
                        }

                        // In this stub, writes only reach the handle's own buffer, and the file
                        // tree gets them at FileClose. A GetFileInfo, a ReadDirectory size or a
                        // second open of the same path before that close still sees the old
                        // content, unlike a device's file system, where written data is visible
                        // before the file is closed.
                        file.Content.Write(payload, 0, payload.Length);
                        return Reply(Success);
                    }

                    case FileRead:
                    {
                        if (!this.handles.TryGetValue(BinaryPrimitives.ReadUInt64LittleEndian(data), out var file))
                        {
                            return Reply(ObjectNotFound);
                        }

                        byte[] buffer = new byte[(int)Math.Min(BinaryPrimitives.ReadUInt64LittleEndian(data.AsSpan(8)), int.MaxValue)];
                        int read = file.Content.Read(buffer, 0, buffer.Length);
                        return (Data, Array.Empty<byte>(), buffer.AsSpan(0, read).ToArray());
                    }

                    case FileClose:
                    {
                        ulong handle = BinaryPrimitives.ReadUInt64LittleEndian(data);
                        if (!this.handles.Remove(handle, out var file))
                        {
                            return Reply(ObjectNotFound);
                        }

                        if (file.Write)
                        {
                            this.state.Files[file.Path] = file.Content.ToArray();
                        }

                        return Reply(Success);
                    }

                    // Operations without a case above, such as seek, tell, rename or truncate,
                    // which the device's AFC service supports, all get status 6 from this stub.
                    default:
                        return Reply(UnknownPacketType);
                }
            }
        }
    }
}
