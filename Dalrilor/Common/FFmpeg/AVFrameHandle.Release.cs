namespace Dalrilor.Common.FFmpeg
{
    /// <summary>
    /// Frees the frame with av_frame_free.
    /// </summary>
    public partial class AVFrameHandle
    {
        /// <inheritdoc />
        protected override unsafe bool ReleaseHandle()
        {
            var frame = (global::FFmpeg.AutoGen.AVFrame*)this.handle;
            this.ffmpeg.av_frame_free(&frame);
            return true;
        }
    }
}
