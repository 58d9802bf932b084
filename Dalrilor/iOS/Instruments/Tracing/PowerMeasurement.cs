/*
 * Decodes framed power samples from a byte stream: each frame is an 8-byte big-endian double of
 * seconds, then either a fixed-size payload or a 2-byte little-endian length and that many bytes.
 * PowerMeasurementReader<T> pulls bytes through a PipeReader, slices one frame and hands its
 * payload to a caller-supplied factory that builds T, giving a PowerMeasurement<T> with the
 * frame's Timestamp. The non-generic reader keeps the payload as raw bytes. Each Read decodes at
 * most one frame, so a caller reads repeatedly to drain a stream.
 */
namespace Dalrilor.iOS.Instruments.Tracing
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using System;
    using System.Buffers;
    using System.Buffers.Binary;
    using System.IO;
    using System.IO.Pipelines;
    using System.Threading;
    using System.Threading.Tasks;

    public class PowerMeasurement
    {
        /// <summary>
        /// Serialized to JSON by enum name rather than by number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public PowerMeasurementType Type { get; set; }

        /// <summary>
        /// The reader never sets this; a caller fills it, for example by adding Timestamp to a
        /// capture start time.
        /// </summary>
        public DateTimeOffset AbsoluteTime { get; set; }

        /// <summary>
        /// Seconds decoded from the frame's first 8 bytes.
        /// </summary>
        public TimeSpan Timestamp { get; set; }
    }

    /// <summary>
    /// ToArray copies the payload, so the result does not point into pipe memory that is released
    /// once the frame is consumed.
    /// </summary>
    public class PowerMeasurementReader : PowerMeasurementReader<byte[]>
    {
        public PowerMeasurementReader(Stream stream, int payloadSize)
            : base(stream, payloadSize, (memory) => memory.ToArray())
        {
        }
    }

    public class PowerMeasurementReader<T>
    {
        private readonly PipeReader reader;

        private readonly int payloadSize;
        private readonly Func<ReadOnlyMemory<byte>, T> factory;

        /// <summary>
        /// payloadSize 0 selects length-prefixed frames, 1 to 1024 selects fixed frames carrying
        /// that many payload bytes, and anything else throws.
        /// </summary>
        public PowerMeasurementReader(Stream stream, int payloadSize, Func<ReadOnlyMemory<byte>, T> factory)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            this.reader = PipeReader.Create(stream);
            this.factory = factory ?? throw new ArgumentNullException(nameof(factory));

            this.payloadSize = payloadSize;

            if (payloadSize < 0 || payloadSize > 1024)
            {
                throw new ArgumentOutOfRangeException(nameof(payloadSize));
            }
        }

        public async Task<PowerMeasurement<T>> Read(CancellationToken cancellationToken)
        {
            // Bytes needed before a frame can be decoded: 8 timestamp bytes plus the payload, or
            // plus the 2-byte length prefix when payloadSize is 0; payloadSize 16 gives 24, and 0
            // gives 10.
            int toRead = 8;

            if (this.payloadSize == 0)
            {
                toRead += 2;
            }
            else
            {
                toRead += this.payloadSize;
            }

            var readResult = await this.reader.ReadAsync(cancellationToken).ConfigureAwait(false);
            ReadOnlySequence<byte> buffer = readResult.Buffer;

            PowerMeasurement<T> measurement = null;

            // Runs until one frame is decoded or the pipe reports completion; completion without a
            // frame makes the method return null.
            while (measurement == null && !readResult.IsCompleted)
            {
                if (buffer.Length >= toRead)
                {
                    buffer = buffer.Slice(0, toRead);

                    ReadOnlyMemory<byte> memory = null;

                    // A frame split across segments is copied into one array so the fixed-offset
                    // reads below see contiguous bytes.
                    if (buffer.IsSingleSegment)
                    {
                        memory = buffer.First;
                    }
                    else
                    {
                        memory = buffer.ToArray();
                    }

                    measurement = new PowerMeasurement<T>();
                    // The 8 bytes are read big-endian as an Int64 and reinterpreted bit for bit as
                    // a double, not converted numerically.
                    measurement.Timestamp = TimeSpan.FromSeconds(BitConverter.Int64BitsToDouble(BinaryPrimitives.ReadInt64BigEndian(memory.Span)));

                    if (this.payloadSize > 0)
                    {
                        var payload = memory.Slice(8, this.payloadSize);
                        measurement.Payload = this.factory(payload);
                    }
                    else
                    {
                        var payload = memory.Slice(8, 2);
                        // Little-endian, unlike the timestamp: bytes 05 00 give 5, so the payload
                        // is bytes 10 to 14 and the frame spans 15 bytes.
                        ushort length = BinaryPrimitives.ReadUInt16LittleEndian(payload.Span);

                        // Slices the full read buffer rather than the 10-byte header slice,
                        // because the payload lies beyond toRead.
                        buffer = readResult.Buffer.Slice(10, length);
                        measurement.Payload = this.factory(buffer.First);
                    }

                    // Consumes exactly the decoded frame; any bytes after it stay in the pipe for
                    // the next Read.
                    this.reader.AdvanceTo(buffer.End);
                }
                else
                {
                    // There is no valid frame in the buffer yet
                    this.reader.AdvanceTo(buffer.Start, buffer.End);

                    // The preceding AdvanceTo consumed nothing but marked everything examined, so
                    // this waits for new bytes instead of returning the same buffer again.
                    readResult = await this.reader.ReadAsync(cancellationToken).ConfigureAwait(false);
                    buffer = readResult.Buffer;
                }
            }

            if (readResult.IsCompleted)
            {
                // The reader is completed only when the stream is exhausted, not after a frame is
                // decoded.
                this.reader.Complete();
            }

            return measurement;
        }
    }

    public class PowerMeasurement<T> : PowerMeasurement
    {
        public T Payload { get; set; }

        /// <inheritdoc/>
        public override string ToString()
        {
            // Payload is formatted with its own ToString, so a byte[] payload prints its type
            // name, not its contents.
            return $"{Timestamp}: {Type}: {Payload}";
        }
    }
}
