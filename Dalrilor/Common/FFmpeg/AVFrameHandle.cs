namespace Dalrilor.Common.FFmpeg
{
    using System;
    using System.Runtime.InteropServices;
    using global::FFmpeg.AutoGen;

    /// <summary>
    /// Represents a safe handle <see cref="AVFrame"/>.
    /// </summary>
    public partial class AVFrameHandle : SafeHandle
    {
        /// <summary>Provides access to the FFMpeg native functions.</summary>
        private readonly INativeFFmpeg ffmpeg;

        /// <summary>
        /// Initializes a new instance of the <see cref="AVFrameHandle"/> class.
        /// </summary>
        /// <param name="ffmpeg">
        /// Provides access to the native functionality of FFMpeg.
        /// </param>
        /// <param name="context">
        /// A pointer to the native FFMpeg <see cref="AVFrame"/> which this instance owns.
        /// </param>
        public unsafe AVFrameHandle(INativeFFmpeg ffmpeg, global::FFmpeg.AutoGen.AVFrame* context)
            : base((IntPtr)context, true)
        {
            if (ffmpeg == null)
            {
                throw new ArgumentNullException(nameof(ffmpeg));
            }

            // Zero is the only invalid value (see IsInvalid), so a null frame pointer gives a
            // handle that the runtime never releases.
            this.ffmpeg = ffmpeg;
        }

        /// <inheritdoc />
        public override bool IsInvalid => this.handle == IntPtr.Zero;
    }
}
