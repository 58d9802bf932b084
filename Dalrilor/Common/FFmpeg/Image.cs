using System;
using System.Buffers;

namespace Dalrilor.Common.FFmpeg
{
    /// <summary>
    /// Owns a buffer rented from the shared pool. Dispose returns it, so Pixels must not be used
    /// afterwards.
    /// </summary>
    internal class Image : IDisposable
    {
        public Image(int width, int height, int stride, int length)
        {
            if (width <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(width));
            }

            if (height <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(height));
            }

            if (stride < width)
            {
                throw new ArgumentOutOfRangeException(nameof(stride));
            }

            // Three bytes per pixel, so 640 x 480 needs at least 921,600 bytes.
            if (length < width * height * 3)
            {
                throw new ArgumentOutOfRangeException(nameof(length));
            }

            this.Width = width;
            this.Height = height;
            this.Stride = stride;
            // Rent may return an array longer than length, and its contents are not cleared, so
            // bytes from earlier use can remain.
            this.Pixels = ArrayPool<byte>.Shared.Rent(length);
        }

        public int Stride { get; set; }

        /// <summary>
        /// Gets the width of the image.
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Gets the height of the image.
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// Gets the pixels in the image. The data is provided in BGR order.
        /// </summary>
        public byte[] Pixels { get; set; }

        public void Dispose()
        {
            ArrayPool<byte>.Shared.Return(this.Pixels);
        }
    }
}
