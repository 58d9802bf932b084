// Stand-in for TurboJpegWrapper: a JPEG decoder over the system's libjpeg-turbo TurboJPEG library
// (libturbojpeg.so.0, Debian package libturbojpeg0), with only what this project uses.
using System;
using System.Runtime.InteropServices;

namespace TurboJpegWrapper
{
    /// <summary>
    /// The layout of the decoded pixels.
    /// </summary>
    public enum TJPixelFormat
    {
        /// <summary>
        /// Four bytes a pixel: blue, green, red and an unused byte.
        /// </summary>
        BGRX = 3,
    }

    /// <summary>
    /// Decodes JPEG images to raw pixels. The native decoder is created on the first decode, so
    /// sizing a buffer does not need the native library.
    /// </summary>
    public class TJDecompressor
    {
        private const string Library = "libturbojpeg.so.0";

        private DecompressorHandle handle;

        /// <summary>
        /// Gets the number of bytes that a decoded image of the given size takes.
        /// </summary>
        public int GetBufferSize(int height, int width, TJPixelFormat pixelFormat)
        {
            return height * width * PixelSize(pixelFormat);
        }

        /// <summary>
        /// Decodes a JPEG image into <paramref name="outBuf"/>, rows top to bottom with no padding.
        /// </summary>
        /// <param name="jpegBuf">The buffer holding the JPEG image.</param>
        /// <param name="jpegBufSize">The length of the JPEG image, in bytes.</param>
        /// <param name="outBuf">The buffer for the pixels; see <see cref="GetBufferSize"/>.</param>
        /// <param name="destPixelFormat">The layout of the pixels.</param>
        /// <param name="width">The width of the image, in pixels.</param>
        /// <param name="height">The height of the image, in pixels.</param>
        /// <param name="stride">The length of one row of pixels, in bytes.</param>
        public void Decompress(byte[] jpegBuf, int jpegBufSize, byte[] outBuf, TJPixelFormat destPixelFormat, out int width, out int height, out int stride)
        {
            if (jpegBuf == null)
            {
                throw new ArgumentNullException(nameof(jpegBuf));
            }

            if (outBuf == null)
            {
                throw new ArgumentNullException(nameof(outBuf));
            }

            lock (this)
            {
                if (this.handle == null)
                {
                    this.handle = tjInitDecompress();
                    if (this.handle.IsInvalid)
                    {
                        throw new InvalidOperationException("The TurboJPEG decompressor could not be created.");
                    }
                }

                var size = new CULong((nuint)jpegBufSize);
                this.Check(tjDecompressHeader3(this.handle, jpegBuf, size, out width, out height, out _, out _));

                stride = width * PixelSize(destPixelFormat);
                if (outBuf.Length < stride * height)
                {
                    throw new ArgumentOutOfRangeException(nameof(outBuf), $"The image needs {stride * height} bytes.");
                }

                this.Check(tjDecompress2(this.handle, jpegBuf, size, outBuf, width, stride, height, (int)destPixelFormat, 0));
            }
        }

        private static int PixelSize(TJPixelFormat pixelFormat)
        {
            switch (pixelFormat)
            {
                case TJPixelFormat.BGRX:
                    return 4;
                default:
                    throw new ArgumentOutOfRangeException(nameof(pixelFormat));
            }
        }

        private void Check(int result)
        {
            if (result != 0)
            {
                throw new InvalidOperationException(Marshal.PtrToStringAnsi(tjGetErrorStr2(this.handle)));
            }
        }

        [DllImport(Library)]
        private static extern DecompressorHandle tjInitDecompress();

        [DllImport(Library)]
        private static extern int tjDecompressHeader3(DecompressorHandle handle, byte[] jpegBuf, CULong jpegSize, out int width, out int height, out int jpegSubsamp, out int jpegColorspace);

        [DllImport(Library)]
        private static extern int tjDecompress2(DecompressorHandle handle, byte[] jpegBuf, CULong jpegSize, byte[] dstBuf, int width, int pitch, int height, int pixelFormat, int flags);

        [DllImport(Library)]
        private static extern IntPtr tjGetErrorStr2(DecompressorHandle handle);

        [DllImport(Library)]
        private static extern int tjDestroy(IntPtr handle);

        /// <summary>
        /// The native decompressor; destroyed when no longer used.
        /// </summary>
        private sealed class DecompressorHandle : SafeHandle
        {
            public DecompressorHandle()
                : base(IntPtr.Zero, true)
            {
            }

            public override bool IsInvalid => this.handle == IntPtr.Zero;

            protected override bool ReleaseHandle()
            {
                return tjDestroy(this.handle) == 0;
            }
        }
    }
}
