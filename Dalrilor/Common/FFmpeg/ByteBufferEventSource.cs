/*
 * Publishes six polling counters describing byte buffer activity, reachable through the static
 * Instance. Callers report each write, read and resize through AddWrite, AddRead and AddGrow,
 * which update int fields with Interlocked operations. Each PollingCounter reads its field through
 * a lambda whenever a listener samples it. The availableBytes field is shared: writes raise it and
 * reads lower it by the same byte count.
 */
namespace Dalrilor.Common.FFmpeg
{
    using System.Diagnostics.Tracing;
    using System.Threading;

    /// <summary>
    /// Generates counters for <see cref="ByteBuffer"/>.
    /// </summary>
    [EventSource(Name = EventSourceName)]
    public class ByteBufferEventSource : EventSource
    {
        /// <summary>
        /// The name listeners use to find this source; the EventSource attribute on the class also
        /// uses it.
        /// </summary>
        private const string EventSourceName = "Dalrilor-ByteBuffer";

        private readonly PollingCounter writesCounter;
        private readonly PollingCounter readsCounter;
        private readonly PollingCounter bytesWrittenCounter;
        private readonly PollingCounter bytesReadCounter;
        private readonly PollingCounter availableBytesCounter;
        private readonly PollingCounter bufferSizeCounter;

        /// <summary>
        /// Running totals kept as int, so Interlocked.Add wraps them past int.MaxValue rather than
        /// throwing.
        /// </summary>
        private int writes;
        private int reads;
        private int bytesWritten;
        private int bytesRead;
        private int availableBytes;
        private int bufferSize;

        /// <summary>
        /// Creates Instance before any static member is first used.
        /// </summary>
        static ByteBufferEventSource()
        {
            ByteBufferEventSource.Instance = new ByteBufferEventSource();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ByteBufferEventSource"/> class.
        /// </summary>
        public ByteBufferEventSource()
        {
            // Each lambda reads its field at poll time, so a counter shows the latest value rather
            // than the value at construction.
            this.writesCounter = new PollingCounter("write-operations", this, () => this.writes)
            {
                DisplayName = "The number of write operations",
                DisplayUnits = "#"
            };

            this.readsCounter = new PollingCounter("read-operations", this, () => reads)
            {
                DisplayName = "The number of read operations",
                DisplayUnits = "#"
            };

            this.bytesWrittenCounter = new PollingCounter("bytes-written", this, () => this.bytesWritten)
            {
                DisplayName = "The number of bytes written",
                DisplayUnits = "#"
            };

            this.bytesReadCounter = new PollingCounter("bytes-read", this, () => this.bytesRead)
            {
                DisplayName = "The number of bytes read",
                DisplayUnits = "#"
            };

            this.availableBytesCounter = new PollingCounter("available-bytes", this, () => this.availableBytes)
            {
                DisplayName = "The number of bytes available in the buffer",
                DisplayUnits = "#"
            };

            this.bufferSizeCounter = new PollingCounter("buffer-size", this, () => this.bufferSize)
            {
                DisplayName = "The size of the buffer",
                DisplayUnits = "#"
            };
        }

        public static ByteBufferEventSource Instance { get; private set; }

        #region Counters
        /// <summary>
        /// For example, AddWrite(100) followed by AddRead(40) leaves availableBytes at 60.
        /// </summary>
        public void AddWrite(int bytes)
        {
            Interlocked.Increment(ref this.writes);
            Interlocked.Add(ref this.bytesWritten, bytes);
            Interlocked.Add(ref this.availableBytes, bytes);
        }

        public void AddRead(int bytes)
        {
            Interlocked.Increment(ref this.reads);
            Interlocked.Add(ref this.bytesRead, bytes);
            Interlocked.Add(ref this.availableBytes, -bytes);
        }

        /// <summary>
        /// Replaces the value rather than adding to it, so the counter shows only the latest
        /// reported size.
        /// </summary>
        public void AddGrow(int size)
        {
            Interlocked.Exchange(ref this.bufferSize, size);
        }
        #endregion
    }
}
