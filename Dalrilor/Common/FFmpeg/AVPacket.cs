namespace Dalrilor.Common.FFmpeg
{
    using System;
    using global::FFmpeg.AutoGen;

    /// <summary>
    /// Owns a native FFmpeg <see cref="global::FFmpeg.AutoGen.AVPacket"/>, allocated with
    /// av_packet_alloc and freed with av_packet_free.
    /// </summary>
    public class AVPacket : IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AVPacket"/> class.
        /// </summary>
        public unsafe AVPacket()
        {
            this.Handle = (IntPtr)ffmpeg.av_packet_alloc();

            if (this.Handle == IntPtr.Zero)
            {
                throw new OutOfMemoryException();
            }
        }

        /// <summary>
        /// Gets the address of the native packet.
        /// </summary>
        public IntPtr Handle { get; private set; }

        /// <summary>
        /// Gets the native packet.
        /// </summary>
        public unsafe global::FFmpeg.AutoGen.AVPacket* NativeObject => (global::FFmpeg.AutoGen.AVPacket*)this.Handle;

        /// <inheritdoc/>
        public unsafe void Dispose()
        {
            var packet = this.NativeObject;
            ffmpeg.av_packet_free(&packet);
            this.Handle = IntPtr.Zero;
        }
    }
}
