/*
 * Publishes decoder timing and throughput metrics through .NET EventCounters. Each of the four
 * stage methods writes an elapsed time in milliseconds to its duration EventCounter and atomically
 * increments an int count. That one count feeds two counters: a PollingCounter that reports the
 * running total, and an IncrementingPollingCounter that reports how much the count grew since the
 * previous poll. AddFramesPerPacket only writes a value and touches no count. Callers share the
 * instance built by the static constructor, and the counters are sampled only while a listener has
 * enabled this source.
 */
using System.Diagnostics.Tracing;
using System.Threading;

namespace Dalrilor.Common.FFmpeg
{
    [EventSource(Name = EventSourceName)]
    public class H264DecoderEventSource : EventSource
    {
        /// <summary>
        /// Listeners enable the counters by this source name, so changing it breaks any tool
        /// configured with the old name.
        /// </summary>
        private const string EventSourceName = "Dalrilor-H264-Decoder";

        private readonly PollingCounter readFramesCounter;
        private readonly PollingCounter sentPacketsCounter;
        private readonly PollingCounter receivedFramesCounter;
        private readonly PollingCounter processedPicturesCounter;

        /// <summary>
        /// Each rate counter reads the same field as its total counter above; for example, if
        /// readFramesCount goes from 100 to 130 between two polls, read-frames-rate shows 30 for
        /// that interval.
        /// </summary>
        private readonly IncrementingPollingCounter readFramesRateCounter;
        private readonly IncrementingPollingCounter sentPacketsRateCounter;
        private readonly IncrementingPollingCounter receivedFramesRateCounter;
        private readonly IncrementingPollingCounter processedPicturesRateCounter;

        /// <summary>
        /// Duration counters aggregate every value written between polls into statistics such as
        /// mean, minimum and maximum, so callers write one sample per operation rather than a
        /// running figure.
        /// </summary>
        private readonly EventCounter readFrameDurationCounter;
        private readonly EventCounter sendPacketDurationCounter;
        private readonly EventCounter receiveFrameDurationCounter;
        private readonly EventCounter processPictureDurationCounter;

        private readonly EventCounter framesPerPacketCounter;

        /// <summary>
        /// These totals start at zero and are only increased through Interlocked, so concurrent
        /// decoder threads do not lose increments; the polling lambdas read them without a lock.
        /// </summary>
        private int readFramesCount;
        private int sentPacketsCount;
        private int receivedFramesCount;
        private int processedPicturesCount;

        /// <summary>
        /// Runs once before Instance is first read, so Instance is set before any caller can use
        /// it.
        /// </summary>
        static H264DecoderEventSource()
        {
            H264DecoderEventSource.Instance = new H264DecoderEventSource();
        }

        public H264DecoderEventSource()
        {
            // The lambdas capture this instance, so each counter reports the fields of the object
            // that created it rather than those of Instance.
            this.readFramesCounter = new PollingCounter("read-frames", this, () => this.readFramesCount)
            {
                DisplayName = "Number of frames read",
                DisplayUnits = "#",
            };

            this.sentPacketsCounter = new PollingCounter("sent-packets", this, () => this.sentPacketsCount)
            {
                DisplayName = "Number of sent packets",
                DisplayUnits = "#",
            };

            this.receivedFramesCounter = new PollingCounter("received-frames", this, () => this.receivedFramesCount)
            {
                DisplayName = "Number of received frames",
                DisplayUnits = "#",
            };

            this.processedPicturesCounter = new PollingCounter("processed-pictures", this, () => this.processedPicturesCount)
            {
                DisplayName = "Number of processed pictures",
                DisplayUnits = "#",
            };

            this.readFramesRateCounter = new IncrementingPollingCounter("read-frames-rate", this, () => this.readFramesCount)
            {
                DisplayName = "Frame read rate",
                DisplayUnits = "#",
            };

            this.sentPacketsRateCounter = new IncrementingPollingCounter("sent-packets-rate", this, () => this.sentPacketsCount)
            {
                DisplayName = "Sent packets rate",
                DisplayUnits = "#",
            };

            this.receivedFramesRateCounter = new IncrementingPollingCounter("received-frames-rate", this, () => this.receivedFramesCount)
            {
                DisplayName = "Received frame rate",
                DisplayUnits = "#",
            };

            this.processedPicturesRateCounter = new IncrementingPollingCounter("processed-pictures-rate", this, () => this.processedPicturesCount)
            {
                DisplayName = "Picture processing rate",
                DisplayUnits = "#",
            };

            this.readFrameDurationCounter = new EventCounter("read-frame-duration", this)
            {
                DisplayName = "Time required to read a frame",
                DisplayUnits = "ms",
            };

            this.sendPacketDurationCounter = new EventCounter("send-packet-duration", this)
            {
                DisplayName = "Time required to send an packet",
                DisplayUnits = "ms",
            };

            this.receiveFrameDurationCounter = new EventCounter("receive-frame-duration", this)
            {
                DisplayName = "Time required to receive a frame",
                DisplayUnits = "ms",
            };

            this.processPictureDurationCounter = new EventCounter("process-picture-duration", this)
            {
                DisplayName = "Time required to process a picture",
                DisplayUnits = "ms",
            };

            this.framesPerPacketCounter = new EventCounter("frames-per-packet", this)
            {
                DisplayName = "Frames per packet",
                DisplayUnits = "#",
            };
        }

        public static H264DecoderEventSource Instance { get; private set; }

        /// <summary>
        /// Records one read operation: the increment is what both read-frames counters report,
        /// while the duration goes only to the duration counter. The three methods below follow the
        /// same pattern for their own stage.
        /// </summary>
        public void AddReadFrameDuration(double elapsedMilliseconds)
        {
            this.readFrameDurationCounter.WriteMetric(elapsedMilliseconds);

            Interlocked.Increment(ref this.readFramesCount);
        }

        public void AddSendPacketDuration(double elapsedMilliseconds)
        {
            this.sendPacketDurationCounter.WriteMetric(elapsedMilliseconds);

            Interlocked.Increment(ref this.sentPacketsCount);
        }

        public void AddReceiveFrameDuration(double elapsedMilliseconds)
        {
            this.receiveFrameDurationCounter.WriteMetric(elapsedMilliseconds);

            Interlocked.Increment(ref this.receivedFramesCount);
        }

        public void AddProcessPictureDuration(double elapsedMilliseconds)
        {
            this.processPictureDurationCounter.WriteMetric(elapsedMilliseconds);

            Interlocked.Increment(ref this.processedPicturesCount);
        }

        /// <summary>
        /// No count is incremented here, so frames-per-packet has no total or rate counter and only
        /// aggregates the values written in each polling interval.
        /// </summary>
        public void AddFramesPerPacket(int frameCount)
        {
            this.framesPerPacketCounter.WriteMetric(frameCount);
        }
    }
}
