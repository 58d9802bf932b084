using Claunia.PropertyList;
using Dalrilor.Devices.iOS.Managed.MuxerMessages;
using System;
using System.Buffers.Binary;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Devices.iOS.Managed
{
    /// <summary>
    /// Reads and writes the messages of the usbmuxd protocol (a 16-byte little-endian
    /// <see cref="MuxerHeader"/> followed by a property list), and the big-endian integers of the
    /// device services.
    /// </summary>
    public static class MuxerStreamExtensions
    {
        private static int tag;

        /// <summary>
        /// Writes a message to the muxer.
        /// </summary>
        /// <param name="stream">
        /// The <see cref="Stream"/> to the muxer.
        /// </param>
        /// <param name="message">
        /// The message to write.
        /// </param>
        /// <param name="format">
        /// The encoding of the property list.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the running task.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public static async Task WriteMuxerMessageAsync(this Stream stream, Message message, PListFormat format, CancellationToken cancellationToken)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            NSDictionary plist = Webkit.Mapper.ToPlist(Webkit.Mapper.ToDictionary(message, true));
            byte[] payload = format == PListFormat.Binary ? BinaryPropertyListWriter.WriteToArray(plist) : Encoding.UTF8.GetBytes(plist.ToXmlPropertyList());

            var header = new MuxerHeader
            {
                Length = (uint)(MuxerHeader.Size + payload.Length),
                Version = 1,
                Message = MuxerMessageType.Plist,
                Tag = (uint)Interlocked.Increment(ref tag),
            };

            byte[] packet = new byte[header.Length];
            BinaryPrimitives.WriteUInt32LittleEndian(packet.AsSpan(0), header.Length);
            BinaryPrimitives.WriteUInt32LittleEndian(packet.AsSpan(4), header.Version);
            BinaryPrimitives.WriteUInt32LittleEndian(packet.AsSpan(8), (uint)header.Message);
            BinaryPrimitives.WriteUInt32LittleEndian(packet.AsSpan(12), header.Tag);
            payload.CopyTo(packet, MuxerHeader.Size);

            await stream.WriteAsync(packet, 0, packet.Length, cancellationToken).ConfigureAwait(false);
            await stream.FlushAsync(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads a message from the muxer.
        /// </summary>
        /// <param name="stream">
        /// The <see cref="Stream"/> to the muxer.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the running task.
        /// </param>
        /// <returns>
        /// The message, or <see langword="null"/> when the stream ended.
        /// </returns>
        internal static async Task<MuxerMessage> ReadMuxerMessageAsync(this Stream stream, CancellationToken cancellationToken)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            byte[] headerData = new byte[MuxerHeader.Size];

            if (!await stream.TryReadAllAsync(headerData, cancellationToken).ConfigureAwait(false))
            {
                return null;
            }

            var header = new MuxerHeader
            {
                Length = BinaryPrimitives.ReadUInt32LittleEndian(headerData.AsSpan(0)),
                Version = BinaryPrimitives.ReadUInt32LittleEndian(headerData.AsSpan(4)),
                Message = (MuxerMessageType)BinaryPrimitives.ReadUInt32LittleEndian(headerData.AsSpan(8)),
                Tag = BinaryPrimitives.ReadUInt32LittleEndian(headerData.AsSpan(12)),
            };

            if (header.Length < MuxerHeader.Size)
            {
                throw new InvalidDataException($"The muxer message length {header.Length} is not valid.");
            }

            byte[] payload = new byte[header.Length - MuxerHeader.Size];

            if (!await stream.TryReadAllAsync(payload, cancellationToken).ConfigureAwait(false))
            {
                return null;
            }

            return new MuxerMessage { Header = header, Payload = payload };
        }

        /// <summary>
        /// Reads a message from the muxer and maps it to <typeparamref name="T"/>.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the message.
        /// </typeparam>
        /// <param name="stream">
        /// The <see cref="Stream"/> to the muxer.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the running task.
        /// </param>
        /// <returns>
        /// The message.
        /// </returns>
        /// <exception cref="MuxerException">
        /// The muxer closed the connection before it replied.
        /// </exception>
        public static async Task<T> ReadMuxerMessageAsync<T>(this Stream stream, CancellationToken cancellationToken)
        {
            MuxerMessage message = await stream.ReadMuxerMessageAsync(cancellationToken).ConfigureAwait(false);

            if (message == null)
            {
                throw new MuxerException("The muxer closed the connection before it replied.");
            }

            return message.AsPoco<T>();
        }

        /// <summary>
        /// Reads a 32-bit big-endian integer.
        /// </summary>
        /// <param name="stream">
        /// The <see cref="Stream"/> to read from.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the running task.
        /// </param>
        /// <returns>
        /// The integer, or <see langword="null"/> when the stream ended first.
        /// </returns>
        public static async Task<int?> ReadInt32BigEndianAsync(this Stream stream, CancellationToken cancellationToken)
        {
            byte[] data = new byte[4];

            if (!await stream.TryReadAllAsync(data, cancellationToken).ConfigureAwait(false))
            {
                return null;
            }

            return BinaryPrimitives.ReadInt32BigEndian(data);
        }

        /// <summary>
        /// Writes a 32-bit big-endian integer.
        /// </summary>
        /// <param name="stream">
        /// The <see cref="Stream"/> to write to.
        /// </param>
        /// <param name="value">
        /// The value to write.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the running task.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public static Task WriteInt32BigEndianAsync(this Stream stream, int value, CancellationToken cancellationToken)
        {
            byte[] data = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(data, value);
            return stream.WriteAsync(data, 0, data.Length, cancellationToken);
        }

        /// <summary>
        /// Fills <paramref name="buffer"/> from the stream.
        /// </summary>
        /// <param name="stream">
        /// The <see cref="Stream"/> to read from.
        /// </param>
        /// <param name="buffer">
        /// The buffer to fill.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the running task.
        /// </param>
        /// <returns>
        /// <see langword="true"/> when the buffer was filled; <see langword="false"/> when the
        /// stream ended first.
        /// </returns>
        public static async Task<bool> TryReadAllAsync(this Stream stream, byte[] buffer, CancellationToken cancellationToken)
        {
            int offset = 0;

            while (offset < buffer.Length)
            {
                int read = await stream.ReadAsync(buffer, offset, buffer.Length - offset, cancellationToken).ConfigureAwait(false);

                if (read == 0)
                {
                    return false;
                }

                offset += read;
            }

            return true;
        }
    }
}
