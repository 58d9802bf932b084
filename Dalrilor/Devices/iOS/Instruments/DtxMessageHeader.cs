/*
 * Writes a 16-byte message header into a caller-supplied buffer: two single-byte enum fields, a
 * 16-bit padding value, then three little-endian 32-bit fields.
 */
using Microsoft;
using System;
using System.Buffers.Binary;

namespace Dalrilor.Devices.iOS.Instruments
{
    public struct DtxMessageHeader
    {
        /// <summary>
        /// The size this structure, when serialized to bytes.
        /// </summary>
        public const int StructSize = 16;

        public Dalrilor.iOS.Instruments.Dtx.DtxMessageType MessageType;

        public Dalrilor.iOS.Instruments.Dtx.ReplyExpectation ExpectsReply;

        public short Padding1;

        public uint PayloadStart;

        public uint Size;

        public uint Padding2;

        public void Write(Span<byte> data)
        {
            Requires.Range(data.Length >= StructSize, nameof(data));

            // The casts truncate each enum to one byte, so only its low eight bits reach the wire.
            data[0] = (byte)this.MessageType;
            data[1] = (byte)this.ExpectsReply;

            // Offsets 2, 4, 8 and 12 follow the two leading bytes with no gaps, and the last field
            // ends at byte 16, exactly StructSize.
            BinaryPrimitives.WriteInt16LittleEndian(data.Slice(2, sizeof(short)), this.Padding1);
            BinaryPrimitives.WriteUInt32LittleEndian(data.Slice(4, sizeof(uint)), this.PayloadStart);
            BinaryPrimitives.WriteUInt32LittleEndian(data.Slice(8, sizeof(uint)), this.Size);
            BinaryPrimitives.WriteUInt32LittleEndian(data.Slice(12, sizeof(uint)), this.Padding2);
        }
    }
}
