namespace Dalrilor.Common.FFmpeg
{
    using System;
    using System.Runtime.InteropServices;
    using global::FFmpeg.AutoGen;

    /// <summary>
    /// Represents a safe handle <see cref="AVIOContext"/>.
    /// </summary>
    public class AVIOContextHandle : SafeHandle
    {
        /// <summary>
        /// Provides access to the native functionality of FFMpeg.
        /// </summary>
        private readonly INativeFFmpeg ffmpeg;

        /// <summary>
        /// Initializes a new instance of the <see cref="AVIOContextHandle"/> class.
        /// </summary>
        /// <param name="ffmpeg">
        /// Provides access to the native functionality of FFMpeg.
        /// </param>
        /// <param name="context">
        /// A pointer to the native FFMpeg <see cref="AVIOContext"/> which this instance owns.
        /// </param>
        public unsafe AVIOContextHandle(INativeFFmpeg ffmpeg, global::FFmpeg.AutoGen.AVIOContext* context)
            : base((IntPtr)context, true)
        {
            if (ffmpeg == null)
            {
                throw new ArgumentNullException(nameof(ffmpeg));
            }

            this.ffmpeg = ffmpeg;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AVIOContextHandle"/> class.
        /// </summary>
        /// <param name="ffmpeg">
        /// Provides access to the native functionality of FFMpeg.
        /// </param>
        /// <param name="context">
        /// A pointer to the native FFMpeg <see cref="AVIOContext"/> which this instance owns.
        /// </param>
        /// <param name="ownsHandle">
        /// Whether this instance takes ownership of the memory.
        /// </param>
        public unsafe AVIOContextHandle(INativeFFmpeg ffmpeg, global::FFmpeg.AutoGen.AVIOContext* context, bool ownsHandle)
            : base((IntPtr)context, ownsHandle)
        {
            // With ownsHandle set to false, ReleaseHandle never runs and the context is not freed
            // here, for contexts owned elsewhere.
            if (ffmpeg == null)
            {
                throw new ArgumentNullException(nameof(ffmpeg));
            }

            this.ffmpeg = ffmpeg;
        }

        /// <inheritdoc />
        public override bool IsInvalid => this.handle == IntPtr.Zero;

        /// <inheritdoc />
        protected override unsafe bool ReleaseHandle()
        {
            // av_free releases only the context struct; its data buffer is a separate block,
            // reached through AVIOContext.Buffer.
            this.ffmpeg.av_free((void*)this.handle);
            // No result is checked; true tells the runtime the release succeeded.
            return true;
        }
    }
}
