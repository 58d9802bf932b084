using System;
using System.IO;

namespace Dalrilor.Common.IO
{
    /// <summary>
    /// Extension methods on <see cref="Stream"/> used by the zip and package readers.
    /// </summary>
    public static class StreamExtensions
    {
        /// <summary>
        /// Throws an <see cref="InvalidDataException"/> telling that the stream does not hold the
        /// expected format; the file name is included when the stream is a <see cref="FileStream"/>.
        /// </summary>
        /// <param name="stream">The stream whose content is not valid.</param>
        /// <param name="format">A description of the expected format, e.g. "zip archive".</param>
        public static void ThrowFileFormatException(this Stream stream, string format)
        {
            var fileStream = stream as FileStream;

            if (fileStream != null)
            {
                throw new InvalidDataException($"The file '{fileStream.Name}' is not a valid {format}.");
            }

            throw new InvalidDataException($"The stream does not contain a valid {format}.");
        }

        /// <summary>
        /// Overwrites a range of the stream with zeros.
        /// </summary>
        /// <param name="stream">The stream to write to.</param>
        /// <param name="start">The offset of the first byte to clear.</param>
        /// <param name="length">The number of bytes to clear.</param>
        public static void ZeroOut(this Stream stream, int start, int length)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            var buffer = new byte[Math.Min(length, 81920)];
            stream.Seek(start, SeekOrigin.Begin);

            while (length > 0)
            {
                int count = Math.Min(length, buffer.Length);
                stream.Write(buffer, 0, count);
                length -= count;
            }
        }

        /// <summary>
        /// Copies a range of bytes to another offset within the same stream. Overlapping ranges
        /// are handled: a move to the left copies front to back, a move to the right back to front.
        /// </summary>
        /// <param name="stream">The stream in which to move data.</param>
        /// <param name="from">The offset of the data to move.</param>
        /// <param name="to">The offset to move the data to.</param>
        /// <param name="length">The number of bytes to move.</param>
        /// <param name="zeroOutSource">
        /// <c>true</c> to clear the bytes of the source range which the destination does not
        /// cover; <c>false</c> to leave them as they are.
        /// </param>
        public static void Move(this Stream stream, int from, int to, int length, bool zeroOutSource)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            if (from == to || length <= 0)
            {
                return;
            }

            var buffer = new byte[Math.Min(length, 81920)];
            int done = 0;

            while (done < length)
            {
                int count = Math.Min(length - done, buffer.Length);

                // Moving right copies the last block first, so no source byte is overwritten
                // before it has been read.
                int offset = to < from ? done : length - done - count;

                stream.Seek(from + offset, SeekOrigin.Begin);
                int read = 0;

                while (read < count)
                {
                    int n = stream.Read(buffer, read, count - read);

                    if (n == 0)
                    {
                        throw new EndOfStreamException();
                    }

                    read += n;
                }

                stream.Seek(to + offset, SeekOrigin.Begin);
                stream.Write(buffer, 0, count);
                done += count;
            }

            if (zeroOutSource)
            {
                if (to < from)
                {
                    int start = Math.Max(from, to + length);
                    stream.ZeroOut(start, from + length - start);
                }
                else
                {
                    stream.ZeroOut(from, Math.Min(length, to - from));
                }
            }
        }

        /// <summary>
        /// Gets the name of the file behind the stream, for use in messages.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <returns>The file name when the stream is a <see cref="FileStream"/>; otherwise <see langword="null"/>.</returns>
        public static string TryGetFilename(Stream stream)
        {
            return (stream as FileStream)?.Name;
        }
    }
}
