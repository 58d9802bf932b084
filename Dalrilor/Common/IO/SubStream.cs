using System;
using System.IO;

namespace Dalrilor.Common.IO
{
    /// <summary>
    /// A view on a range of another, seekable <see cref="Stream"/>. Every read or write seeks the
    /// inner stream first (under a lock on it), so several views can share one inner stream.
    /// </summary>
    public class SubStream : Stream
    {
        private readonly Stream inner;
        private readonly long offset;
        private readonly long length;
        private readonly bool readOnly;
        private readonly bool leaveOpen;
        private long position;

        /// <summary>
        /// Initializes a new instance of the <see cref="SubStream"/> class.
        /// </summary>
        /// <param name="inner">The stream that holds the data.</param>
        /// <param name="offset">The offset in <paramref name="inner"/> at which the view starts.</param>
        /// <param name="length">The length of the view.</param>
        /// <param name="readOnly">Whether writes through the view are refused.</param>
        /// <param name="leaveOpen">Whether <paramref name="inner"/> stays open when the view is disposed.</param>
        public SubStream(Stream inner, long offset, long length, bool readOnly, bool leaveOpen)
        {
            if (inner == null)
            {
                throw new ArgumentNullException(nameof(inner));
            }

            if (!inner.CanSeek)
            {
                throw new ArgumentOutOfRangeException(nameof(inner), "The stream must be seekable");
            }

            if (offset < 0 || length < 0)
            {
                throw new ArgumentOutOfRangeException(offset < 0 ? nameof(offset) : nameof(length));
            }

            this.inner = inner;
            this.offset = offset;
            this.length = length;
            this.readOnly = readOnly;
            this.leaveOpen = leaveOpen;
        }

        /// <inheritdoc/>
        public override bool CanRead => this.inner.CanRead;

        /// <inheritdoc/>
        public override bool CanSeek => true;

        /// <inheritdoc/>
        public override bool CanWrite => !this.readOnly && this.inner.CanWrite;

        /// <inheritdoc/>
        public override long Length => this.length;

        /// <inheritdoc/>
        public override long Position
        {
            get { return this.position; }
            set { this.Seek(value, SeekOrigin.Begin); }
        }

        /// <inheritdoc/>
        public override void Flush()
        {
            if (this.CanWrite)
            {
                this.inner.Flush();
            }
        }

        /// <inheritdoc/>
        public override int Read(byte[] buffer, int offset, int count)
        {
            count = (int)Math.Min(count, this.length - this.position);

            if (count <= 0)
            {
                return 0;
            }

            lock (this.inner)
            {
                this.inner.Seek(this.offset + this.position, SeekOrigin.Begin);
                int read = this.inner.Read(buffer, offset, count);
                this.position += read;
                return read;
            }
        }

        /// <inheritdoc/>
        public override long Seek(long offset, SeekOrigin origin)
        {
            long target;

            switch (origin)
            {
                case SeekOrigin.Begin:
                    target = offset;
                    break;
                case SeekOrigin.Current:
                    target = this.position + offset;
                    break;
                case SeekOrigin.End:
                    target = this.length + offset;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(origin));
            }

            if (target < 0)
            {
                throw new IOException("An attempt was made to move the position before the beginning of the stream.");
            }

            this.position = target;
            return target;
        }

        /// <inheritdoc/>
        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc/>
        public override void Write(byte[] buffer, int offset, int count)
        {
            if (!this.CanWrite)
            {
                throw new NotSupportedException("The stream is read-only.");
            }

            if (this.position + count > this.length)
            {
                throw new IOException("Cannot write beyond the end of the sub stream.");
            }

            lock (this.inner)
            {
                this.inner.Seek(this.offset + this.position, SeekOrigin.Begin);
                this.inner.Write(buffer, offset, count);
                this.position += count;
            }
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            if (disposing && !this.leaveOpen)
            {
                this.inner.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
