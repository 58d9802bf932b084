namespace Dalrilor.Common.FFmpeg
{
    using System;
    using System.Runtime.InteropServices;
    using global::FFmpeg.AutoGen;

    /// <summary>
    /// <para>
    /// Represents a safe handle <see cref="AVCodec"/>.
    /// </para>
    /// <para>
    /// Because an <see cref="AVCodec"/> is never disposed, we must use a safe handle to dispose of it. This
    /// way, the runtime will automatically take care of this.
    /// </para>
    /// </summary>
    public class AVCodecHandle : SafeHandle
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AVCodecHandle"/> class.
        /// </summary>
        /// <param name="codec">
        /// A pointer to the native FFMpeg <see cref="AVCodec"/> which this instance owns.
        /// </param>
        public unsafe AVCodecHandle(global::FFmpeg.AutoGen.AVCodec* codec)
            : base((IntPtr)codec, true)
        {
        }

        /// <inheritdoc />
        public override bool IsInvalid => this.handle == IntPtr.Zero;

        /// <inheritdoc />
        protected override bool ReleaseHandle()
        {
            // Nothing is freed here; disposing only marks the handle closed. Returning true keeps
            // the runtime from reporting a release failure.
            return true;
        }
    }
}
