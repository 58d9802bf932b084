namespace Dalrilor.Common.FFmpeg
{
    using System;
    using System.Runtime.InteropServices;
    using global::FFmpeg.AutoGen;

    /// <summary>
    /// Represents a safe handle <see cref="AVFormatContext"/>.
    /// </summary>
    public class AVFormatContextHandle : SafeHandle
    {
        /// <summary>
        /// Provides access to the native functionality of FFMpeg.
        /// </summary>
        private readonly INativeFFmpeg ffmpeg;

        /// <summary>
        /// Initializes a new instance of the <see cref="AVFormatContextHandle"/> class.
        /// </summary>
        /// <param name="ffmpeg">
        /// Provides access to the native functionality of FFMpeg.
        /// </param>
        /// <param name="context">
        /// A pointer to the native FFMpeg <see cref="AVFormatContext"/> which this instance owns.
        /// </param>
        public unsafe AVFormatContextHandle(INativeFFmpeg ffmpeg, global::FFmpeg.AutoGen.AVFormatContext* context)
            : base((IntPtr)context, true)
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

        /// <inheritdoc />
        protected unsafe override bool ReleaseHandle()
        {
            // avformat_free_context also frees the streams the context holds, so AVStream wrappers
            // over those streams must not be used after this runs.
            this.ffmpeg.avformat_free_context((global::FFmpeg.AutoGen.AVFormatContext*)this.handle);
            return true;
        }
    }
}
