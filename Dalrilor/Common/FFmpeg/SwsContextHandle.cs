/*
 * Wraps a native SwsContext pointer in a SafeHandle, so the runtime releases it once, through
 * INativeFFmpeg.sws_freeContext, when the handle is disposed or finalized. A null pointer counts
 * as invalid and is never passed to the release call.
 */
using FFmpeg.AutoGen;
using System;
using System.Runtime.InteropServices;

namespace Dalrilor.Common.FFmpeg
{
    public unsafe class SwsContextHandle : SafeHandle
    {
        private readonly INativeFFmpeg ffmpeg;

        public SwsContextHandle(INativeFFmpeg ffmpeg, SwsContext* context)
            : base((IntPtr)context, true)
        {
            if (ffmpeg == null)
            {
                throw new ArgumentNullException(nameof(ffmpeg));
            }

            this.ffmpeg = ffmpeg;
        }

        public override bool IsInvalid
        {
            get
            {
                return this.handle == IntPtr.Zero;
            }
        }

        protected override bool ReleaseHandle()
        {
            this.ffmpeg.sws_freeContext((SwsContext*)(void*)this.DangerousGetHandle());
            return true;
        }
    }
}
