using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Claunia.PropertyList;
using Dalrilor.Devices.iOS;
using ICSharpCode.SharpZipLib.BZip2;
using Xunit;

namespace Dalrilor.WebDriver.Tests.iOS
{
    public class DeveloperDiskReaderTests
    {
        internal static byte[] Plist(string key, string value) => Encoding.UTF8.GetBytes(
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<plist version=\"1.0\"><dict>" +
            $"<key>{key}</key><string>{value}</string></dict></plist>\n");

        [Fact]
        public void GetVersionInformation_ReadsProductVersionFromAZlibChunk()
        {
            var image = Image((0x00000002u, new byte[0]), (0x80000005u, Zlib(Plist("ProductVersion", "12.1"))));

            var version = DeveloperDiskReader.GetVersionInformation(new MemoryStream(image));

            Assert.Equal(new Version(12, 1), version.ProductVersion);
        }

        [Fact]
        public void GetVersionInformation_ReadsPlatformVersionSplitOverRawAndBzip2Chunks()
        {
            var plist = Plist("PlatformVersion", "17.0");
            var image = Image((0x00000001u, plist[..20]), (0x7ffffffeu, new byte[0]), (0x80000006u, Bzip2(plist[20..])));

            var version = DeveloperDiskReader.GetVersionInformation(new MemoryStream(image));

            Assert.Null(version.ProductVersion);
            Assert.Equal("17.0", version.PlatformVersion);
        }

        [Fact]
        public void GetVersionInformation_RejectsImagesWithoutTrailerVersionOrKnownCompression()
        {
            var noVersion = Image((0x80000005u, Zlib(Plist("CFBundleVersion", "1.0"))));
            var split = Plist("ProductVersion", "12.1");
            var splitByZeros = Image((0x00000001u, split[..20]), (0x00000000u, new byte[0]), (0x00000001u, split[20..]));

            Assert.Throws<InvalidDataException>(() => DeveloperDiskReader.GetVersionInformation(new MemoryStream(new byte[4096])));
            Assert.Throws<InvalidDataException>(() => DeveloperDiskReader.GetVersionInformation(new MemoryStream(noVersion)));
            Assert.Throws<InvalidDataException>(() => DeveloperDiskReader.GetVersionInformation(new MemoryStream(splitByZeros)));
            Assert.Throws<NotSupportedException>(() => DeveloperDiskReader.GetVersionInformation(new MemoryStream(Image((0x80000007u, new byte[8])))));
        }

        /// <summary>
        /// Builds a UDIF image: the chunk data, an XML property list with one 'mish' block table and a 'koly' trailer.
        /// </summary>
        internal static byte[] Image(params (uint Type, byte[] Data)[] chunks)
        {
            var image = new MemoryStream();
            var table = new byte[204 + (40 * chunks.Length)];
            "mish"u8.CopyTo(table);
            BinaryPrimitives.WriteInt32BigEndian(table.AsSpan(200), chunks.Length);

            for (int i = 0; i < chunks.Length; i++)
            {
                var chunk = table.AsSpan(204 + (40 * i));
                BinaryPrimitives.WriteUInt32BigEndian(chunk, chunks[i].Type);
                BinaryPrimitives.WriteInt64BigEndian(chunk.Slice(24), image.Length);
                BinaryPrimitives.WriteInt64BigEndian(chunk.Slice(32), chunks[i].Data.Length);
                image.Write(chunks[i].Data);
            }

            var blkx = new NSDictionary { { "Data", new NSData(table) }, { "Name", "whole disk" } };
            var xml = Encoding.UTF8.GetBytes(new NSDictionary { { "resource-fork", new NSDictionary { { "blkx", new NSArray(blkx) } } } }.ToXmlPropertyList());
            var trailer = new byte[512];
            "koly"u8.CopyTo(trailer);
            BinaryPrimitives.WriteInt64BigEndian(trailer.AsSpan(216), image.Length);
            BinaryPrimitives.WriteInt64BigEndian(trailer.AsSpan(224), xml.Length);
            image.Write(xml);
            image.Write(trailer);
            return image.ToArray();
        }

        internal static byte[] Zlib(byte[] data)
        {
            var output = new MemoryStream();
            using (var zlib = new ZLibStream(output, CompressionLevel.Optimal))
            {
                zlib.Write(data);
            }

            return output.ToArray();
        }

        private static byte[] Bzip2(byte[] data)
        {
            var output = new MemoryStream();
            using (var bzip2 = new BZip2OutputStream(output))
            {
                bzip2.Write(data);
            }

            return output.ToArray();
        }
    }
}
