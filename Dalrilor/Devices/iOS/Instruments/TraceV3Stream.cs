using Dalrilor.iOS.Instruments.Dtx;
using K4os.Compression.LZ4;
using System;
using System.Buffers.Binary;
using System.IO;

namespace Dalrilor.Devices.iOS.Instruments
{
    /// <summary>
    /// Reads the payload of a compressed method result: a 4-byte little-endian length of the
    /// uncompressed data, followed by blocks that each start with a <see cref="TraceV3BlockType"/>
    /// marker. A compressed block holds its uncompressed and compressed sizes and LZ4 data, an
    /// uncompressed block its size and the data, and the end marker closes the stream.
    /// </summary>
    internal class TraceV3Stream : Stream
    {
        private readonly Stream stream;
        private readonly bool leaveOpen;
        private byte[] block = Array.Empty<byte>();
        private int blockOffset;
        private bool ended;
        private long length = -1;
        private long position;

        /// <summary>
        /// Initializes a new instance of the <see cref="TraceV3Stream"/> class.
        /// </summary>
        /// <param name="stream">The stream that holds the blocks.</param>
        /// <param name="leaveOpen">Whether <paramref name="stream"/> stays open when this stream is disposed.</param>
        public TraceV3Stream(Stream stream, bool leaveOpen)
        {
            this.stream = stream ?? throw new ArgumentNullException(nameof(stream));
            this.leaveOpen = leaveOpen;
        }

        /// <inheritdoc/>
        public override bool CanRead => true;

        /// <inheritdoc/>
        public override bool CanSeek => false;

        /// <inheritdoc/>
        public override bool CanWrite => false;

        /// <summary>
        /// Gets the length of the uncompressed data, as read by <see cref="ReadLength"/>.
        /// </summary>
        public override long Length
        {
            get
            {
                if (this.length < 0)
                {
                    throw new InvalidOperationException("The length has not been read yet.");
                }

                return this.length;
            }
        }

        /// <inheritdoc/>
        public override long Position
        {
            get => this.position;
            set => throw new NotSupportedException();
        }

        /// <summary>
        /// Reads the length of the uncompressed data, which precedes the first block.
        /// </summary>
        public void ReadLength()
        {
            this.length = this.ReadUInt32();
        }

        /// <inheritdoc/>
        public override int Read(byte[] buffer, int offset, int count)
        {
            while (this.blockOffset == this.block.Length)
            {
                if (this.ended || !this.ReadBlock())
                {
                    return 0;
                }
            }

            int read = Math.Min(count, this.block.Length - this.blockOffset);
            Buffer.BlockCopy(this.block, this.blockOffset, buffer, offset, read);
            this.blockOffset += read;
            this.position += read;
            return read;
        }

        /// <inheritdoc/>
        public override void Flush()
        {
        }

        /// <inheritdoc/>
        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc/>
        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc/>
        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            if (disposing && !this.leaveOpen)
            {
                this.stream.Dispose();
            }

            base.Dispose(disposing);
        }

        private bool ReadBlock()
        {
            var type = (TraceV3BlockType)this.ReadUInt32();

            switch (type)
            {
                case TraceV3BlockType.End:
                    this.ended = true;
                    return false;

                case TraceV3BlockType.Uncompressed:
                    this.block = this.ReadBytes((int)this.ReadUInt32());
                    break;

                case TraceV3BlockType.Compressed:
                    int uncompressedSize = (int)this.ReadUInt32();
                    byte[] compressed = this.ReadBytes((int)this.ReadUInt32());
                    this.block = new byte[uncompressedSize];
                    if (LZ4Codec.Decode(compressed, 0, compressed.Length, this.block, 0, uncompressedSize) != uncompressedSize)
                    {
                        throw new InstrumentsException("A compressed block did not decode to its stated size.");
                    }

                    break;

                default:
                    throw new InstrumentsException($"Unknown block type {(int)type:X8} in a compressed message.");
            }

            this.blockOffset = 0;
            return true;
        }

        private uint ReadUInt32()
        {
            return BinaryPrimitives.ReadUInt32LittleEndian(this.ReadBytes(4));
        }

        private byte[] ReadBytes(int count)
        {
            byte[] data = new byte[count];
            int total = 0;
            while (total < count)
            {
                int read = this.stream.Read(data, total, count - total);
                if (read == 0)
                {
                    throw new InstrumentsException($"Expected {count} bytes in a compressed message, but the message ended after {total}.");
                }

                total += read;
            }

            return data;
        }
    }
}
