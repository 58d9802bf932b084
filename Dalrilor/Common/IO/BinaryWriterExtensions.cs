using System;
using System.IO;

namespace Dalrilor.Common.IO
{
    /// <summary>
    /// Writes values in big-endian (network) byte order with a <see cref="BinaryWriter"/>.
    /// </summary>
    public static class BinaryWriterExtensions
    {
        /// <summary>
        /// Writes an unsigned 32-bit integer with its most significant byte first.
        /// </summary>
        /// <param name="writer">
        /// The writer to write to.
        /// </param>
        /// <param name="value">
        /// The value to write.
        /// </param>
        public static void WriteBigEndian(this BinaryWriter writer, uint value)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            writer.Write(new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value });
        }
    }
}
