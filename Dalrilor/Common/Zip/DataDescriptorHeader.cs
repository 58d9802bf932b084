using System.IO;
using System.Runtime.InteropServices;

namespace Dalrilor.Common.Zip
{
    /// <summary>
    /// The data descriptor which follows the compressed data of an entry whose local header has
    /// <see cref="GeneralPurposeFlag.CrcAndSizeZeroInLocalFileHeader"/> set (zip file format,
    /// section 4.3.9). It may be preceded by the optional signature 'PK\x07\x08'.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct DataDescriptorHeader
    {
        /// <summary>
        /// The optional signature of a data descriptor.
        /// </summary>
        public const uint Magic = 0x08074b50;

        public uint Crc32;

        public uint CompressedSize;

        public uint UncompressedSize;

        /// <summary>
        /// Reads a data descriptor, skipping its signature when present.
        /// </summary>
        /// <param name="reader">A reader positioned at the start of the data descriptor.</param>
        /// <returns>The data descriptor.</returns>
        public static DataDescriptorHeader Read(BinaryReader reader)
        {
            var result = new DataDescriptorHeader();
            uint first = reader.ReadUInt32();

            // A CRC equal to the signature is indistinguishable from it; the signature reading is
            // the one the format recommends.
            if (first == Magic)
            {
                first = reader.ReadUInt32();
            }

            result.Crc32 = first;
            result.CompressedSize = reader.ReadUInt32();
            result.UncompressedSize = reader.ReadUInt32();
            return result;
        }
    }
}
