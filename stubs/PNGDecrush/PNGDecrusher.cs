// Stand-in for the PNGDecrush library: turns an Xcode-"crushed" PNG (a CgBI chunk first, raw
// deflate data without the zlib header, BGRA byte order) back into a standard PNG.
namespace PNGDecrush
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Text;
    using DamienG.Security.Cryptography;

    /// <summary>
    /// Detects and converts crushed PNG images.
    /// </summary>
    public static class PNGDecrusher
    {
        private static readonly byte[] Signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

        /// <summary>
        /// Determines whether a stream holds a crushed PNG image: a PNG whose first chunk is CgBI.
        /// The stream is read from its current position and left after the first chunk header.
        /// </summary>
        /// <param name="stream">The stream to examine.</param>
        /// <returns><c>true</c> if the image is crushed.</returns>
        public static bool CanDecrush(Stream stream)
        {
            byte[] header = new byte[16];

            if (ReadFully(stream, header) != header.Length)
            {
                return false;
            }

            for (int i = 0; i < Signature.Length; i++)
            {
                if (header[i] != Signature[i])
                {
                    return false;
                }
            }

            return Encoding.ASCII.GetString(header, 12, 4) == "CgBI";
        }

        /// <summary>
        /// Writes the standard PNG form of a crushed PNG image.
        /// </summary>
        /// <param name="input">A seekable stream holding the crushed image.</param>
        /// <param name="output">The stream to write the standard image to.</param>
        public static void Decrush(Stream input, Stream output)
        {
            input.Position = Signature.Length;
            var chunks = new List<KeyValuePair<string, byte[]>>();
            var idat = new MemoryStream();
            int width = 0;
            int bitsPerPixel = 0;

            while (true)
            {
                byte[] header = new byte[8];
                if (ReadFully(input, header) != 8)
                {
                    throw new InvalidDataException("The PNG image ends early.");
                }

                int length = (header[0] << 24) | (header[1] << 16) | (header[2] << 8) | header[3];
                string type = Encoding.ASCII.GetString(header, 4, 4);
                byte[] data = new byte[length];
                byte[] crc = new byte[4];
                if (ReadFully(input, data) != length || ReadFully(input, crc) != 4)
                {
                    throw new InvalidDataException("The PNG image ends early.");
                }

                if (type == "IHDR")
                {
                    width = (data[0] << 24) | (data[1] << 16) | (data[2] << 8) | data[3];
                    int channels = data[9] == 6 ? 4 : data[9] == 2 ? 3 : data[9] == 4 ? 2 : 1;
                    bitsPerPixel = channels * data[8];
                    chunks.Add(new KeyValuePair<string, byte[]>(type, data));
                }
                else if (type == "IDAT")
                {
                    idat.Write(data, 0, data.Length);
                }
                else if (type == "IEND")
                {
                    break;
                }
                else if (type != "CgBI")
                {
                    chunks.Add(new KeyValuePair<string, byte[]>(type, data));
                }
            }

            // The crushed data is raw deflate; inflate it.
            idat.Position = 0;
            var pixels = new MemoryStream();
            using (var inflater = new DeflateStream(idat, CompressionMode.Decompress))
            {
                inflater.CopyTo(pixels);
            }

            byte[] raw = pixels.ToArray();

            // Crushed images hold 8-bit BGR(A): swap the blue and red bytes of each pixel. PNG
            // filters work byte by byte on the same channel, so the swap can be done on the
            // filtered rows. The alpha stays premultiplied, as crushed.
            if (bitsPerPixel == 24 || bitsPerPixel == 32)
            {
                int bytesPerPixel = bitsPerPixel / 8;
                int stride = 1 + (width * bytesPerPixel);

                for (int row = 0; row + stride <= raw.Length; row += stride)
                {
                    for (int i = row + 1; i + 2 < row + stride; i += bytesPerPixel)
                    {
                        byte b = raw[i];
                        raw[i] = raw[i + 2];
                        raw[i + 2] = b;
                    }
                }
            }

            var compressed = new MemoryStream();
            using (var deflater = new ZLibStream(compressed, CompressionLevel.Optimal, true))
            {
                deflater.Write(raw, 0, raw.Length);
            }

            output.Write(Signature, 0, Signature.Length);
            foreach (var chunk in chunks)
            {
                WriteChunk(output, chunk.Key, chunk.Value);
            }

            WriteChunk(output, "IDAT", compressed.ToArray());
            WriteChunk(output, "IEND", new byte[0]);
        }

        private static void WriteChunk(Stream output, string type, byte[] data)
        {
            byte[] typeBytes = Encoding.ASCII.GetBytes(type);
            byte[] body = new byte[4 + data.Length];
            Array.Copy(typeBytes, body, 4);
            Array.Copy(data, 0, body, 4, data.Length);

            output.Write(new[] { (byte)(data.Length >> 24), (byte)(data.Length >> 16), (byte)(data.Length >> 8), (byte)data.Length }, 0, 4);
            output.Write(body, 0, body.Length);

            using (var crc = new Crc32())
            {
                output.Write(crc.ComputeHash(body), 0, 4);
            }
        }

        private static int ReadFully(Stream stream, byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int n = stream.Read(buffer, read, buffer.Length - read);
                if (n == 0)
                {
                    break;
                }

                read += n;
            }

            return read;
        }
    }
}
