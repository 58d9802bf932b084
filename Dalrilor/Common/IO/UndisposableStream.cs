using System;
using System.IO;

namespace Dalrilor.Common.IO
{
    /// <summary>
    /// Passes every call to an inner <see cref="Stream"/>, except <see cref="Stream.Dispose()"/>,
    /// which leaves the inner stream open.
    /// </summary>
    public class UndisposableStream : Stream
    {
        private readonly Stream inner;

        /// <summary>
        /// Initializes a new instance of the <see cref="UndisposableStream"/> class.
        /// </summary>
        /// <param name="inner">The stream to pass calls to.</param>
        public UndisposableStream(Stream inner)
        {
            if (inner == null)
            {
                throw new ArgumentNullException(nameof(inner));
            }

            this.inner = inner;
        }

        /// <inheritdoc/>
        public override bool CanRead => this.inner.CanRead;

        /// <inheritdoc/>
        public override bool CanSeek => this.inner.CanSeek;

        /// <inheritdoc/>
        public override bool CanWrite => this.inner.CanWrite;

        /// <inheritdoc/>
        public override long Length => this.inner.Length;

        /// <inheritdoc/>
        public override long Position
        {
            get { return this.inner.Position; }
            set { this.inner.Position = value; }
        }

        /// <inheritdoc/>
        public override void Flush()
        {
            this.inner.Flush();
        }

        /// <inheritdoc/>
        public override int Read(byte[] buffer, int offset, int count)
        {
            return this.inner.Read(buffer, offset, count);
        }

        /// <inheritdoc/>
        public override long Seek(long offset, SeekOrigin origin)
        {
            return this.inner.Seek(offset, origin);
        }

        /// <inheritdoc/>
        public override void SetLength(long value)
        {
            this.inner.SetLength(value);
        }

        /// <inheritdoc/>
        public override void Write(byte[] buffer, int offset, int count)
        {
            this.inner.Write(buffer, offset, count);
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            // The inner stream is only flushed; its owner disposes it.
            if (disposing)
            {
                this.inner.Flush();
            }

            base.Dispose(disposing);
        }
    }
}
