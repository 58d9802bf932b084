namespace Dalrilor.Common.FFmpeg
{
    using System;
    using global::FFmpeg.AutoGen;

    /// <summary>
    /// Represents a FFMpeg <see cref="AVCodecContext"/>.
    /// </summary>
    public class AVCodecContext : IDisposable
    {
        /// <summary>
        /// Provides access to the native functionality of FFMpeg.
        /// </summary>
        private readonly INativeFFmpeg ffmpeg;

        /// <summary>
        /// A <see cref="AVCodecContextHandle"/> which owns a pointer to a native FFMpeg <see cref="AVCodecContext"/>.
        /// </summary>
        private AVCodecContextHandle handle;

        /// <summary>
        /// Initializes a new instance of the <see cref="AVCodecContext"/> class.
        /// </summary>
        /// <param name="ffmpeg">
        /// Provides access to the native functionality of FFMpeg.
        /// </param>
        /// <param name="handle">
        /// The <see cref="AVCodecContextHandle"/> which owns the <see cref="AVCodecContext"/> for this context.
        /// </param>
        public AVCodecContext(INativeFFmpeg ffmpeg, AVCodecContextHandle handle)
        {
            // Both arguments are checked before any field is set, so a failed constructor leaves
            // no partly built context. The handle is checked first, so when both are null the
            // exception names the handle.
            if (handle == null)
            {
                throw new ArgumentNullException(nameof(handle));
            }

            if (ffmpeg == null)
            {
                throw new ArgumentNullException(nameof(ffmpeg));
            }

            this.handle = handle;
            this.ffmpeg = ffmpeg;
        }

        /// <summary>
        /// Gets a pointer to the native <see cref="AVCodecContext"/> structure.
        /// </summary>
        public unsafe global::FFmpeg.AutoGen.AVCodecContext* NativeObject => this.handle.NativeObject;

        /// <summary>
        /// Gets or sets the bit rate of this context.
        /// </summary>
        public unsafe long BitRate
        {
            // Every property reads or writes the native struct directly and nothing is cached, so
            // values set by native code show up at once, and values set here take effect only when
            // native code next reads them.
            get => this.NativeObject->bit_rate;
            set => this.NativeObject->bit_rate = value;
        }

        /// <summary>
        /// Gets or sets the width of the codec context, in pixels.
        /// </summary>
        public unsafe int Width
        {
            get => this.NativeObject->width;
            set => this.NativeObject->width = value;
        }

        /// <summary>
        /// Gets or sets the height of the codec context, in pixels.
        /// </summary>
        public unsafe int Height
        {
            get => this.NativeObject->height;
            set => this.NativeObject->height = value;
        }

        /// <summary>
        /// Gets or sets the time base of the codec context.
        /// </summary>
        public unsafe AVRational TimeBase
        {
            // AVRational is a struct and the getter returns a copy; changing a field of that copy
            // leaves the context unchanged, so assign a whole new value through the setter.
            get => this.NativeObject->time_base;
            set => this.NativeObject->time_base = value;
        }

        /// <summary>
        /// Gets or sets the number of pictures in a group of pictures, or 0 for intra-only.
        /// </summary>
        public unsafe int GopSize
        {
            get => this.NativeObject->gop_size;
            set => this.NativeObject->gop_size = value;
        }

        /// <summary>
        /// Gets or sets the maximum number of B-frames between non-B-frames.
        /// </summary>
        public unsafe int MaxBFrames
        {
            get => this.NativeObject->max_b_frames;
            set => this.NativeObject->max_b_frames = value;
        }

        /// <summary>
        /// Gets or sets the pixel format.
        /// </summary>
        public unsafe AVPixelFormat PixelFormat
        {
            get => this.NativeObject->pix_fmt;
            set => this.NativeObject->pix_fmt = value;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // After Dispose no property may be used, because each one dereferences the native
            // context the handle has released.
            this.handle.Dispose();
        }
    }
}
