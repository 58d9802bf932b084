namespace Dalrilor.Common.FFmpeg
{
    using System;
    using global::FFmpeg.AutoGen;

    /// <summary>
    /// Represents a FFMpeg <see cref="AVIOContext"/>.
    /// </summary>
    public class AVIOContext : IDisposable
    {
        /// <summary>A safe handle which owns this instance.</summary>
        private readonly AVIOContextHandle handle;

        /// <summary>Provides access to the native functionality of FFMpeg.</summary>
        private readonly INativeFFmpeg ffmpeg;

        /// <summary>
        /// Initializes a new instance of the <see cref="AVIOContext"/> class.
        /// </summary>
        /// <param name="ffmpeg">Provides access to the native functionality of FFMpeg.</param>
        /// <param name="handle">A safe handle which owns this instance.</param>
        public AVIOContext(INativeFFmpeg ffmpeg, AVIOContextHandle handle)
        {
            // The handle is checked first, so when both are null the exception names the handle.
            if (handle == null)
            {
                throw new ArgumentNullException(nameof(handle));
            }

            if (ffmpeg == null)
            {
                throw new ArgumentNullException(nameof(ffmpeg));
            }

            this.ffmpeg = ffmpeg;
            this.handle = handle;
        }

        /// <summary>
        /// Gets the safe handle which owns the memory for this <see cref="AVIOContext"/>.
        /// </summary>
        public AVIOContextHandle Handle => this.handle;

        /// <summary>
        /// Gets a pointer to the native FFMpeg <see cref="AVIOContext"/> object.
        /// </summary>
        public unsafe global::FFmpeg.AutoGen.AVIOContext* NativeObject => (global::FFmpeg.AutoGen.AVIOContext*)this.handle.DangerousGetHandle();

        /// <summary>
        /// Gets the <see cref="AVMemoryHandle"/> which owns the memory for this <see cref="AVIOContext"/>.
        /// </summary>
        public unsafe AVMemoryHandle Buffer
        {
            // Each get reads the context's current buffer pointer and wraps it in a new handle.
            // Because that handle does not own the memory, disposing it never calls av_free.
            get => new AVMemoryHandle(this.ffmpeg, this.NativeObject->buffer, false);
        }

        /// <inheritdoc />
        public unsafe void Dispose()
        {
            if (this.handle.IsClosed)
            {
                return;
            }

            new AVMemoryHandle(this.ffmpeg, this.NativeObject->buffer, true).Dispose();
            this.handle.Dispose();
        }
    }
}
