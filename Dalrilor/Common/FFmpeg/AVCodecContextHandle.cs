namespace Dalrilor.Common.FFmpeg
{
    using System;
    using System.Runtime.InteropServices;
    using global::FFmpeg.AutoGen;

    /// <summary>
    /// <para>
    /// Represents a safe handle <see cref="AVCodecContext"/>.
    /// </para>
    /// </summary>
    public class AVCodecContextHandle : SafeHandle
    {
        /// <summary>
        /// Provides access to the native functionality of FFMpeg.
        /// </summary>
        private INativeFFmpeg ffmpeg;

        /// <summary>
        /// Initializes a new instance of the <see cref="AVCodecContextHandle"/> class.
        /// </summary>
        /// <param name="ffmpeg">
        /// Provides access to the native functionality of FFMpeg.
        /// </param>
        /// <param name="codec">
        /// A pointer to the native FFMpeg <see cref="AVCodecContext"/> which this instance owns.
        /// </param>
        public unsafe AVCodecContextHandle(INativeFFmpeg ffmpeg, global::FFmpeg.AutoGen.AVCodecContext* codec)
            : base((IntPtr)codec, true)
        {
            // The ffmpeg instance is required because ReleaseHandle calls through it.
            if (ffmpeg == null)
            {
                throw new ArgumentNullException(nameof(ffmpeg));
            }

            this.ffmpeg = ffmpeg;
        }

        /// <inheritdoc />
        public override bool IsInvalid => this.handle == IntPtr.Zero;

        /// <summary>
        /// Gets a pointer to the native <see cref="AVCodecContext"/> structure.
        /// </summary>
        public unsafe global::FFmpeg.AutoGen.AVCodecContext* NativeObject => (global::FFmpeg.AutoGen.AVCodecContext*)this.handle;

        /// <inheritdoc />
        protected override unsafe bool ReleaseHandle()
        {
            // Close comes before free: avcodec_close releases the state held inside the context,
            // and av_free then releases the struct itself. Reversing them would make the close
            // read freed memory.
            this.ffmpeg.avcodec_close(this.NativeObject);
            this.ffmpeg.av_free(this.NativeObject);
            // No result from the native calls is checked; true tells the runtime the release
            // succeeded.
            return true;
        }
    }
}
