/*
 * Decodes the H.264 packets a scrcpy client streams and keeps the latest picture as tightly packed
 * BGRA pixels. The client's reader thread calls OnPacketReceived, which feeds FFmpeg and runs each
 * decoded frame through Convert. The screenshot methods copy from that same buffer under one
 * shared lock, and the PNG path builds on TakeScreenshot. Dispose unsubscribes first and then
 * frees the native objects under the lock, so a decode that is already running finishes before
 * they go.
 */
using Dalrilor.Common.FFmpeg;
using Dalrilor.Primitives;
using Dalrilor.Runtime;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using AutoGen = global::FFmpeg.AutoGen;

namespace Dalrilor.Devices.Android.ScrCpy
{
    /// <summary>
    /// The screen of a device as the scrcpy server streams it: each H.264 packet is decoded with
    /// FFmpeg and the latest picture is kept as BGRA pixels.
    /// </summary>
    internal class ScrCpyRawScreenshotFeed : IRawScreenshotFeed
    {
        private readonly FFMpeg decoder = new FFMpeg();

        private readonly AVCodecContext context;

        private readonly AVFrame frame;

        /// <summary>
        /// Guards pixels, width, height, scaler and the native frame and context between the packet
        /// thread and callers taking screenshots.
        /// </summary>
        private readonly object sync = new object();

        private SwsContextHandle scaler;

        private byte[] pixels;

        private int width;

        private int height;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScrCpyRawScreenshotFeed"/> class.
        /// </summary>
        /// <param name="client">
        /// A started scrcpy client.
        /// </param>
        public ScrCpyRawScreenshotFeed(ScrCpyClient client)
        {
            this.Client = client ?? throw new ArgumentNullException(nameof(client));

            // The codec context is opened once and reused for every packet, since later H.264
            // frames depend on earlier ones.
            AVCodec codec = this.decoder.avcodec_find_decoder(AutoGen.AVCodecID.AV_CODEC_ID_H264);
            this.context = this.decoder.avcodec_alloc_context3(codec);
            this.decoder.avcodec_open2(this.context, codec);
            this.frame = this.decoder.av_frame_alloc();

            // Subscribes only after the decoder is open, so the first packet already has a context
            // to go to.
            this.Client.PacketReceived += this.OnPacketReceived;
        }

        /// <inheritdoc/>
        public event EventHandler ScreenshotReceived;

        /// <summary>
        /// Gets the scrcpy client that provides the video.
        /// </summary>
        public ScrCpyClient Client { get; }

        /// <inheritdoc/>
        public IDevice Device => this.Client.Device;

        /// <inheritdoc/>
        public bool Disposed { get; private set; }

        /// <inheritdoc/>
        public int GetUncompressedBufferSize()
        {
            lock (this.sync)
            {
                // Before the first frame, pixels is null and the size comes from the server's
                // report, e.g. 1080x2340 gives 10,108,800 bytes. Max also covers a decoded frame
                // that is larger than the reported size.
                return Math.Max(this.Client.Width * this.Client.Height * 4, this.pixels?.Length ?? 0);
            }
        }

        /// <inheritdoc/>
        public void TakeScreenshot(byte[] buffer, out int width, out int height, out int stride)
        {
            lock (this.sync)
            {
                if (this.pixels == null)
                {
                    width = height = stride = 0;
                    return;
                }

                width = this.width;
                height = this.height;
                stride = this.width * 4;
                // The caller's buffer must hold pixels.Length bytes, and GetUncompressedBufferSize
                // returned at least that at the time it was called.
                Buffer.BlockCopy(this.pixels, 0, buffer, 0, this.pixels.Length);
            }
        }

        /// <inheritdoc/>
        public System.Drawing.Image TakeScreenshot()
        {
            lock (this.sync)
            {
                if (this.pixels == null)
                {
                    return null;
                }

                // Format32bppRgb stores bytes as B, G, R, unused, which matches the BGRA buffer
                // with alpha ignored.
                var bitmap = new Bitmap(this.width, this.height, PixelFormat.Format32bppRgb);
                var data = bitmap.LockBits(new Rectangle(0, 0, this.width, this.height), ImageLockMode.WriteOnly, bitmap.PixelFormat);

                for (int y = 0; y < this.height; y++)
                {
                    // Copies row by row because the bitmap's stride may be padded, while pixels
                    // rows are exactly width*4 bytes.
                    Marshal.Copy(this.pixels, y * this.width * 4, data.Scan0 + (y * data.Stride), this.width * 4);
                }

                bitmap.UnlockBits(data);
                return bitmap;
            }
        }

        /// <inheritdoc/>
        public byte[] GetCompressedScreenshot()
        {
            using (var stream = new MemoryStream())
            {
                // Returns null while no frame has been decoded yet.
                return this.GetCompressedScreenshot(stream) ? stream.ToArray() : null;
            }
        }

        /// <inheritdoc/>
        public bool GetCompressedScreenshot(Stream stream)
        {
            using (var image = this.TakeScreenshot())
            {
                if (image == null)
                {
                    return false;
                }

                image.Save(stream, ImageFormat.Png);
                return true;
            }
        }

        /// <inheritdoc/>
        public unsafe void Dispose()
        {
            // Unsubscribing first stops new packets, and the lock below waits for an in-flight
            // decode before the native objects are freed.
            this.Client.PacketReceived -= this.OnPacketReceived;

            lock (this.sync)
            {
                this.scaler?.Dispose();
                this.frame.Dispose();
                this.context.Dispose();
                this.Disposed = true;
            }
        }

        private unsafe void OnPacketReceived(object sender, byte[] data)
        {
            bool decoded = false;

            lock (this.sync)
            {
                // A packet already being raised when Dispose ran can still arrive here, and it is
                // ignored.
                if (this.Disposed)
                {
                    return;
                }

                using (var packet = new AVPacket())
                {
                    // Pins the managed array so FFmpeg can read it during the send call.
                    fixed (byte* bytes = data)
                    {
                        packet.NativeObject->data = bytes;
                        packet.NativeObject->size = data.Length;
                        this.decoder.avcodec_send_packet(ref *this.context.NativeObject, packet);
                    }
                }

                // One packet can yield zero or more frames, and the loop drains them until none
                // remain.
                while (this.decoder.avcodec_receive_frame(ref *this.context.NativeObject, this.frame))
                {
                    this.Convert();
                    decoded = true;
                }
            }

            // Raised after the lock is released, so handlers don't hold up decoding or screenshot
            // callers on other threads.
            if (decoded)
            {
                this.ScreenshotReceived?.Invoke(this, EventArgs.Empty);
            }
        }

        private unsafe void Convert()
        {
            // The scaler and buffer are rebuilt only when the frame size changes, e.g. a rotation
            // from 1080x2340 to 2340x1080.
            if (this.scaler == null || this.frame.Width != this.width || this.frame.Height != this.height)
            {
                this.scaler?.Dispose();
                this.width = this.frame.Width;
                this.height = this.frame.Height;
                this.scaler = this.decoder.sws_getContext(this.width, this.height, this.frame.Format, this.width, this.height, AutoGen.AVPixelFormat.AV_PIX_FMT_BGRA, AutoGen.ffmpeg.SWS_BILINEAR);
                this.pixels = new byte[this.width * this.height * 4];
            }

            fixed (byte* destination = this.pixels)
            {
                var data = new AutoGen.byte_ptrArray4();
                var lineSize = new AutoGen.int_array4();
                data[0] = destination;
                // A line size of width*4 gives packed rows, which TakeScreenshot relies on for its
                // stride.
                lineSize[0] = this.width * 4;
                this.decoder.sws_scale(this.scaler, this.frame.Data, this.frame.LineSize, 0, this.height, data, lineSize);
            }
        }
    }
}
