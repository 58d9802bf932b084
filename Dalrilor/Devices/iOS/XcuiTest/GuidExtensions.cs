/*
 * Swaps the byte order of a Guid's first three fields, which ToByteArray writes little-endian, and
 * leaves the last eight bytes unchanged.
 */
using System;
using System.Buffers.Binary;

namespace Dalrilor.Devices.iOS.XcuiTest
{
    public static class GuidExtensions
    {
        public static Guid ReverseEndianness(this Guid value)
        {
            byte[] bytes = value.ToByteArray();

            // Example: 00112233-4455-6677-8899-aabbccddeeff becomes
            // 33221100-5544-7766-8899-aabbccddeeff, and applying it twice restores the input.
            return new Guid(
                BinaryPrimitives.ReadInt32BigEndian(bytes.AsSpan(0, 4)),
                BinaryPrimitives.ReadInt16BigEndian(bytes.AsSpan(4, 2)),
                BinaryPrimitives.ReadInt16BigEndian(bytes.AsSpan(6, 2)),
                bytes[8],
                bytes[9],
                bytes[10],
                bytes[11],
                bytes[12],
                bytes[13],
                bytes[14],
                bytes[15]);
        }
    }
}
