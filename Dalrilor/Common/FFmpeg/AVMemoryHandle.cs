namespace Dalrilor.Common.FFmpeg
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// <para>
    /// Represents a block of memory which was allocated by FFMpeg.
    /// </para>
    /// <para>
    /// <b>Important note:</b> in FFMpeg, the ownership of memory is determined on a situation by on basis.
    /// This means that sometimes an object takes ownership of the memory, sometimes it doesn't. Either way,
    /// we must dispose of the memory when we're done with using it, so we still need to keep track of it.
    /// </para>
    /// </summary>
    public class AVMemoryHandle : SafeHandle
    {
        /// <summary>
        /// Provides access to the native functionality of FFMpeg.
        /// </summary>
        private readonly INativeFFmpeg ffmpeg;

        /// <summary>
        /// Initializes a new instance of the <see cref="AVMemoryHandle"/> class.
        /// </summary>
        /// <param name="ffmpeg">
        /// Provides access to the native functionality of FFMpeg.
        /// </param>
        /// <param name="context">
        /// A pointer to the block of memory this instance represents.
        /// </param>
        /// <param name="ownsHandle">
        /// Whether this instance takes ownership of the memory.
        /// </param>
        public unsafe AVMemoryHandle(INativeFFmpeg ffmpeg, void* context, bool ownsHandle)
            : base((IntPtr)context, ownsHandle)
        {
            if (ffmpeg == null)
            {
                throw new ArgumentNullException(nameof(ffmpeg));
            }

            // The ffmpeg instance is kept because ReleaseHandle frees through it.
            this.ffmpeg = ffmpeg;
        }

        /// <inheritdoc />
        public override bool IsInvalid => this.handle == IntPtr.Zero;

        /// <summary>
        /// Gets a pointer to the block of memory which this instance represents.
        /// </summary>
        public unsafe byte* NativeObject => (byte*)this.handle;

        /// <inheritdoc />
        protected override unsafe bool ReleaseHandle()
        {
            // Runs only when the handle owns the memory, and it uses av_free, so only memory from
            // FFmpeg's allocator may be wrapped with ownsHandle set to true.
            this.ffmpeg.av_free(this.NativeObject);
            return true;
        }
    }
}
