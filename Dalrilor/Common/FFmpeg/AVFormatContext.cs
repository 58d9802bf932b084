namespace Dalrilor.Common.FFmpeg
{
    using System;

    /// <summary>
    /// Wraps a native FFmpeg <see cref="global::FFmpeg.AutoGen.AVFormatContext"/>, owned by an
    /// <see cref="AVFormatContextHandle"/>.
    /// </summary>
    public class AVFormatContext : IDisposable
    {
        /// <summary>Provides access to the FFMpeg native functions.</summary>
        private readonly IFFmpeg ffmpeg;

        /// <summary>
        /// Initializes a new instance of the <see cref="AVFormatContext"/> class.
        /// </summary>
        /// <param name="ffmpeg">Provides access to the FFMpeg functions.</param>
        /// <param name="handle">The handle which owns the native context.</param>
        public AVFormatContext(IFFmpeg ffmpeg, AVFormatContextHandle handle)
        {
            this.ffmpeg = ffmpeg ?? throw new ArgumentNullException(nameof(ffmpeg));
            this.Handle = handle ?? throw new ArgumentNullException(nameof(handle));
        }

        /// <summary>
        /// Gets the handle which owns the native context.
        /// </summary>
        public AVFormatContextHandle Handle { get; }

        /// <summary>
        /// Gets or sets the native context; avformat_close_input sets it to null.
        /// </summary>
        public unsafe global::FFmpeg.AutoGen.AVFormatContext* NativeObject
        {
            get => (global::FFmpeg.AutoGen.AVFormatContext*)this.Handle.DangerousGetHandle();
            set
            {
                if (value == null)
                {
                    this.Handle.SetHandleAsInvalid();
                }
            }
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            this.Handle.Dispose();
        }
    }
}
