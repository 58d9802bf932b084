/*
 * Writes a 32-byte packet header into a caller-supplied buffer at fixed offsets in little-endian
 * order, widening each boolean to a 32-bit integer.
 */
using Microsoft;
using System.Buffers.Binary;

namespace Dalrilor.Devices.iOS.Instruments
{
    public struct PacketHeader
    {
        /// <summary>
        /// The sum counts two 32-bit fields, two 16-bit fields and five more 32-bit fields, giving
        /// 32; this must match the end of the last write in Write, offset 28 plus 4.
        /// </summary>
        public const int StructSize = 4 + 4 + 2 + 2 + 4 + 4 + 4 + 4 + 4;
        public const uint PacketMagicValue = 0x1F3D5B79;
        public const uint PacketMagicValue2 = 0x1F3D5B57;

        public uint Magic;

        public uint HeaderSize;
        public ushort PacketIndex;
        public ushort TotalPackets;

        public uint PayloadSize;
        public uint ConversationIndex;

        public bool IsReply;
        public uint Channel;
        public bool ExpectsReply;

        public void Write(System.Span<byte> data)
        {
            Requires.Range(data.Length >= StructSize, nameof(data));

            BinaryPrimitives.WriteUInt32LittleEndian(data.Slice(0, sizeof(uint)), this.Magic);
            BinaryPrimitives.WriteUInt32LittleEndian(data.Slice(4, sizeof(uint)), this.HeaderSize);
            // PacketIndex and TotalPackets share the four bytes at offset 8, two bytes each.
            BinaryPrimitives.WriteUInt16LittleEndian(data.Slice(8, sizeof(ushort)), this.PacketIndex);
            BinaryPrimitives.WriteUInt16LittleEndian(data.Slice(10, sizeof(ushort)), this.TotalPackets);

            BinaryPrimitives.WriteUInt32LittleEndian(data.Slice(12, sizeof(uint)), this.PayloadSize);
            BinaryPrimitives.WriteUInt32LittleEndian(data.Slice(16, sizeof(uint)), this.ConversationIndex);

            // Each boolean takes a full 32-bit slot written as 1 or 0, not its one-byte in-memory
            // size, which keeps Channel at offset 24.
            BinaryPrimitives.WriteInt32LittleEndian(data.Slice(20, sizeof(int)), this.IsReply ? 0x1 : 0x0);
            BinaryPrimitives.WriteUInt32LittleEndian(data.Slice(24, sizeof(uint)), this.Channel);
            BinaryPrimitives.WriteInt32LittleEndian(data.Slice(28, sizeof(int)), this.ExpectsReply ? 0x1 : 0x0);
        }
    }
}
