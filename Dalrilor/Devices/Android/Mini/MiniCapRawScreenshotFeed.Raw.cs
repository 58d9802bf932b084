namespace Dalrilor.Devices.Android.Mini
{
    using TurboJpegWrapper;

    /// <content>
    /// Decodes the latest minicap frame into a raw buffer.
    /// </content>
    internal partial class MiniCapRawScreenshotFeed
    {
        /// <summary>
        /// Decodes the latest JPEG frame of the <see cref="MiniCapClient"/> into <paramref name="buffer"/>
        /// as BGRX pixels. Before the first frame, the width and height are 0 and the buffer is left as is.
        /// </summary>
        /// <param name="buffer">
        /// A buffer of at least <see cref="GetUncompressedBufferSize"/> bytes.
        /// </param>
        /// <param name="width">
        /// The width of the screenshot.
        /// </param>
        /// <param name="height">
        /// The height of the screenshot.
        /// </param>
        /// <param name="stride">
        /// The number of bytes between two rows of pixels.
        /// </param>
        public void TakeScreenshot(byte[] buffer, out int width, out int height, out int stride)
        {
            this.Client.ScreenshotLock.EnterReadLock();

            try
            {
                if (this.Client.Screenshot == null || this.Client.ScreenshotSize == 0)
                {
                    width = 0;
                    height = 0;
                    stride = 0;
                    return;
                }

                this.decompressor.Decompress(this.Client.Screenshot, this.Client.ScreenshotSize, buffer, TJPixelFormat.BGRX, out width, out height, out stride);
            }
            finally
            {
                this.Client.ScreenshotLock.ExitReadLock();
            }
        }
    }
}
