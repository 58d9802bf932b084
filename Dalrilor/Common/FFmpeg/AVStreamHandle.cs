namespace Dalrilor.Common.FFmpeg
{
    using System;
    using System.Runtime.InteropServices;
    using global::FFmpeg.AutoGen;

    /// <summary>
    /// Represents a safe handle to a <see cref="AVStream"/> object.
    /// </summary>
    public class AVStreamHandle : SafeHandle
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AVStreamHandle"/> class.
        /// </summary>
        /// <param name="context">
        /// A pointer to the <see cref="AVStream"/> object to manage.
        /// </param>
        public unsafe AVStreamHandle(global::FFmpeg.AutoGen.AVStream* context)
            : base((IntPtr)context, true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AVStreamHandle"/> class.
        /// </summary>
        /// <param name="context">
        /// A pointer to the <see cref="AVStream"/> object to manage.
        /// </param>
        /// <param name="ownsHandle">
        /// Whether this instance takes ownership of the object.
        /// </param>
        public unsafe AVStreamHandle(global::FFmpeg.AutoGen.AVStream* context, bool ownsHandle)
            : base((IntPtr)context, ownsHandle)
        {
        }

        /// <inheritdoc />
        public override bool IsInvalid => this.handle == IntPtr.Zero;

        /// <inheritdoc />
        protected override bool ReleaseHandle()
        {
            // Release does nothing, because the format context that holds a stream frees it in
            // avformat_free_context; freeing it here as well would release it twice.
            return true;
        }
    }
}
