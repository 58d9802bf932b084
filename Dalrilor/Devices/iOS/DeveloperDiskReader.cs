using Claunia.PropertyList;
using ICSharpCode.SharpZipLib.BZip2;
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;

namespace Dalrilor.Devices.iOS
{
    /// <summary>
    /// Reads the version of a developer disk image (DeveloperDiskImage.dmg) without mounting it.
    /// The image is an Apple UDIF disk image: the 'koly' trailer at its end points to an XML property
    /// list whose resource-fork/blkx entries hold the block tables ('mish') of its partitions. The
    /// blocks are decompressed in order, and the first XML property list in them which holds a
    /// ProductVersion or PlatformVersion key (such as SystemVersion.plist) is the answer. No file
    /// system is read, so a property list that the file system stores compressed is not found.
    /// </summary>
    public static class DeveloperDiskReader
    {
        private const int TrailerSize = 512;
        private const int ChunkSize = 40;
        private const int MaximumPropertyListLength = 1024 * 1024;

        private const uint ZeroFillChunk = 0x00000000;
        private const uint RawChunk = 0x00000001;
        private const uint IgnoreChunk = 0x00000002;
        private const uint ZlibChunk = 0x80000005;
        private const uint Bzip2Chunk = 0x80000006;
        private const uint CommentChunk = 0x7ffffffe;
        private const uint LastChunk = 0xffffffff;

        /// <summary>
        /// Reads the version property list from a developer disk image.
        /// </summary>
        /// <param name="stream">
        /// A seekable stream which holds the DeveloperDiskImage.dmg file.
        /// </param>
        /// <returns>
        /// The version property list of the image.
        /// </returns>
        /// <exception cref="InvalidDataException">
        /// The stream is not a UDIF disk image, or the image holds no version property list.
        /// </exception>
        /// <exception cref="NotSupportedException">
        /// The image uses a compression other than zlib or bzip2.
        /// </exception>
        public static SystemVersionPropertyList GetVersionInformation(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            if (stream.Length < TrailerSize)
            {
                throw new InvalidDataException("The developer disk image is not an Apple disk image: it has no 'koly' trailer.");
            }

            byte[] trailer = ReadAt(stream, stream.Length - TrailerSize, TrailerSize);

            if (!trailer.AsSpan(0, 4).SequenceEqual("koly"u8))
            {
                throw new InvalidDataException("The developer disk image is not an Apple disk image: it has no 'koly' trailer.");
            }

            // The data fork offset is at 24, the offset and length of the XML property list at 216 and 224.
            long dataForkOffset = BinaryPrimitives.ReadInt64BigEndian(trailer.AsSpan(24));
            byte[] xml = ReadAt(stream, BinaryPrimitives.ReadInt64BigEndian(trailer.AsSpan(216)), checked((int)BinaryPrimitives.ReadInt64BigEndian(trailer.AsSpan(224))));
            var resourceFork = ((NSDictionary)PropertyListParser.Parse(xml)).ObjectForKey("resource-fork") as NSDictionary;

            if (resourceFork?.ObjectForKey("blkx") is not NSArray partitions)
            {
                throw new InvalidDataException("The developer disk image has no block tables (resource-fork/blkx).");
            }

            foreach (NSDictionary partition in partitions)
            {
                var versionInformation = ReadPartition(stream, dataForkOffset, ((NSData)partition.ObjectForKey("Data")).Bytes);

                if (versionInformation != null)
                {
                    return versionInformation;
                }
            }

            throw new InvalidDataException("The developer disk image holds no property list with a ProductVersion or PlatformVersion.");
        }

        /// <summary>
        /// Decompresses the chunks of one block table ('mish') in order and scans them for the version
        /// property list. A zero-filled chunk ends any property list begun before it.
        /// </summary>
        private static SystemVersionPropertyList ReadPartition(Stream stream, long dataForkOffset, byte[] table)
        {
            if (!table.AsSpan(0, 4).SequenceEqual("mish"u8))
            {
                throw new InvalidDataException("The developer disk image has a block table without a 'mish' signature.");
            }

            // The chunk offsets are relative to the data offset (at 24); the chunk count is at 200, the chunks follow.
            long dataOffset = BinaryPrimitives.ReadInt64BigEndian(table.AsSpan(24));
            int count = BinaryPrimitives.ReadInt32BigEndian(table.AsSpan(200));
            byte[] pending = Array.Empty<byte>();

            for (int i = 0; i < count; i++)
            {
                var chunk = table.AsSpan(204 + (i * ChunkSize), ChunkSize);
                uint type = BinaryPrimitives.ReadUInt32BigEndian(chunk);

                if (type == LastChunk)
                {
                    break;
                }
                else if (type == CommentChunk)
                {
                    continue;
                }
                else if (type == ZeroFillChunk || type == IgnoreChunk)
                {
                    pending = Array.Empty<byte>();
                    continue;
                }

                long offset = dataForkOffset + dataOffset + BinaryPrimitives.ReadInt64BigEndian(chunk.Slice(24));
                byte[] data = Decompress(type, ReadAt(stream, offset, checked((int)BinaryPrimitives.ReadInt64BigEndian(chunk.Slice(32)))));

                var versionInformation = Scan([.. pending, .. data], out pending);

                if (versionInformation != null)
                {
                    return versionInformation;
                }
            }

            return null;
        }

        /// <summary>
        /// Looks for an XML property list with a ProductVersion or PlatformVersion key in the data.
        /// The tail in which a property list may still begin is returned in <paramref name="rest"/>,
        /// to be scanned again with the next chunk.
        /// </summary>
        private static SystemVersionPropertyList Scan(byte[] data, out byte[] rest)
        {
            int start = data.AsSpan().IndexOf("<?xml"u8);

            while (start >= 0)
            {
                int length = data.AsSpan(start).IndexOf("</plist>"u8);

                if (length < 0)
                {
                    rest = data[Math.Max(start, data.Length - MaximumPropertyListLength)..];
                    return null;
                }

                try
                {
                    if (PropertyListParser.Parse(data[start..(start + length + "</plist>"u8.Length)]) is NSDictionary dict
                        && (dict.ContainsKey("ProductVersion") || dict.ContainsKey("PlatformVersion")))
                    {
                        rest = null;
                        return new SystemVersionPropertyList(dict);
                    }
                }
                catch (Exception)
                {
                    // Not a well-formed property list; look for the next one.
                }

                int next = data.AsSpan(start + 1).IndexOf("<?xml"u8);
                start = next < 0 ? -1 : start + 1 + next;
            }

            // Keep the last bytes, in which a "<?xml" may have been cut off.
            rest = data[Math.Max(0, data.Length - 4)..];
            return null;
        }

        private static byte[] Decompress(uint type, byte[] data)
        {
            Stream decompressor;

            switch (type)
            {
                case RawChunk:
                    return data;

                case ZlibChunk:
                    decompressor = new ZLibStream(new MemoryStream(data), CompressionMode.Decompress);
                    break;

                case Bzip2Chunk:
                    decompressor = new BZip2InputStream(new MemoryStream(data));
                    break;

                default:
                    throw new NotSupportedException($"The developer disk image uses chunk type 0x{type:x8}; only raw, zlib and bzip2 chunks can be read.");
            }

            using (decompressor)
            using (var output = new MemoryStream())
            {
                decompressor.CopyTo(output);
                return output.ToArray();
            }
        }

        private static byte[] ReadAt(Stream stream, long offset, int length)
        {
            byte[] buffer = new byte[length];
            stream.Position = offset;
            stream.ReadExactly(buffer);
            return buffer;
        }
    }
}
