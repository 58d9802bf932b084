// Stand-in for an iOS device: draws the screen image it returns for screenshots (a PNG of a gradient
// with a bar at the top), encoded here so the stand-in needs no imaging library.
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace iOSDevice
{
    /// <summary>
    /// Writes the PNG image of the stand-in's screen.
    /// </summary>
    public static class Png
    {
        private static readonly uint[] CrcTable = CreateCrcTable();

        /// <summary>
        /// Creates an RGB PNG image of the given size.
        /// </summary>
        public static byte[] Create(int width, int height)
        {
            byte[] raw = new byte[(width * 3 + 1) * height];
            for (int y = 0; y < height; y++)
            {
                int row = y * (width * 3 + 1);
                for (int x = 0; x < width; x++)
                {
                    int i = row + 1 + x * 3;
                    bool bar = y < height / 20;
                    raw[i] = (byte)(bar ? 30 : 40 + x * 160 / width);
                    raw[i + 1] = (byte)(bar ? 30 : 80 + y * 120 / height);
                    raw[i + 2] = (byte)(bar ? 30 : 200);
                }
            }

            using (var png = new MemoryStream())
            {
                png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });

                byte[] header = new byte[13];
                BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(0), width);
                BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
                header[8] = 8; // bit depth
                header[9] = 2; // RGB
                WriteChunk(png, "IHDR", header);

                using (var compressed = new MemoryStream())
                {
                    using (var zlib = new ZLibStream(compressed, CompressionLevel.Optimal, leaveOpen: true))
                    {
                        zlib.Write(raw, 0, raw.Length);
                    }

                    WriteChunk(png, "IDAT", compressed.ToArray());
                }

                WriteChunk(png, "IEND", Array.Empty<byte>());
                return png.ToArray();
            }
        }

        private static void WriteChunk(Stream stream, string type, byte[] data)
        {
            byte[] chunk = new byte[data.Length + 12];
            BinaryPrimitives.WriteInt32BigEndian(chunk.AsSpan(0), data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, chunk, 4);
            data.CopyTo(chunk, 8);

            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < data.Length + 8; i++)
            {
                crc = CrcTable[(crc ^ chunk[i]) & 0xFF] ^ (crc >> 8);
            }

            BinaryPrimitives.WriteUInt32BigEndian(chunk.AsSpan(data.Length + 8), crc ^ 0xFFFFFFFF);
            stream.Write(chunk, 0, chunk.Length);
        }

        private static uint[] CreateCrcTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }

                table[n] = c;
            }

            return table;
        }
    }
}
