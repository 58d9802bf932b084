using Microsoft;
using System;
using System.Buffers.Binary;

namespace Dalrilor.Devices.iOS.Instruments
{
    /// <summary>
    /// Fixed 16-byte wire header for a data block: two little-endian 64-bit fields, BufferSize at
    /// offset 0 and Length at offset 8.
    /// </summary>
    public struct DataBlockHeader
    {
        public const int StructSize = 16;

        /// <summary>
        /// The size of this buffer.
        /// </summary>
        public ulong BufferSize;

        /// <summary>
        /// The length of data contained within this buffer.
        /// </summary>
        public ulong Length;

        /// <summary>
        /// Writes the header to the specified buffer in
        /// the wire format.
        /// </summary>
        public void Write(Span<byte> data)
        {
            // Only the first 16 bytes are written; a longer span is allowed and the rest is left
            // untouched.
            Requires.Range(data.Length >= DataBlockHeader.StructSize, nameof(data));

            BinaryPrimitives.WriteUInt64LittleEndian(data.Slice(0, sizeof(ulong)), this.BufferSize);
            BinaryPrimitives.WriteUInt64LittleEndian(data.Slice(sizeof(ulong), sizeof(ulong)), this.Length);
        }
    }
}
