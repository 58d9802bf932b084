/*
 * Writes an eight-byte entry header into a caller-supplied buffer: the magic word, then the entry
 * type, each as a little-endian 32-bit value.
 */
using Microsoft;
using System;
using System.Buffers.Binary;

namespace Dalrilor.Devices.iOS.Instruments
{
    public struct DataEntryHeader
    {
        public const int StructSize = 8;
        public const uint MagicValue = 0xA;

        public uint Magic;
        public Dalrilor.iOS.Instruments.Dtx.DataEntryType Type;

        /// <summary>
        /// Writes the header to the specified buffer in
        /// the wire format.
        /// </summary>
        public void Write(Span<byte> data)
        {
            // Fails through Requires.Range when fewer than eight bytes are given; any bytes past
            // offset 8 are left untouched.
            Requires.Range(data.Length >= DataEntryHeader.StructSize, nameof(data));

            BinaryPrimitives.WriteUInt32LittleEndian(data.Slice(0, sizeof(uint)), this.Magic);
            BinaryPrimitives.WriteUInt32LittleEndian(data.Slice(sizeof(uint), sizeof(uint)), (uint)this.Type);
        }
    }
}
