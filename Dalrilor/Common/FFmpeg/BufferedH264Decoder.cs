namespace Dalrilor.Common.FFmpeg
{
    using Dalrilor.Multimedia;
    using System;

    /// <summary>
    /// Represents a FFMpeg based H.264 decoder. Allows you to add frames
    /// as a byte array, instead of a path to a H.264 file.
    /// </summary>
    public class BufferedH264Decoder : H264Decoder
    {
        /// <summary>
        /// The maximum buffer size
        /// </summary>
        private const int MaxStreamBufferSize = 16 * 1024 * 1024; // 16 megabytes

        /// <summary>
        /// The buffer to which the H264 data will be written.
        /// </summary>
        private readonly ByteBuffer buffer;

        /// <summary>
        /// Initializes a new instance of the <see cref="BufferedH264Decoder"/> class.
        /// </summary>
        public BufferedH264Decoder()
            : this(new ByteBuffer(64 * 1024, MaxStreamBufferSize))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BufferedH264Decoder"/> class.
        /// </summary>
        /// <param name="buffer">
        /// The buffer to which the H264 data will be written.
        /// </param>
        private BufferedH264Decoder(ByteBuffer buffer)
            : base(new ByteBufferStream(buffer, false))
        {
            // The stream passed to the base is built with ownsBuffer false, so disposing that
            // stream does not end or dispose the buffer. This class keeps its own reference so it
            // can keep writing into the buffer.
            this.buffer = buffer ?? throw new ArgumentNullException(nameof(buffer));
        }

        /// <summary>
        /// Appends H264 data to the decoder's buffer.
        /// </summary>
        /// <param name="buffer">
        /// The buffer which contains the data to append.
        /// </param>
        /// <param name="offset">
        /// The offset at which the data begins.
        /// </param>
        /// <param name="length">
        /// The length of the data.
        /// </param>
        public virtual void WriteData(byte[] buffer, int offset, int length)
        {
            // Writes go into the same buffer the base decoder reads from through its stream. The
            // default constructor passes 64 × 1024 = 65,536 and MaxStreamBufferSize = 16 × 1024 ×
            // 1024 = 16,777,216.
            this.buffer.Write(buffer, offset, length);
        }

        /// <summary>
        /// Marks the end of the data.
        /// </summary>
        public void WriteEnd()
        {
            // The stream does not own the buffer and so never ends it, which means this is the
            // only place the end of the data gets marked.
            this.buffer.WriteEnd();
        }
    }
}
