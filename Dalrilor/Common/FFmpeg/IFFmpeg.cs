/*
 * Describes a wrapper over FFmpeg's format, codec, image and scaling functions that works on
 * managed wrapper types such as AVFormatContext, AVPacket, AVFrame, AVMemoryHandle and
 * SwsContextHandle instead of raw pointers. FFmpeg expects these calls in its usual order:
 * allocate and open the input, then find stream info, then find and open a decoder. After that,
 * repeatedly read a packet, send it, receive frames, scale them and unref the packet and frame,
 * and finally close the codec and the input. Many members return void or bool where the native
 * function returns an int status.
 */
using FFmpeg.AutoGen;
using System.Collections.ObjectModel;
using System.Drawing;
using static FFmpeg.AutoGen.avio_alloc_context_read_packet_func;
using static FFmpeg.AutoGen.avio_alloc_context_seek_func;
using static FFmpeg.AutoGen.avio_alloc_context_write_packet_func;

namespace Dalrilor.Common.FFmpeg
{
    public unsafe interface IFFmpeg
    {
        AVFormatContext avformat_alloc_context();

        AVMemoryHandle av_malloc(ulong size, bool ownsHandle);

        void av_free(AVMemoryHandle handle);

        /// <summary>
        /// FFmpeg hands opaque back to each callback, a non-zero write_flag makes the context
        /// writable, and buffer is the I/O buffer of buffer_size bytes.
        /// </summary>
        AVIOContext avio_alloc_context(
          AVMemoryHandle buffer,
          int buffer_size,
          int write_flag,
          nint opaque,
          avio_alloc_context_read_packet_func read_packet,
          avio_alloc_context_write_packet_func write_packet,
          avio_alloc_context_seek_func seek);

        AVInputFormat av_find_input_format(string shortName);

        void avformat_open_input(AVFormatContext context, string url);

        void avformat_open_input(AVFormatContext context, string url, AVInputFormat inputFormat);

        void avformat_find_stream_info(AVFormatContext context);

        string avcodec_get_name(AVCodecID codecId);

        /// <summary>
        /// The returned handle frees the scaler through sws_freeContext when it is released.
        /// </summary>
        SwsContextHandle sws_getContext(
          int srcW,
          int srcH,
          AVPixelFormat srcFormat,
          int dstW,
          int dstH,
          AVPixelFormat dstFormat,
          int flags);

        AVFrame av_frame_alloc();

        int av_image_get_buffer_size(AVPixelFormat pix_fmt, int width, int height, int align);

        /// <summary>
        /// Points dst_data and dst_linesize into the existing buffer at src. Pass the same format,
        /// size and align that av_image_get_buffer_size was given, so that the buffer is at least
        /// the size the layout needs.
        /// </summary>
        int av_image_fill_arrays(
          ref byte_ptrArray4 dst_data,
          ref int_array4 dst_linesize,
          nint src,
          AVPixelFormat pix_fmt,
          int width,
          int height,
          int align);

        AVCodec avcodec_find_decoder(AVCodecID id);

        /// <summary>
        /// The two overloads take the codec context either as the raw FFmpeg.AutoGen struct by
        /// reference or as the wrapper type; the send, receive and close calls below take only the
        /// raw form.
        /// </summary>
        void avcodec_open2(ref global::FFmpeg.AutoGen.AVCodecContext avctx, AVCodec codec);

        void avcodec_open2(AVCodecContext avctx, AVCodec codec);

        void av_init_packet(AVPacket packet);

        bool av_read_frame(AVFormatContext s, AVPacket packet);

        void avcodec_send_packet(ref global::FFmpeg.AutoGen.AVCodecContext avctx, AVPacket packet);

        bool avcodec_receive_frame(ref global::FFmpeg.AutoGen.AVCodecContext avctx, AVFrame frame);

        /// <summary>
        /// The source arrays have the eight-entry layout of a frame's data and linesize fields,
        /// while the destination arrays have the four-entry layout that av_image_fill_arrays fills.
        /// </summary>
        int sws_scale(
          SwsContextHandle c,
          byte_ptrArray8 srcSlice,
          int_array8 srcStride,
          int srcSliceY,
          int srcSliceH,
          byte_ptrArray4 dst,
          int_array4 dstStride);

        void av_packet_unref(AVPacket pkt);

        void av_frame_unref(AVFrame frame);

        void avcodec_close(ref global::FFmpeg.AutoGen.AVCodecContext avctx);

        void avformat_close_input(AVFormatContext s);

        Size avcodec_align_dimensions(global::FFmpeg.AutoGen.AVCodecContext context, Size size);

        int av_strerror(int errnum, byte* errbuf, ulong errbuf_size);

        AVCodec avcodec_find_encoder(AVCodecID id);

        AVCodecContext avcodec_alloc_context3(AVCodec codec);

        int av_image_alloc(
          ref byte_ptrArray4 pointers,
          ref int_array4 linesizes,
          int w,
          int h,
          AVPixelFormat pix_fmt,
          int align);

        bool avcodec_encode_video2(AVCodecContext context, AVPacket packet, AVFrame frame);

        /// <summary>
        /// Gets the available codec IDs.
        /// </summary>
        /// <returns>A list of available codec IDs.</returns>
        /// <remarks>
        /// This function uses the libavcodec avcodec_descriptor_next() function. See https://ffmpeg.org/doxygen/4.2/group__lavc__codec__desc.html#ga06824576a7af1f7520f22bc4f8e7c537.
        /// </remarks>
        Collection<AVCodecDescriptor> GetAvailableCodecIDs();

        /// <summary>
        /// Get the available codecs.
        /// </summary>
        /// <returns>A list of available codecs.</returns>
        /// <remarks>
        /// This function uses the libavcodec av_codec_next() function. See https://ffmpeg.org/doxygen/4.2/group__lavc__codec.html#gaadca229ad2c21e04cddaecf53d581f55.
        /// </remarks>
        Collection<AVCodec> GetAvailableCodecs();
    }
}
