/*
 * Builds the smallest dex image the reader accepts, with one string, and checks that DexReader
 * reads its string and verifies its checksum. A flipped data byte has to pass ReadHeader but fail
 * ValidateHeader. A broken magic byte, or a stream one byte shorter than the size recorded in the
 * header, already fails in ReadHeader.
 */
using System;
using System.IO;
using System.Text;
using Dalrilor.Common.Android.Dex;
using ICSharpCode.SharpZipLib.Checksum;
using Xunit;

namespace Dalrilor.WebDriver.Tests.Android
{
    public class DexReaderTests
    {
        /// <summary>
        /// A 112-byte header and one string, "abc", with a valid Adler-32 checksum.
        /// </summary>
        private static byte[] MakeDex()
        {
            // 112 header bytes, plus one 4-byte string id at 112, plus 5 bytes of string data at
            // 116, make 121.
            var dex = new byte[121];
            Encoding.ASCII.GetBytes("dex\n035\0").CopyTo(dex, 0);
            BitConverter.GetBytes(dex.Length).CopyTo(dex, 32);
            // The header size goes at 36 and the endian tag at 40.
            BitConverter.GetBytes(112).CopyTo(dex, 36);
            BitConverter.GetBytes(0x12345678).CopyTo(dex, 40);
            // One string id, whose table starts at 112, straight after the header.
            BitConverter.GetBytes(1).CopyTo(dex, 56);
            BitConverter.GetBytes(112).CopyTo(dex, 60);
            BitConverter.GetBytes(116).CopyTo(dex, 112);
            // The string is a one-byte uleb128 length of 3, then the characters, then a NUL.
            new byte[] { 3, (byte)'a', (byte)'b', (byte)'c', 0 }.CopyTo(dex, 116);

            var adler = new Adler32();
            // The checksum covers everything after its own field, from offset 12 to the end, and
            // is stored at offset 8.
            adler.Update(new ArraySegment<byte>(dex, 12, dex.Length - 12));
            BitConverter.GetBytes((uint)adler.Value).CopyTo(dex, 8);
            return dex;
        }

        [Fact]
        public void Load_ReadsHeaderAndStrings_AndValidatesChecksum()
        {
            var reader = new DexReader(new MemoryStream(MakeDex()));

            reader.Load();
            reader.ValidateHeader();

            Assert.Equal(new[] { "abc" }, reader.Strings);
        }

        [Fact]
        public void CorruptFiles_AreRejected()
        {
            var dex = MakeDex();
            // Offset 118 is the 'b' of "abc", so only the checksum can catch the change.
            dex[118] ^= 0xFF;
            var reader = new DexReader(new MemoryStream(dex));
            reader.ReadHeader();
            Assert.Throws<DexFormatException>(() => reader.ValidateHeader());

            dex = MakeDex();
            dex[3] = 0;
            Assert.Throws<DexFormatException>(() => new DexReader(new MemoryStream(dex)).ReadHeader());

            // A 120-byte view of a file whose header claims 121 bytes.
            Assert.Throws<DexFormatException>(() => new DexReader(new MemoryStream(MakeDex(), 0, 120)).ReadHeader());
        }
    }
}
