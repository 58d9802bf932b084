using System;
using System.IO;
using System.IO.Compression;

namespace Dalrilor.Common.IO
{
    /// <summary>
    /// A <see cref="DeflateStream"/> which reports as its <see cref="Position"/> the number of
    /// uncompressed bytes read so far (a plain <see cref="DeflateStream"/> throws instead). The
    /// inner stream is disposed with this stream.
    /// </summary>
    public class DeflateStreamWithPosition : DeflateStream
    {
        private long position;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeflateStreamWithPosition"/> class.
        /// </summary>
        /// <param name="stream">The compressed data.</param>
        /// <param name="mode">Whether to compress or decompress.</param>
        public DeflateStreamWithPosition(Stream stream, CompressionMode mode)
            : base(stream, mode)
        {
        }

        /// <inheritdoc/>
        public override long Position
        {
            get { return this.position; }
            set { throw new NotSupportedException(); }
        }

        /// <inheritdoc/>
        /// <remarks>The other read methods of <see cref="Stream"/> end up here.</remarks>
        public override int Read(byte[] buffer, int offset, int count)
        {
            int read = base.Read(buffer, offset, count);
            this.position += read;
            return read;
        }
    }
}
