using System;
using System.IO;

namespace Dalrilor.Common.Android.Dex
{
    internal static class BinaryReaderExtensions
    {
        /// <summary>
        /// The bit which indicates that more bytes follow in a ULEB128 value.
        /// </summary>
        private const byte SignificantBit = 0x80;

        /// <summary>
        /// Reads an unsigned LEB128-encoded value.
        /// </summary>
        public static uint ReadUleb128(this BinaryReader reader)
        {
            uint value = 0;
            bool hasMore = true;
            int index = 0;

            while (hasMore)
            {
                if (index > 5)
                {
                    throw new ArgumentOutOfRangeException();
                }

                byte current = reader.ReadByte();
                hasMore = (current & SignificantBit) == SignificantBit;
                current &= 0x7F;
                value += (uint)current << (7 * index);
                index++;
            }

            return value;
        }
    }
}
