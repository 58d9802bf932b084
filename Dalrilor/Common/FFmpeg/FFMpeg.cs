using Dalrilor.Common.Unix;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using FFmpeg.AutoGen;
using FFmpeg.Native;

namespace Dalrilor.Common.FFmpeg
{
    /// <summary>
    /// Provides access to the native FFMpeg API.
    /// </summary>
    public class FFMpeg : IFFmpeg, INativeFFmpeg
    {
        /// <summary>
        /// Kept in a static field so the delegate handed to native code stays reachable and is not
        /// collected while FFmpeg can still call it.
        /// </summary>
        private static av_log_set_callback_callback logCallback;

        /// <summary>
        /// Stores all previously loaded libraries.
        /// </summary>
        private static Dictionary<string, IntPtr> libraryHandles = new Dictionary<string, IntPtr>();

        /// <summary>
        /// Specifies of all libraries have been successfully loaded.
        /// </summary>
        private static bool librariesLoaded = false;

        private av_image_alloc_delegate av_image_alloc_fptr;

        /// <summary>
        /// Initializes an instance of the <see cref="FFMpeg"/> class.
        /// </summary>
        static unsafe FFMpeg()
        {
            // Load the FFMpeg binaries from a platform-specific location (by default,
            // the libs directory relative to the current working directory). This will
            // succeed only if the GetOrLoadLibrary delegate reports all libraries at their
            // expected location; and GetOrLoadLibrary will only report the libraries at their
            // right location if the ffmpeg libries have first been loaded with
            // LibraryLoader.LoadNativeLibrary (called in LoadLibraries).
            DynamicallyLoadedBindings.FunctionResolver = new FFmpegFunctionResolver(GetOrLoadLibrary);

            // Let FFmpeg log verbose messages to the console
            ffmpeg.av_log_set_level(ffmpeg.AV_LOG_VERBOSE);

            // Never pass the anonymous callback method directly - it gets garbage collected!
            logCallback = (p0, level, format, vl) =>
            {
                // Levels are thresholds; lower values are more severe, so show levels up to the current one
                if (level <= ffmpeg.av_log_get_level())
                {
                    // Lines longer than 1024 bytes are cut to fit the buffer; the buffer is
                    // allocated and freed on every logged message.
                    int len = 1024;
                    IntPtr buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(len);
                    try
                    {
                        // The null last argument means the print prefix state is not tracked
                        // across calls.
                        ffmpeg.av_log_format_line(p0, level, format, vl, (byte*)buffer, len, null);
                        // PtrToStringAnsi reads up to the first zero byte, which
                        // av_log_format_line writes within len.
                        string? line = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(buffer);
                        if (!string.IsNullOrEmpty(line))
                        {
                            // Trimming removes the newline FFmpeg puts at the end of most log
                            // lines, since WriteLine adds its own.
                            Console.WriteLine(line.Trim());
                        }
                    }
                    finally
                    {
                        // Freed in finally so an exception from formatting or writing does not
                        // leak the buffer.
                        System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer);
                    }
                }
            };

            // Installed after the delegate is stored in the static field, so it is rooted before
            // native code sees it.
            ffmpeg.av_log_set_callback(logCallback);
        }

        /// <inheritdoc/>
        public void ThrowOnAVError(int ret, bool postiveIndicatesSuccess = true)
        {
            // Zero is success in both modes, so a zero return never throws.
            if (ret == 0)
            {
                return;
            }

            // With postiveIndicatesSuccess set, a positive value such as a byte count or stream
            // index is success; callers that treat positives as errors pass false.
            if (postiveIndicatesSuccess && ret > 0)
            {
                return;
            }

            // Not all the designated return codes of ffmpeg functions represent
            // AVERRORs. Some represent EINVAL, etc.
            if (ret < 0 && ret >= -1024)
            {
                // Codes from -1 to -1024 are treated as negated errno values and turned into Unix
                // exceptions; anything below -1024 falls through to an AVException built from the
                // raw code.
                UnixMarshal.ThrowExceptionForError(UnixMarshal.ToUnixError(-ret));
                // Only reached if ThrowExceptionForError returns without throwing for this errno.
                return;
            }

            // Reached for codes below -1024, and for positive codes when postiveIndicatesSuccess
            // is false.
            throw new AVException(this, (AVError)ret);
        }

        /// <inheritdoc/>
        public unsafe AVFormatContext avformat_alloc_context()
        {
            AVFormatContextHandle formatContextHandle = new AVFormatContextHandle(this, ffmpeg.avformat_alloc_context());
            return new AVFormatContext(this, formatContextHandle);
        }

        /// <inheritdoc/>
        public unsafe AVMemoryHandle av_malloc(ulong size, bool ownsHandle)
        {
            // av_malloc returns null on failure rather than throwing, so the check below maps that
            // to OutOfMemoryException.
            var managedMemory = ffmpeg.av_malloc(size);

            if ((IntPtr)managedMemory == IntPtr.Zero)
            {
                throw new OutOfMemoryException();
            }

            // ownsHandle decides whether disposing the handle frees the memory; pass false when
            // FFmpeg takes over the buffer, for example one given to avio_alloc_context.
            return new AVMemoryHandle(this, managedMemory, ownsHandle);
        }

        /// <inheritdoc/>
        public unsafe void av_free(AVMemoryHandle handle)
        {
            if (handle == null)
            {
                throw new ArgumentNullException(nameof(handle));
            }

            ffmpeg.av_free((void*)handle.NativeObject);
        }

        /// <summary>
        /// Allocate and initialize an AVIOContext for buffered I/O. It must be later freed with av_free().
        /// </summary>
        /// <param name="buffer">Memory block for input/output operations via AVIOContext.</param>
        /// <param name="buffer_size">Controls the size of data in a single call of read- and write-callbacks.</param>
        /// <param name="write_flag">
        /// Indicate whether the buffer is for read or write. Set to 1 if the buffer is to be written to,
        /// otherwise 0.
        /// </param>
        /// <param name="opaque">An opaque pointer verbatim passed to read, write, and seek callback functions.</param>
        /// <param name="read_packet">A function for refilling the buffer.</param>
        /// <param name="write_packet">A function for writing the buffer contents.</param>
        /// <param name="seek">
        /// A function for seeking to specified byte position. Or <code>null</code> if
        /// the stream is unseekable.
        /// </param>
        /// <remarks>
        /// https://ffmpeg.org/doxygen/3.0/aviobuf_8c_source.html
        /// </remarks>
        /// <returns>
        /// Allocated AVIOContext or <code>NULL</code> on failure.
        /// </returns>
        public unsafe AVIOContext avio_alloc_context(AVMemoryHandle buffer, int buffer_size, int write_flag, IntPtr opaque, avio_alloc_context_read_packet_func read_packet, avio_alloc_context_write_packet_func write_packet, avio_alloc_context_seek_func seek)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException(nameof(buffer));
            }

            // The buffer must stay alive for as long as the AVIOContext uses it.
            global::FFmpeg.AutoGen.AVIOContext* avioContext = ffmpeg.avio_alloc_context(buffer.NativeObject, buffer_size, write_flag, (void*)opaque, read_packet, write_packet, seek);

            if ((IntPtr)avioContext == IntPtr.Zero)
            {
                throw new OutOfMemoryException();
            }

            AVIOContextHandle avIOContextHandle = new AVIOContextHandle(this, avioContext);
            return new AVIOContext(this, avIOContextHandle);
        }

        /// <inheritdoc/>
        public unsafe AVInputFormat? av_find_input_format(string shortName)
        {
            global::FFmpeg.AutoGen.AVInputFormat* inputFormat = ffmpeg.av_find_input_format(shortName);

            // An unknown short name yields null rather than an exception.
            if ((IntPtr)inputFormat == IntPtr.Zero)
            {
                return null;
            }

            return new AVInputFormat(inputFormat);
        }

        /// <inheritdoc/>
        public void avformat_open_input(AVFormatContext context, string url)
        {
            this.avformat_open_input(context, url, null);
        }

        /// <inheritdoc/>
        public unsafe void avformat_open_input(AVFormatContext context, string url, AVInputFormat? inputFormat)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            // A local copy is needed because the native call takes a pointer to a pointer and may
            // overwrite it.
            global::FFmpeg.AutoGen.AVFormatContext* ctxHandle = context.NativeObject;
            int err = ffmpeg.avformat_open_input(&ctxHandle, url, inputFormat == null ? null : inputFormat.NativeObject, null);

            // avformat_open_input may null out the caller's pointer on failure, so the handle is
            // marked invalid; its release routine then never frees that context a second time.
            if ((IntPtr)ctxHandle == IntPtr.Zero)
            {
                // Despite the API docs that claim the AVFormatContext will be freed on failure,
                // it actually isn't. This is an issue:
                // https://trac.ffmpeg.org/ticket/6552
                context.Handle.SetHandleAsInvalid();
            }

            // The error is checked only after the handle state is fixed, so a throw leaves the
            // wrapper consistent with the native pointer.
            this.ThrowOnAVError(err);
        }

        /// <inheritdoc/>
        public unsafe void avformat_find_stream_info(AVFormatContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            int err = ffmpeg.avformat_find_stream_info(context.NativeObject, null);
            this.ThrowOnAVError(err);
        }

        /// <inheritdoc/>
        public string avcodec_get_name(AVCodecID codecId)
        {
            return ffmpeg.avcodec_get_name(codecId);
        }

        /// <inheritdoc/>
        public unsafe SwsContextHandle sws_getContext(int srcW, int srcH, AVPixelFormat srcFormat, int dstW, int dstH, AVPixelFormat dstFormat, int flags)
        {
            // Create resampling context.
            return new SwsContextHandle(
                this, ffmpeg.sws_getContext(
                    srcW, srcH, srcFormat,
                    dstW, dstH, dstFormat,
                    flags, null, null, null));
        }

        /// <inheritdoc/>
        public unsafe AVFrame av_frame_alloc()
        {
            // A null result from av_frame_alloc is not checked here and is wrapped as is.
            return new AVFrame(new AVFrameHandle(this, ffmpeg.av_frame_alloc()));
        }

        /// <inheritdoc/>
        public int av_image_get_buffer_size(AVPixelFormat pix_fmt, int width, int height, int align)
        {
            return ffmpeg.av_image_get_buffer_size(pix_fmt, width, height, align);
        }

        /// <inheritdoc/>
        public unsafe int av_image_fill_arrays(ref byte_ptrArray4 dst_data, ref int_array4 dst_linesize, IntPtr src, AVPixelFormat pix_fmt, int width, int height, int align)
        {
            int result = ffmpeg.av_image_fill_arrays(ref dst_data, ref dst_linesize, (byte*)src.ToPointer(), pix_fmt, width, height, align);
            this.ThrowOnAVError(result);

            return result;
        }

        /// <inheritdoc/>
        public unsafe AVCodec avcodec_find_decoder(AVCodecID id)
        {
            // Unlike av_find_input_format, a codec id with no decoder is not reported as null; the
            // null pointer is wrapped.
            global::FFmpeg.AutoGen.AVCodec* codec = ffmpeg.avcodec_find_decoder(id);
            return new AVCodec(new AVCodecHandle(codec));
        }

        /// <summary>
        /// Initialize the AVCodecContext to use the given AVCodec.
        /// </summary>
        /// <param name="avctx">The context to initialize.</param>
        /// <param name="codec">The codec to open the context for.</param>
        public unsafe void avcodec_open2(ref global::FFmpeg.AutoGen.AVCodecContext avctx, AVCodec codec)
        {
            if (codec == null)
            {
                throw new ArgumentNullException(nameof(codec));
            }

            int error = 0;

            // Pinning the struct gives a stable address for the duration of the native call only;
            // FFmpeg must not keep this pointer.
            fixed (global::FFmpeg.AutoGen.AVCodecContext* ptr = &avctx)
            {
                error = ffmpeg.avcodec_open2(ptr, codec.NativeObject, null);
            }

            this.ThrowOnAVError(error);
        }

        /// <inheritdoc/>
        public unsafe void avcodec_open2(AVCodecContext avctx, AVCodec codec)
        {
            if (avctx == null)
            {
                throw new ArgumentNullException(nameof(avctx));
            }

            if (codec == null)
            {
                throw new ArgumentNullException(nameof(codec));
            }

            int error = 0;

            error = ffmpeg.avcodec_open2(avctx.NativeObject, codec.NativeObject, null);
            this.ThrowOnAVError(error);
        }

        /// <inheritdoc/>
        public unsafe void av_init_packet(AVPacket packet)
        {
            if (packet == null)
            {
                throw new ArgumentNullException(nameof(packet));
            }

            ffmpeg.av_init_packet((global::FFmpeg.AutoGen.AVPacket*)(void*)packet.Handle);
        }

        /// <inheritdoc/>
        public unsafe bool av_read_frame(AVFormatContext s, AVPacket packet)
        {
            if (s == null)
            {
                throw new ArgumentNullException(nameof(s));
            }

            if (packet == null)
            {
                throw new ArgumentNullException(nameof(packet));
            }

            var result = ffmpeg.av_read_frame(s.NativeObject, packet.NativeObject);

            // Zero means a packet was read; end of file is reported as false rather than an
            // exception.
            if (result == 0)
            {
                return true;
            }

            if (result == ffmpeg.AVERROR_EOF)
            {
                return false;
            }

            // Positive results are treated as errors here, and the return after this line is only
            // reached if ThrowOnAVError does not throw.
            this.ThrowOnAVError(result, false);
            return false;
        }

        /// <inheritdoc/>
        public unsafe void avcodec_send_packet(ref global::FFmpeg.AutoGen.AVCodecContext avctx, AVPacket packet)
        {
            if (packet == null)
            {
                throw new ArgumentNullException(nameof(packet));
            }

            fixed (global::FFmpeg.AutoGen.AVCodecContext* ctx = &avctx)
            {
                this.ThrowOnAVError(ffmpeg.avcodec_send_packet(ctx, packet.NativeObject));
            }
        }

        /// <inheritdoc/>
        public unsafe bool avcodec_receive_frame(ref global::FFmpeg.AutoGen.AVCodecContext avctx, AVFrame frame)
        {
            if (frame == null)
            {
                throw new ArgumentNullException(nameof(frame));
            }

            int result = 0;

            // avcodec_receive_frame() calls av_frame_unref() on the frame
            // before returning, so there's no need to cal av_frame_unref
            // here.
            fixed (global::FFmpeg.AutoGen.AVCodecContext* ctx = &avctx)
            {
                result = ffmpeg.avcodec_receive_frame(ctx, frame.NativeObject);
            }

            // The result is negated before conversion because errno-style failures come back as
            // negative values; a success of 0 maps to the zero error and so never matches EAGAIN.
            UnixError error = UnixMarshal.ToUnixError(-result);
            if (error == UnixError.EAGAIN)
            {
                // Frames were sent, but no new frames was available
                return false;
            }

            // This constant is compared directly against the raw return value and is treated as
            // "no more frames"; only this code and EAGAIN return false, and every other nonzero
            // code goes to ThrowOnAVError.
            if (result == ffmpeg.AVERROR_EOF)
            {
                // No more frames available
                return false;
            }

            this.ThrowOnAVError(result);
            // True means the frame now holds a decoded picture.
            return true;
        }

        /// <inheritdoc/>
        public unsafe int sws_scale(SwsContextHandle c, byte_ptrArray8 srcSlice, int_array8 srcStride, int srcSliceY, int srcSliceH, byte_ptrArray4 dst, int_array4 dstStride)
        {
            if (c == null)
            {
                throw new ArgumentNullException(nameof(c));
            }

            return ffmpeg.sws_scale((SwsContext*)(void*)c.DangerousGetHandle(), srcSlice, srcStride, srcSliceY, srcSliceH, dst, dstStride);
        }

        /// <inheritdoc/>
        public unsafe void av_packet_unref(AVPacket pkt)
        {
            if (pkt == null)
            {
                throw new ArgumentNullException(nameof(pkt));
            }

            ffmpeg.av_packet_unref(pkt.NativeObject);
        }

        /// <inheritdoc/>
        public unsafe void av_frame_unref(AVFrame frame)
        {
            if (frame == null)
            {
                throw new ArgumentNullException(nameof(frame));
            }

            ffmpeg.av_frame_unref((global::FFmpeg.AutoGen.AVFrame*)(void*)frame.Handle.DangerousGetHandle());
        }

        /// <inheritdoc/>
        public unsafe void avcodec_close(ref global::FFmpeg.AutoGen.AVCodecContext avctx)
        {
            fixed (global::FFmpeg.AutoGen.AVCodecContext* ptr = &avctx)
            {
                ffmpeg.avcodec_close(ptr);
            }
        }

        /// <inheritdoc/>
        public unsafe void avcodec_close(global::FFmpeg.AutoGen.AVCodecContext* avctx)
        {
            ffmpeg.avcodec_close(avctx);
        }

        /// <inheritdoc/>
        public unsafe void avformat_close_input(AVFormatContext? s)
        {
            if (s == null)
            {
                throw new ArgumentNullException(nameof(s));
            }

            // avformat_close_input frees the context and sets the pointer to null; writing it back
            // keeps the wrapper from holding a dangling pointer.
            global::FFmpeg.AutoGen.AVFormatContext* ctxHandle = s.NativeObject;
            ffmpeg.avformat_close_input(&ctxHandle);
            s.NativeObject = ctxHandle;
        }

        /// <inheritdoc/>
        public unsafe void avformat_free_context(global::FFmpeg.AutoGen.AVFormatContext* s)
        {
            ffmpeg.avformat_free_context(s);
        }

        /// <inheritdoc/>
        public unsafe void av_frame_free(global::FFmpeg.AutoGen.AVFrame** frame)
        {
            ffmpeg.av_frame_free(frame);
        }

        /// <inheritdoc/>
        public unsafe void av_free(void* ptr)
        {
            ffmpeg.av_free(ptr);
        }

        /// <inheritdoc/>
        public unsafe void sws_freeContext(SwsContext* swsContext)
        {
            ffmpeg.sws_freeContext(swsContext);
        }

        /// <inheritdoc/>
        public unsafe Size avcodec_align_dimensions(global::FFmpeg.AutoGen.AVCodecContext context, Size size)
        {
            int width = size.Width;
            int height = size.Height;

            // The context is passed by value, so anything the native call writes into it is lost;
            // only the adjusted width and height are returned.
            ffmpeg.avcodec_align_dimensions(&context, &width, &height);

            return new Size(width, height);
        }

        /// <inheritdoc/>
        public unsafe AVCodec avcodec_find_encoder(AVCodecID id)
        {
            global::FFmpeg.AutoGen.AVCodec* codec = ffmpeg.avcodec_find_encoder(id);
            return new AVCodec(new AVCodecHandle(codec));
        }

        /// <inheritdoc/>
        public unsafe AVCodecContext avcodec_alloc_context3(AVCodec codec)
        {
            if (codec == null)
            {
                throw new ArgumentNullException(nameof(codec));
            }

            global::FFmpeg.AutoGen.AVCodecContext* codecContext = ffmpeg.avcodec_alloc_context3(codec.NativeObject);
            var avCodecContextHandle = new AVCodecContextHandle(this, codecContext);
            return new AVCodecContext(this, avCodecContextHandle);
        }

        /// <inheritdoc/>
        public int av_image_alloc(ref byte_ptrArray4 pointers, ref int_array4 linesizes, int w, int h, AVPixelFormat pix_fmt, int align)
        {
            int result = ffmpeg.av_image_alloc(ref pointers, ref linesizes, w, h, pix_fmt, align);
            this.ThrowOnAVError(result);

            return result;
        }

        /// <inheritdoc/>
        public unsafe int av_image_alloc(byte** pointers, int* linesizes, int w, int h, AVPixelFormat pix_fmt, int align)
        {
            // The delegate is looked up lazily once per instance and reused on later calls.
            if (this.av_image_alloc_fptr == null)
            {
                // The function is bound from the avutil handle that LoadLibraries stored, so this
                // relies on that library having been loaded under the key "avutil".
                this.av_image_alloc_fptr = Marshal.GetDelegateForFunctionPointer<av_image_alloc_delegate>(NativeLibrary.GetExport(GetOrLoadLibrary("avutil"), "av_image_alloc"));
            }

            int result = this.av_image_alloc_fptr.Invoke(pointers, linesizes, w, h, pix_fmt, align);
            this.ThrowOnAVError(result);

            return result;
        }

        /// <inheritdoc/>
        public unsafe bool avcodec_encode_video2(AVCodecContext context, AVPacket packet, AVFrame? frame)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            if (packet == null)
            {
                throw new ArgumentNullException(nameof(packet));
            }

            // A null frame is passed through to the native call, which an encoder takes as a
            // request to flush its buffered frames.
            this.ThrowOnAVError(ffmpeg.avcodec_send_frame(context.NativeObject, frame == null ? null : frame.NativeObject));
            int result = ffmpeg.avcodec_receive_packet(context.NativeObject, packet.NativeObject);

            // Returns true only when the encoder filled the packet; false means no output yet even
            // though the call succeeded.
            if (result == ffmpeg.AVERROR(ffmpeg.EAGAIN) || result == ffmpeg.AVERROR_EOF)
            {
                return false;
            }

            this.ThrowOnAVError(result);
            return true;
        }

        /// <inheritdoc/>
        public unsafe Collection<AVCodecDescriptor> GetAvailableCodecIDs()
        {
            Collection<AVCodecDescriptor> codecDescriptors = new Collection<AVCodecDescriptor>();

            global::FFmpeg.AutoGen.AVCodecDescriptor* descriptor = null;
            while (true)
            {
                // Passing null starts the iteration, and each call returns the descriptor after
                // the one given, with null marking the end.
                descriptor = ffmpeg.avcodec_descriptor_next(descriptor);

                if ((IntPtr)descriptor == IntPtr.Zero)
                {
                    return codecDescriptors;
                }

                codecDescriptors.Add(new AVCodecDescriptor(descriptor));
            }
        }

        /// <inheritdoc/>
        public unsafe Collection<AVCodec> GetAvailableCodecs()
        {
            Collection<AVCodec> codecs = new Collection<AVCodec>();

            void* opaq = null;

            global::FFmpeg.AutoGen.AVCodec* codec;
            // opaq holds the iteration state between calls and must start as null to begin at the
            // first codec.
            while ((IntPtr)(codec = ffmpeg.av_codec_iterate(&opaq)) != IntPtr.Zero)
            {
                var codecHandle = new AVCodecHandle(codec);
                codecs.Add(new AVCodec(codecHandle));
            }

            return codecs;
        }

        /// <inheritdoc/>
        public unsafe int av_strerror(int errnum, byte* errbuf, ulong errbuf_size)
        {
            return ffmpeg.av_strerror(errnum, errbuf, errbuf_size);
        }

        /// <summary>
        /// Make sure that all (native) FFmpeg libraries have been loaded successfully.
        /// </summary>
        private static void LoadLibraries()
        {
            // Libraries are loaded once per process; later calls return at once. The flag is not
            // guarded by a lock.
            if (librariesLoaded)
            {
                return;
            }

            // Make sure that the ffmpeg libraries can always be found
            // Easier than to carefully select the right dynamic link libraries library to load for each OS
            if (RuntimeInformation.OSArchitecture == Architecture.Arm64 && RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                // On Linux Arm64 the system copies are loaded by file name, so no bundled binaries
                // are searched for.
                string[] libs = new string[] { "avutil", "avcodec", "avformat", "swscale", "swresample" };

                foreach (var lib in libs)
                {
                    IntPtr handle = NativeLibrary.Load($"lib{lib}.so");
                    // Dictionary.Add throws on duplicate keys, so this path must run only once,
                    // which the flag ensures.
                    libraryHandles.Add(lib, handle);
                }

                librariesLoaded = true;

                return;
            }

            string? binPath = FFmpegBinaries.FindFFmpegLibrary("avutil");
            // If no bundled avutil is found, the flag is still set and nothing is stored, so
            // GetOrLoadLibrary returns IntPtr.Zero for every name.
            if (binPath == null)
            {
                librariesLoaded = true;
                return;
            }

            binPath = Path.GetFullPath(binPath);

            // Tell .NET Core to load the FFmpeg binaries
            string? rootPath = Path.GetDirectoryName(binPath);

            // FFmpeg does not compile kvasaar from source anymore, and instead vendors kvasaar binaries and statically links those. However, only the windows binary seems to be correct.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // libwinpthread is loaded before the FFmpeg libraries so their dependency resolves
                // to the bundled copy.
                var pthread_dll = NativeLibrary.TryLoad(Path.Combine(rootPath, "libwinpthread-1.dll"), out IntPtr pthread) ? pthread : IntPtr.Zero;
                libraryHandles.Add("winpthread", pthread_dll);
            }

            string? kvasaar = null;

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                kvasaar = "libkvazaar-3.dll";
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                kvasaar = "libkvazaar.3.dylib";
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                kvasaar = "libkvazaar.so.3";
            }

            // The kvazaar library is loaded before avcodec, which links against it; this needs the
            // platform to be one of the three above.
            var kvasaar_dll = NativeLibrary.TryLoad(Path.Combine(rootPath, kvasaar), out IntPtr kvazaar) ? kvazaar : IntPtr.Zero;
            libraryHandles.Add("libkvazaar", kvasaar_dll);

            string[] libraries = new string[] { "avutil", "avcodec", "avformat", "swscale", "swresample" };

            foreach (var library in libraries)
            {
                // Each library is found on its own, not just next to avutil.
                var path = Path.GetFullPath(FFmpegBinaries.FindFFmpegLibrary(library));

                // Use NativeLibrary to ensure that the right library is being loaded;
                var handle = NativeLibrary.Load(path);
                libraryHandles.Add(library, handle);
            }

            librariesLoaded = true;
        }

        /// <summary>
        /// Gets or loads a native ffmpeg library.
        /// </summary>
        /// <param name="libraryName">The library to retrieve.</param>
        /// <returns>An <see cref="IntPtr"/> that refers to the native library.</returns>
        private static IntPtr GetOrLoadLibrary(string libraryName)
        {
            // Called whenever FFmpeg.AutoGen asks for a library, so loading happens on first use.
            LoadLibraries();

            if (!libraryHandles.ContainsKey(libraryName))
            {
                // An unknown name or a failed search gives IntPtr.Zero rather than throwing.
                return IntPtr.Zero;
            }

            return libraryHandles[libraryName];
        }

        /// <summary>
        /// Raw-pointer signature used by the pointer overload of av_image_alloc.
        /// </summary>
        private unsafe delegate int av_image_alloc_delegate(byte** pointers, int* linesizes, int w, int h, AVPixelFormat pix_fmt, int align);
    }
}
