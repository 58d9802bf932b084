using System;
using System.Buffers.Binary;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Devices.iOS.Instruments
{
    /// <summary>
    /// Reads one DTX packet from an underlying stream: the first read takes the 32-byte packet
    /// header, after which the stream yields the packet's payload (the message header, the
    /// auxiliary data and the payload object) and then ends.
    /// </summary>
    public class PacketStream : Stream
    {
        private readonly Stream stream;
        private bool headerRead;
        private long length;
        private long position;

        /// <summary>
        /// Initializes a new instance of the <see cref="PacketStream"/> class.
        /// </summary>
        /// <param name="stream">
        /// The stream the packet is read from.
        /// </param>
        public PacketStream(Stream stream)
        {
            this.stream = stream ?? throw new ArgumentNullException(nameof(stream));
        }

        /// <summary>
        /// Gets the header of the packet; <see langword="null"/> until it has been read, or when the
        /// underlying stream ended before a header.
        /// </summary>
        public PacketHeader? Header { get; private set; }

        /// <inheritdoc/>
        public override bool CanRead => true;

        /// <inheritdoc/>
        public override bool CanSeek => false;

        /// <inheritdoc/>
        public override bool CanWrite => false;

        /// <inheritdoc/>
        public override long Length => this.length;

        /// <inheritdoc/>
        public override long Position
        {
            get => this.position;
            set => throw new NotSupportedException();
        }

        /// <inheritdoc/>
        public override int Read(byte[] buffer, int offset, int count)
        {
            return this.ReadAsync(buffer, offset, count, CancellationToken.None).GetAwaiter().GetResult();
        }

        /// <inheritdoc/>
        public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            if (!this.headerRead)
            {
                this.headerRead = true;
                byte[] data = new byte[PacketHeader.StructSize];
                if (await this.stream.TryReadAllAsync(data, 0, data.Length, cancellationToken).ConfigureAwait(false) != data.Length)
                {
                    return 0;
                }

                var header = new PacketHeader()
                {
                    Magic = BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(0)),
                    HeaderSize = BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(4)),
                    PacketIndex = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(8)),
                    TotalPackets = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(10)),
                    PayloadSize = BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(12)),
                    ConversationIndex = BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(16)),
                    IsReply = BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(20)) != 0,
                    Channel = BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(24)),
                    ExpectsReply = BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(28)) != 0,
                };

                if (header.Magic != PacketHeader.PacketMagicValue && header.Magic != PacketHeader.PacketMagicValue2)
                {
                    throw new InstrumentsException($"The packet has an invalid magic value 0x{header.Magic:X}.");
                }

                if (header.TotalPackets > 1)
                {
                    throw new InstrumentsException("Fragmented DTX messages are not supported.");
                }

                this.Header = header;
                this.length = header.PayloadSize;
            }

            if (this.Header == null)
            {
                return 0;
            }

            int toRead = (int)Math.Min(count, this.length - this.position);
            if (toRead == 0)
            {
                return 0;
            }

            int read = await this.stream.ReadAsync(buffer, offset, toRead, cancellationToken).ConfigureAwait(false);
            this.position += read;
            return read;
        }

        /// <inheritdoc/>
        public override void Flush()
        {
        }

        /// <inheritdoc/>
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

        /// <inheritdoc/>
        public override void SetLength(long value) => throw new NotSupportedException();

        /// <inheritdoc/>
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    }
}
