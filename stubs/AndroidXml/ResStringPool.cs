// Stand-in for the AndroidXml library (AndroidXml.Res): a decoded string pool chunk (UTF-8 or
// UTF-16 strings), with only the members this project reads.
using System;
using System.Collections.Generic;
using System.Text;

namespace AndroidXml.Res
{
    /// <summary>
    /// The strings of a string pool chunk, in pool order.
    /// </summary>
    public class ResStringPool
    {
        /// <summary>
        /// Decodes the strings of a pool from the chunk's bytes that follow its header.
        /// </summary>
        /// <param name="header">The header of the pool.</param>
        /// <param name="body">The bytes of the chunk after its header.</param>
        internal ResStringPool(ResStringPool_header header, byte[] body)
        {
            this.Header = header;
            this.StringData = new List<string>((int)header.StringCount);

            bool utf8 = (header.Flags & StringPoolFlags.UTF8Flag) != 0;
            int stringsStart = (int)header.StringsStart - header.Header.HeaderSize;

            for (int i = 0; i < header.StringCount; i++)
            {
                int position = stringsStart + (int)BitConverter.ToUInt32(body, i * 4);
                this.StringData.Add(utf8 ? ReadUtf8(body, position) : ReadUtf16(body, position));
            }
        }

        public ResStringPool_header Header { get; private set; }

        public List<string> StringData { get; private set; }

        /// <summary>
        /// Gets the string at an index, or <see langword="null"/> when the pool has no such string
        /// (e.g. 0xFFFFFFFF, the index of "no string").
        /// </summary>
        public string GetString(uint index)
        {
            return index < this.StringData.Count ? this.StringData[(int)index] : null;
        }

        /// <summary>
        /// A UTF-8 string: its length in characters, its length in bytes (each one byte, or two
        /// when the top bit of the first is set), then the bytes.
        /// </summary>
        private static string ReadUtf8(byte[] body, int position)
        {
            ReadLength8(body, ref position);
            int byteCount = ReadLength8(body, ref position);
            return Encoding.UTF8.GetString(body, position, byteCount);
        }

        private static int ReadLength8(byte[] body, ref int position)
        {
            int length = body[position++];
            if ((length & 0x80) != 0)
            {
                length = ((length & 0x7F) << 8) | body[position++];
            }

            return length;
        }

        /// <summary>
        /// A UTF-16 string: its length in code units (one 16-bit word, or two when the top bit of
        /// the first is set), then the code units.
        /// </summary>
        private static string ReadUtf16(byte[] body, int position)
        {
            int length = BitConverter.ToUInt16(body, position);
            position += 2;
            if ((length & 0x8000) != 0)
            {
                length = ((length & 0x7FFF) << 16) | BitConverter.ToUInt16(body, position);
                position += 2;
            }

            return Encoding.Unicode.GetString(body, position, length * 2);
        }
    }
}
