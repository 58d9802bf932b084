namespace Dalrilor.Devices.iOS
{
    using TurboJpegWrapper;

    /// <summary>
    /// The raw screenshots of the <see cref="MjpegScreenshotFeed"/>: its latest JPEG image decoded
    /// to BGRX pixels.
    /// </summary>
    internal partial class MjpegScreenshotFeed
    {
        /// <summary>
        /// Gets the size of the buffer that <see cref="TakeScreenshot(byte[], out int, out int, out int)"/>
        /// needs for the latest image: its size is read from the frame header of the JPEG image.
        /// </summary>
        /// <returns>
        /// The number of bytes, or 0 if there is no image yet.
        /// </returns>
        public int GetUncompressedBufferSize()
        {
            this.mjpegClient.BufferLock.EnterReadLock();

            try
            {
                byte[] jpeg = this.mjpegClient.Buffer;

                // Markers follow the start of image (FF D8); each but a frame header is skipped by
                // its length. A start-of-frame marker (C0 to CF, but not C4, C8 or CC) holds the
                // precision, the height and then the width.
                for (int i = 2; i + 8 < this.mjpegClient.Length && jpeg[i] == 0xFF;)
                {
                    byte marker = jpeg[i + 1];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        int height = (jpeg[i + 5] << 8) | jpeg[i + 6];
                        int width = (jpeg[i + 7] << 8) | jpeg[i + 8];
                        return this.decompressor.GetBufferSize(height, width, TJPixelFormat.BGRX);
                    }

                    i += 2 + ((jpeg[i + 2] << 8) | jpeg[i + 3]);
                }

                return 0;
            }
            finally
            {
                this.mjpegClient.BufferLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Decodes the latest image into <paramref name="buffer"/>.
        /// </summary>
        /// <param name="buffer">
        /// A buffer of at least <see cref="GetUncompressedBufferSize"/> bytes.
        /// </param>
        /// <param name="width">
        /// The width of the screenshot; 0 if there is no image yet.
        /// </param>
        /// <param name="height">
        /// The height of the screenshot.
        /// </param>
        /// <param name="stride">
        /// The number of bytes between two rows of pixels.
        /// </param>
        public void TakeScreenshot(byte[] buffer, out int width, out int height, out int stride)
        {
            this.mjpegClient.BufferLock.EnterReadLock();

            try
            {
                if (this.mjpegClient.Length == 0)
                {
                    width = 0;
                    height = 0;
                    stride = 0;
                    return;
                }

                this.decompressor.Decompress(this.mjpegClient.Buffer, this.mjpegClient.Length, buffer, TJPixelFormat.BGRX, out width, out height, out stride);
            }
            finally
            {
                this.mjpegClient.BufferLock.ExitReadLock();
            }
        }
    }
}
