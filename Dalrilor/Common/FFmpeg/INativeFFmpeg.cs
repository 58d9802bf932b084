/*
 * Raw-pointer forms of FFmpeg free and close calls, for code that holds only a native pointer,
 * such as SwsContextHandle releasing its scaler; av_frame_free takes a pointer to the frame
 * pointer.
 */
using FFmpeg.AutoGen;

namespace Dalrilor.Common.FFmpeg
{
    public unsafe interface INativeFFmpeg
    {
        void avformat_free_context(global::FFmpeg.AutoGen.AVFormatContext* s);

        void av_frame_free(global::FFmpeg.AutoGen.AVFrame** frame);

        void av_free(void* ptr);

        void sws_freeContext(SwsContext* swsContext);

        void avcodec_close(global::FFmpeg.AutoGen.AVCodecContext* avctx);

        int av_image_alloc(
            byte** pointers,
            int* linesizes,
            int w,
            int h,
            AVPixelFormat pix_fmt,
            int align);
    }
}
