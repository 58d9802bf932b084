namespace Dalrilor.Common.FFmpeg
{
    using System;
    using System.Threading;

    /// <summary>
    /// A first-in, first-out buffer of bytes between one writer and one reader, such as the H.264
    /// data of a device and the decoder which reads it. A read waits until data is written or the
    /// end of the data is marked; a write grows the buffer up to its maximum size, and then waits
    /// until the reader has made room.
    /// </summary>
    public class ByteBuffer : IDisposable
    {
        /// <summary>
        /// Protects the fields below; readers and writers wait on it for each other.
        /// </summary>
        private readonly object sync = new object();

        /// <summary>
        /// The largest size the buffer may grow to.
        /// </summary>
        private readonly int maximumSize;

        /// <summary>
        /// The ring which holds the data.
        /// </summary>
        private byte[] data;

        /// <summary>
        /// The position of the first unread byte in <see cref="data"/>.
        /// </summary>
        private int start;

        /// <summary>
        /// The number of unread bytes.
        /// </summary>
        private int count;

        /// <summary>
        /// Whether <see cref="WriteEnd"/> was called.
        /// </summary>
        private bool ended;

        /// <summary>
        /// Initializes a new instance of the <see cref="ByteBuffer"/> class, of 4 kilobytes which
        /// can grow to 1 megabyte.
        /// </summary>
        public ByteBuffer()
            : this(4 * 1024, 1024 * 1024)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ByteBuffer"/> class.
        /// </summary>
        /// <param name="initialSize">
        /// The initial size of the buffer.
        /// </param>
        /// <param name="maximumSize">
        /// The largest size the buffer may grow to.
        /// </param>
        public ByteBuffer(int initialSize, int maximumSize)
        {
            if (initialSize <= 0 || maximumSize < initialSize)
            {
                throw new ArgumentOutOfRangeException(nameof(initialSize));
            }

            this.data = new byte[initialSize];
            this.maximumSize = maximumSize;
            ByteBufferEventSource.Instance.AddGrow(initialSize);
        }

        /// <summary>
        /// Gets a value indicating whether the buffer has been disposed.
        /// </summary>
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Reads bytes, waiting until at least one byte is there or the end of the data is marked.
        /// </summary>
        /// <param name="buffer">The array to which the bytes are copied.</param>
        /// <param name="offset">The position in <paramref name="buffer"/> of the first byte.</param>
        /// <param name="count">The largest number of bytes to read.</param>
        /// <returns>The number of bytes read; 0 once all data before the end has been read.</returns>
        public int Read(byte[] buffer, int offset, int count)
        {
            return this.Read(buffer.AsSpan(offset, count));
        }

        /// <summary>
        /// Reads bytes, waiting until at least one byte is there or the end of the data is marked.
        /// </summary>
        /// <param name="buffer">The span to which the bytes are copied.</param>
        /// <returns>The number of bytes read; 0 once all data before the end has been read.</returns>
        public int Read(Span<byte> buffer)
        {
            lock (this.sync)
            {
                while (this.count == 0 && !this.ended && !this.IsDisposed)
                {
                    Monitor.Wait(this.sync);
                }

                this.EnsureNotDisposed();

                int read = Math.Min(buffer.Length, this.count);
                int first = Math.Min(read, this.data.Length - this.start);
                this.data.AsSpan(this.start, first).CopyTo(buffer);
                this.data.AsSpan(0, read - first).CopyTo(buffer.Slice(first));

                this.start = (this.start + read) % this.data.Length;
                this.count -= read;
                ByteBufferEventSource.Instance.AddRead(read);
                Monitor.PulseAll(this.sync);
                return read;
            }
        }

        /// <summary>
        /// Appends bytes.
        /// </summary>
        /// <param name="buffer">The array which holds the bytes.</param>
        /// <param name="offset">The position in <paramref name="buffer"/> of the first byte.</param>
        /// <param name="count">The number of bytes to append.</param>
        public void Write(byte[] buffer, int offset, int count)
        {
            this.Write(new ReadOnlySpan<byte>(buffer, offset, count));
        }

        /// <summary>
        /// Appends bytes, growing the buffer up to its maximum size and then waiting for the reader
        /// to make room.
        /// </summary>
        /// <param name="buffer">The bytes to append.</param>
        public void Write(ReadOnlySpan<byte> buffer)
        {
            lock (this.sync)
            {
                while (!buffer.IsEmpty)
                {
                    this.EnsureNotDisposed();

                    if (this.ended)
                    {
                        throw new InvalidOperationException("The end of the data has been written.");
                    }

                    if (this.count + buffer.Length > this.data.Length && this.data.Length < this.maximumSize)
                    {
                        this.Grow((int)Math.Min(this.maximumSize, Math.Max(this.data.Length * 2L, this.count + (long)buffer.Length)));
                    }

                    int free = this.data.Length - this.count;

                    if (free == 0)
                    {
                        Monitor.Wait(this.sync);
                        continue;
                    }

                    int written = Math.Min(free, buffer.Length);
                    int end = (this.start + this.count) % this.data.Length;
                    int first = Math.Min(written, this.data.Length - end);
                    buffer.Slice(0, first).CopyTo(this.data.AsSpan(end));
                    buffer.Slice(first, written - first).CopyTo(this.data);

                    this.count += written;
                    buffer = buffer.Slice(written);
                    ByteBufferEventSource.Instance.AddWrite(written);
                    Monitor.PulseAll(this.sync);
                }
            }
        }

        /// <summary>
        /// Marks the end of the data: once the data before it has been read, reads return 0.
        /// </summary>
        public void WriteEnd()
        {
            lock (this.sync)
            {
                this.ended = true;
                Monitor.PulseAll(this.sync);
            }
        }

        /// <summary>
        /// Releases the buffer; a reader or writer which is waiting gets an
        /// <see cref="ObjectDisposedException"/>.
        /// </summary>
        public void Dispose()
        {
            lock (this.sync)
            {
                this.IsDisposed = true;
                Monitor.PulseAll(this.sync);
            }
        }

        /// <summary>
        /// Moves the unread bytes to the start of a larger ring.
        /// </summary>
        /// <param name="size">The new size.</param>
        private void Grow(int size)
        {
            byte[] grown = new byte[size];
            int first = Math.Min(this.count, this.data.Length - this.start);
            Array.Copy(this.data, this.start, grown, 0, first);
            Array.Copy(this.data, 0, grown, first, this.count - first);

            this.data = grown;
            this.start = 0;
            ByteBufferEventSource.Instance.AddGrow(size);
        }

        private void EnsureNotDisposed()
        {
            if (this.IsDisposed)
            {
                throw new ObjectDisposedException(nameof(ByteBuffer));
            }
        }
    }
}
