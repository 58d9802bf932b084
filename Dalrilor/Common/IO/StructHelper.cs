using System;
using System.IO;

namespace Dalrilor.Common.IO
{
    /// <summary>
    /// Turns bytes received over a socket into marshalled structures.
    /// </summary>
    public static class StructHelper
    {
        /// <summary>
        /// Reads a structure from the start of a byte array.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the structure, which carries no <see cref="EndianAttribute"/> of its own.
        /// </typeparam>
        /// <param name="bytes">
        /// The bytes, at least as many as the structure is long.
        /// </param>
        /// <param name="bigEndian">
        /// <c>true</c> when the fields are stored big-endian; <c>false</c> when little-endian.
        /// </param>
        /// <returns>
        /// The structure.
        /// </returns>
        public static T ByteArrayToStructure<T>(byte[] bytes, bool bigEndian) where T : struct
        {
            if (bytes == null)
            {
                throw new ArgumentNullException(nameof(bytes));
            }

            using (var reader = new BinaryReader(new MemoryStream(bytes, false)))
            {
                return reader.ReadStruct<T>(bigEndian);
            }
        }
    }
}
