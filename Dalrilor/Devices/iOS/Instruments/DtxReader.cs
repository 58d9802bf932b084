using Claunia.PropertyList;
using Dalrilor.Common.IO;
using Dalrilor.iOS.Instruments.Dtx;
using System;
using System.Buffers;
using System.Buffers.Binary;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;

namespace Dalrilor.Devices.iOS.Instruments
{
    /// <summary>
    /// Reads messages from the DTX (Distributed Test eXecution) protocol of instruments.
    /// </summary>
    internal class DtxReader : IDisposable
    {
        /// <summary>
        /// Owned only when leaveOpen is false; Dispose closes it in that case and leaves it to the
        /// caller otherwise.
        /// </summary>
        private readonly Stream stream;
        private readonly bool leaveOpen;
        /// <summary>
        /// Shared scratch space for the fixed-size headers and scalar entries, which are at most 16
        /// bytes; a reader must not be used by two reads at once.
        /// </summary>
        private readonly byte[] buffer = new byte[16];

        /// <summary>
        /// Initializes a new instance of the <see cref="DtxReader"/> class.
        /// </summary>
        /// <param name="stream">
        /// A stream from which to read.
        /// </param>
        public DtxReader(Stream stream)
            : this(stream, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DtxReader"/> class.
        /// </summary>
        /// <param name="stream">
        /// A stream from which to read.
        /// </param>
        /// <param name="leaveOpen">
        /// <see langword="true"/> to leave the underlying stream open when disposing; otherwise <see langword="false"/>.
        /// </param>
        public DtxReader(Stream stream, bool leaveOpen)
        {
            this.stream = stream ?? throw new ArgumentNullException(nameof(stream));
            this.leaveOpen = leaveOpen;
        }

        public Stream BaseStream => stream;

        /// <summary>
        /// Read a DTX message from a stream.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="System.Threading.CancellationToken"/> which can be used to cancel the asynchronous operation.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which return a <see cref="DtxMessage"/> object
        /// when the operation is complete.
        /// </returns>
        public async Task<DtxMessage> ReadDtxMessageAsync(System.Threading.CancellationToken cancellationToken)
        {
            // Each call wraps the underlying stream in a fresh PacketStream, so one packet is
            // consumed per message.
            var packetStream = this.ReadPacket();
            var message = new DtxMessage();

            // A zero-length read makes the packet stream read its header; a null header afterwards
            // means no packet was available.
            await packetStream.ReadAsync(Array.Empty<byte>(), 0, 0, cancellationToken).ConfigureAwait(false);

            if (packetStream.Header == null)
            {
                return null;
            }

            message.RawPacketHeader = packetStream.Header.Value;
            message.IsReply = message.RawPacketHeader.IsReply;
            message.ExpectsReply = message.RawPacketHeader.ExpectsReply;
            message.Channel = message.RawPacketHeader.Channel;
            message.ConversationIndex = message.RawPacketHeader.ConversationIndex;

            // Read the message header
            int bytes = await packetStream.TryReadAllAsync(this.buffer, 0, 16, cancellationToken).ConfigureAwait(false);

            if (bytes != 16)
            {
                return null;
            }

            message.RawMessageHeader = MemoryMarshal.Read<DtxMessageHeader>(this.buffer.AsSpan(0, 16));

            // The packet must hold exactly the message header plus Size bytes, so a mismatch means
            // the two headers disagree.
            if (packetStream.Length != message.RawMessageHeader.Size + 16u)
            {
                throw new InstrumentsException($"The length of the packet stream does not match the length of the packet");
            }

            if (!Enum.IsDefined(typeof(ReplyExpectation), message.RawMessageHeader.ExpectsReply))
            {
                throw new InstrumentsException($"An invalid reply expectation was sent {message.RawMessageHeader.ExpectsReply}.");
            }

            if (message.RawMessageHeader.Padding1 != 0 || message.RawMessageHeader.Padding2 != 0)
            {
                throw new InstrumentsException("Padding which should be 0 was not empty");
            }

            message.MessageType = message.RawMessageHeader.MessageType;

            switch (message.RawMessageHeader.MessageType)
            {
                case DtxMessageType.InvokeMethodRequest:
                case DtxMessageType.InvokeMethodResult:
                case DtxMessageType.BinaryInvokeMethodResult:
                case DtxMessageType.CompressedInvokeMethodResult:
                    // PayloadStart counts the auxiliary block; zero means there are no auxiliary
                    // entries and the payload follows the message header directly.
                    if (message.RawMessageHeader.PayloadStart > 0)
                    {
                        // There's a payload.

                        // Read the payload header
                        bytes = await packetStream.TryReadAllAsync(buffer, 0, 16, cancellationToken).ConfigureAwait(false);

                        if (bytes != 16)
                        {
                            throw new InstrumentsException("Could not read the message header.");
                        }

                        var dataBlockHeader = MemoryMarshal.Read<DataBlockHeader>(buffer.AsSpan(0, 16));

                        int dataBlockBytes = 0;
                        // Entries are read until their summed sizes reach the block length: 8
                        // bytes of entry header plus 4 for UInt32, 8 for UInt64, or 4 plus the
                        // data for a plist.
                        while ((ulong)dataBlockBytes < dataBlockHeader.Length)
                        {
                            bytes = await packetStream.TryReadAllAsync(buffer, 0, 8, cancellationToken).ConfigureAwait(false);

                            if (bytes != 8)
                            {
                                throw new InstrumentsException("Could not read the message header.");
                            }

                            var dataEntryHeader = MemoryMarshal.Read<DataEntryHeader>(buffer.AsSpan(0, 8));
                            dataBlockBytes += 8;

                            // Every entry header must carry the value 10 here; any other value
                            // aborts the whole message.
                            if (dataEntryHeader.Magic != DataEntryHeader.MagicValue)
                            {
                                throw new InstrumentsException();
                            }

                            if (dataEntryHeader.Type == DataEntryType.Plist)
                            {
                                bytes = await packetStream.TryReadAllAsync(this.buffer, 0, 4, cancellationToken).ConfigureAwait(false);

                                if (bytes != 4)
                                {
                                    throw new InstrumentsException();
                                }

                                uint rawPlistLength = BinaryPrimitives.ReadUInt32LittleEndian(this.buffer.AsSpan(0, 4));

                                // Checked before the cast to int so an oversized length cannot
                                // wrap negative or read past this packet.
                                if (rawPlistLength > packetStream.Length - packetStream.Position)
                                {
                                    throw new InstrumentsException($"The plist length {rawPlistLength} exceeds the remaining length of the packet.");
                                }

                                int plistLength = (int)rawPlistLength;

                                var plistObject = await ReadPlistObject(packetStream, plistLength, cancellationToken).ConfigureAwait(false);
                                message.AuxiliaryObjects.Add(plistObject);
                                dataBlockBytes += 4;
                                dataBlockBytes += plistLength;

                            }
                            else if (dataEntryHeader.Type == DataEntryType.UInt32)
                            {
                                bytes = await packetStream.TryReadAllAsync(this.buffer, 0, 4, cancellationToken).ConfigureAwait(false);

                                if (bytes != 4)
                                {
                                    throw new InstrumentsException();
                                }

                                uint value = BinaryPrimitives.ReadUInt32LittleEndian(this.buffer.AsSpan(0, 4));
                                message.AuxiliaryObjects.Add(new NSNumber((long)value));
                                dataBlockBytes += 4;
                            }
                            else if (dataEntryHeader.Type == DataEntryType.UInt64)
                            {
                                bytes = await packetStream.TryReadAllAsync(this.buffer, 0, 8, cancellationToken).ConfigureAwait(false);

                                if (bytes != 8)
                                {
                                    throw new InstrumentsException();
                                }

                                var value = BinaryPrimitives.ReadUInt64LittleEndian(this.buffer.AsSpan(0, 8));
                                // Stored as a double, so values above 2^53 lose precision.
                                message.AuxiliaryObjects.Add(new NSNumber((double)value));
                                dataBlockBytes += 8;
                            }
                            else
                            {
                                throw new InstrumentsException();
                            }
                        }
                    }

                    // After the auxiliary entries the stream must sit exactly at PayloadStart past
                    // the 16-byte header; any drift means the block length was wrong.
                    if (packetStream.Position != message.RawMessageHeader.PayloadStart + 16u)
                    {
                        throw new InstrumentsException();
                    }

                    // With the auxiliary headers received, we can read the payload object.
                    // The payload length is the length of the stream - the sum of the auxiliary field readers - 16 bytes for the message header.
                    message.PayloadObject = await ReadPayloadObject(message.RawMessageHeader, packetStream, cancellationToken).ConfigureAwait(false);
                    break;
                case DtxMessageType.Error:
                    // An error message carrying auxiliary entries is rejected rather than parsed.
                    if (message.RawMessageHeader.PayloadStart > 0)
                    {
                        // Not sure if there can be auxiliary messages when there is an error.
                        // Until I'm certain, throw an exception.
                        throw new InstrumentsException();
                    }

                    // With the auxiliary headers received, we can read the payload object.
                    // The payload length is the length of the stream - the sum of the auxiliary field readers - 16 bytes for the message header.
                    message.PayloadObject = await ReadPayloadObject(message.RawMessageHeader, packetStream, cancellationToken).ConfigureAwait(false);
                    break;
                case DtxMessageType.MethodCompleted:
                    break;
                case DtxMessageType.CloseChannel:
                    break;
                default:
                    throw new NotSupportedException();
            }

            return message;
        }

        /// <summary>
        /// Creates a stream which reads a single DTX packet from the underlying stream.
        /// </summary>
        /// <returns>
        /// A <see cref="PacketStream"/> object
        /// which reads the packet.
        /// </returns>
        /// <remarks>
        /// <para>
        /// See also: http://www.opensource.apple.com/source/CoreFoundation/CoreFoundation-550/CFBinaryPList.c
        /// and https://github.com/libimobiledevice/libimobiledevice/blob/master/src/dtx_service.c#L1493
        /// </para>
        /// </remarks>
        public PacketStream ReadPacket()
        {
            return new PacketStream(this.stream);
        }

        public void Dispose()
        {
            if (!this.leaveOpen)
            {
                this.stream.Dispose();
            }
        }

        /// <summary>
        /// Payload length is Size minus PayloadStart, e.g. Size 120 with PayloadStart 40 leaves an
        /// 80-byte payload object.
        /// </summary>
        static async Task<NSObject> ReadPayloadObject(DtxMessageHeader messageHeader, Stream payloadStream, System.Threading.CancellationToken cancellationToken)
        {
            // With the auxiliary headers received, we can read the payload object.
            // The payload length is the length of the stream - the sum of the auxiliary field readers - 16 bytes for the message header.
            if (messageHeader.PayloadStart > messageHeader.Size || messageHeader.Size - messageHeader.PayloadStart > int.MaxValue)
            {
                throw new InstrumentsException($"The payload start {messageHeader.PayloadStart} does not fit within the message size {messageHeader.Size}.");
            }

            int payloadObjectLength = (int)(messageHeader.Size - messageHeader.PayloadStart);
            NSObject payloadObject = null;

            if (messageHeader.MessageType == DtxMessageType.CompressedInvokeMethodResult)
            {
                // Compressed results are read through TraceV3Stream: its length is read first,
                // then the plist, then one trailing byte.
                using var traceStream = new TraceV3Stream(payloadStream, leaveOpen: false);
                traceStream.ReadLength();
                payloadObject = await ReadPlistObject(traceStream, (int)traceStream.Length, cancellationToken).ConfigureAwait(false);
                traceStream.Read(new byte[1], 0, 1);
            }
            else if (messageHeader.MessageType == DtxMessageType.BinaryInvokeMethodResult)
            {
                // With binary messages, don't attempt to parse the binary as plist objects.
                // Instead, determine whether the message is a plist binary or not - if it is,
                // we can parse the plist, otherwise we return the raw bytes as a NSData.
                var buffer = new byte[payloadObjectLength];
                int read;
                int totalRead = 0;

                while (totalRead < payloadObjectLength && (read = await payloadStream.ReadAsync(buffer, totalRead, payloadObjectLength - totalRead, cancellationToken).ConfigureAwait(false)) > 0)
                {
                    totalRead += read;
                }
                // Only payloads starting with the ASCII bytes "bplist" are parsed; shorter
                // payloads cannot match and are kept as raw bytes.
                var signature = payloadObjectLength >= 6 ? Encoding.ASCII.GetString(buffer, 0, 6) : null;

                if (signature == "bplist")
                {
                    using var binaryStream = new MemoryStream(buffer);
                    payloadObject = await ReadPlistObject(binaryStream, payloadObjectLength, cancellationToken).ConfigureAwait(false);
                }
                else
                {
                    // Return the raw bytes
                    payloadObject = new NSData(buffer);
                }
            }
            else
            {
                payloadObject = await ReadPlistObject(payloadStream, payloadObjectLength, cancellationToken).ConfigureAwait(false);
            }

            return payloadObject;
        }

        static async Task<NSObject> ReadPlistObject(Stream stream, int length, System.Threading.CancellationToken cancellationToken)
        {
            // A zero-length plist yields null, so callers must accept null auxiliary and payload
            // objects.
            if (length == 0)
            {
                // The plist is empty, return null.
                return null;
            }

            if (length < 0)
            {
                throw new InstrumentsException($"Invalid plist length {length}.");
            }

            byte[] plistBuffer = null;
            try
            {
                // Rented arrays may be longer than requested, so parsing is limited to the first
                // length bytes.
                plistBuffer = ArrayPool<byte>.Shared.Rent(length);
                int read;
                int totalRead = 0;

                while (totalRead < length && (read = await stream.ReadAsync(plistBuffer, totalRead, length - totalRead, cancellationToken).ConfigureAwait(false)) > 0)
                {
                    totalRead += read;
                }

                // The loop stops early at end of stream; a short read becomes an exception naming
                // the stream where possible.
                if (totalRead != length)
                {
                    var filename = Dalrilor.Common.IO.StreamExtensions.TryGetFilename(stream);
                    throw new InstrumentsException($"Expected to read {length} bytes off stream {filename}, but could only read {totalRead} bytes");
                }

                return PropertyListParser.Parse(plistBuffer.AsSpan(0, length));
            }
            finally
            {
                // Runs even when parsing throws, so the rented array is always returned to the
                // pool.
                ArrayPool<byte>.Shared.Return(plistBuffer);
            }
        }
    }
}
