namespace Dalrilor.Common.FFmpeg
{
    using System;
    using System.IO;
    using Dalrilor.Multimedia;

    /// <summary>
    /// Represents a <see cref="Stream"/> to a <see cref="ByteBuffer"/>. This allows
    /// existing methods, which require a stream as the input data, to read from a
    /// <see cref="ByteBuffer"/>.
    /// </summary>
    public class ByteBufferStream : Stream
    {
        /// <summary>The <see cref="ByteBuffer"/> which contains the underlying data for this stream.</summary>
        private readonly ByteBuffer buffer;

        /// <summary>Whether this stream owns <see cref="buffer"/>.</summary>
        private readonly bool ownsBuffer;

        /// <summary>
        /// Initializes a new instance of the <see cref="ByteBufferStream"/> class.
        /// </summary>
        public ByteBufferStream()
            : this(new ByteBuffer(), true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ByteBufferStream"/> class.
        /// </summary>
        /// <param name="buffer">
        /// The <see cref="ByteBuffer"/> which contains the underlying data for this stream.
        /// </param>
        /// <param name="ownsBuffer">
        /// Whether this stream owns <paramref name="buffer"/>.
        /// </param>
        public ByteBufferStream(ByteBuffer buffer, bool ownsBuffer = false)
        {
            this.buffer = buffer ?? throw new ArgumentNullException(nameof(buffer));
            // The parameterless constructor passes true, but this one defaults to false, so a
            // buffer supplied by the caller is left open when the stream is disposed unless
            // ownership is asked for.
            this.ownsBuffer = ownsBuffer;
        }

        /// <inheritdoc/>
        public override bool CanRead => true;

        /// <inheritdoc/>
        public override bool CanSeek => false;

        /// <inheritdoc/>
        public override bool CanWrite => true;

        /// <inheritdoc/>
        public override long Length => throw new NotSupportedException();

        /// <inheritdoc/>
        public override long Position
        {
            // CanSeek is false, so by the Stream contract Length, Position, Seek and SetLength
            // throw NotSupportedException.
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        /// <inheritdoc/>
        public override void Flush()
        {
            // Writes go straight into the buffer, so there is nothing to flush.
        }

        /// <inheritdoc/>
        public override int Read(byte[] buffer, int offset, int count)
        {
            // Both Read overloads forward directly, so span reads skip the base Stream default,
            // which rents an array and copies through it.
            return this.buffer.Read(buffer, offset, count);
        }

        /// <inheritdoc/>
        public override int Read(Span<byte> buffer)
        {
            return this.buffer.Read(buffer);
        }

        /// <inheritdoc/>
        public override void Write(byte[] buffer, int offset, int count)
        {
            // Both Write overloads forward directly, for the same reason as the Read overloads.
            this.buffer.Write(buffer, offset, count);
        }

        /// <inheritdoc/>
        public override void Write(ReadOnlySpan<byte> buffer)
        {
            this.buffer.Write(buffer);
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
        protected override void Dispose(bool disposing)
        {
            // Only an owned buffer is touched, and the IsDisposed check makes a second Dispose
            // harmless. WriteEnd runs before Dispose, so the end of the data is marked while the
            // buffer is still usable.
            if (this.ownsBuffer && !this.buffer.IsDisposed)
            {
                this.buffer.WriteEnd();
                this.buffer.Dispose();
            }

            // Runs whether or not the buffer was owned.
            base.Dispose(disposing);
        }
    }
}
