using Claunia.PropertyList;
using Dalrilor.iOS.Instruments.Dtx;
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Devices.iOS.Instruments
{
    /// <summary>
    /// Reads and writes the DTX framing on a stream.
    /// </summary>
    public static class DtxStreamExtensions
    {
        /// <summary>
        /// Reads up to <paramref name="count"/> bytes, looping over short reads; returns the number
        /// read, which is less than <paramref name="count"/> only when the stream ended.
        /// </summary>
        public static async Task<int> TryReadAllAsync(this Stream stream, byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            int total = 0;
            while (total < count)
            {
                int read = await stream.ReadAsync(buffer, offset + total, count - total, cancellationToken).ConfigureAwait(false);
                if (read == 0)
                {
                    break;
                }

                total += read;
            }

            return total;
        }

        /// <summary>
        /// Writes <paramref name="message"/> as one DTX packet: the packet header, the message
        /// header, the auxiliary objects (numbers and binary property lists) and the payload object
        /// as a binary property list.
        /// </summary>
        /// <param name="stream">The stream to write to.</param>
        /// <param name="message">The message to write.</param>
        /// <param name="copyExpectsReply">Whether the packet header repeats the message's reply expectation.</param>
        /// <param name="reuseObjectIds">Whether equal objects of the payload property list share one object id.</param>
        /// <param name="cancellationToken">A token to cancel the write.</param>
        public static Task WriteDtxMessageAsync(this Stream stream, DtxMessage message, bool copyExpectsReply, bool reuseObjectIds, CancellationToken cancellationToken)
        {
            return stream.WriteDtxMessageAsync(message, copyExpectsReply, reuseObjectIds, useUncompressed: true, cancellationToken);
        }

        /// <summary>
        /// Writes <paramref name="message"/> as one DTX packet. Messages are never compressed on
        /// the way out, so <paramref name="useUncompressed"/> only documents the caller's intent.
        /// </summary>
        /// <param name="stream">The stream to write to.</param>
        /// <param name="message">The message to write.</param>
        /// <param name="copyExpectsReply">Whether the packet header repeats the message's reply expectation.</param>
        /// <param name="reuseObjectIds">Whether equal objects of the payload property list share one object id.</param>
        /// <param name="useUncompressed">Whether the message must be written uncompressed.</param>
        /// <param name="cancellationToken">A token to cancel the write.</param>
        public static async Task WriteDtxMessageAsync(this Stream stream, DtxMessage message, bool copyExpectsReply, bool reuseObjectIds, bool useUncompressed, CancellationToken cancellationToken)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            var auxiliary = new List<byte>();
            foreach (var value in message.AuxiliaryObjects)
            {
                byte[] entry = new byte[DataEntryHeader.StructSize];
                if (value is NSNumber number && number.isInteger())
                {
                    new DataEntryHeader() { Magic = DataEntryHeader.MagicValue, Type = DataEntryType.UInt32 }.Write(entry);
                    auxiliary.AddRange(entry);
                    byte[] data = new byte[4];
                    BinaryPrimitives.WriteUInt32LittleEndian(data, unchecked((uint)number.ToInt()));
                    auxiliary.AddRange(data);
                }
                else
                {
                    new DataEntryHeader() { Magic = DataEntryHeader.MagicValue, Type = DataEntryType.Plist }.Write(entry);
                    auxiliary.AddRange(entry);
                    byte[] plist = BinaryPropertyListWriter.WriteToArray(value ?? new NSString(string.Empty));
                    byte[] length = new byte[4];
                    BinaryPrimitives.WriteUInt32LittleEndian(length, (uint)plist.Length);
                    auxiliary.AddRange(length);
                    auxiliary.AddRange(plist);
                }
            }

            byte[] payload = Array.Empty<byte>();
            if (message.PayloadObject != null)
            {
                using var payloadStream = new MemoryStream();
                new BinaryPropertyListWriter(payloadStream) { ReuseObjectIds = reuseObjectIds }.Write(message.PayloadObject);
                payload = payloadStream.ToArray();
            }

            int auxiliaryLength = auxiliary.Count == 0 ? 0 : DataBlockHeader.StructSize + auxiliary.Count;

            byte[] packet = new byte[PacketHeader.StructSize + DtxMessageHeader.StructSize + auxiliaryLength + payload.Length];
            new PacketHeader()
            {
                Magic = PacketHeader.PacketMagicValue,
                HeaderSize = PacketHeader.StructSize,
                PacketIndex = 0,
                TotalPackets = 1,
                PayloadSize = (uint)(packet.Length - PacketHeader.StructSize),
                ConversationIndex = message.ConversationIndex,
                IsReply = message.IsReply,
                Channel = message.Channel,
                ExpectsReply = copyExpectsReply ? message.ExpectsReply : false,
            }.Write(packet.AsSpan(0));

            new DtxMessageHeader()
            {
                MessageType = message.MessageType,
                ExpectsReply = message.ExpectsReply ? ReplyExpectation.ExpectsReply : ReplyExpectation.DoesNotExpectReply,
                PayloadStart = (uint)auxiliaryLength,
                Size = (uint)(auxiliaryLength + payload.Length),
            }.Write(packet.AsSpan(PacketHeader.StructSize));

            int offset = PacketHeader.StructSize + DtxMessageHeader.StructSize;
            if (auxiliaryLength > 0)
            {
                new DataBlockHeader() { BufferSize = 0x1F0, Length = (ulong)auxiliary.Count }.Write(packet.AsSpan(offset));
                auxiliary.CopyTo(packet, offset + DataBlockHeader.StructSize);
                offset += auxiliaryLength;
            }

            payload.CopyTo(packet, offset);
            await stream.WriteAsync(packet, 0, packet.Length, cancellationToken).ConfigureAwait(false);
            await stream.FlushAsync(cancellationToken).ConfigureAwait(false);
        }
    }
}
