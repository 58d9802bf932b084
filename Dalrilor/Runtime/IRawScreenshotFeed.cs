using System;
using System.IO;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Similar to <see cref="IScreenshotFeed"/>, but with additional access to more efficient buffers.
    /// </summary>
    public interface IRawScreenshotFeed : IScreenshotFeed, IDisposable
    {
        /// <summary>
        /// Raised when a new screenshot is received.
        /// </summary>
        event EventHandler ScreenshotReceived;

        /// <summary>
        /// Gets the size of a buffer of uncompressed data. A buffer of this size will be the correct size for
        /// <see cref="TakeScreenshot(byte[], out int, out int, out int)"/>.
        /// </summary>
        /// <returns>The size of the buffer that is required to call
        /// <see cref="TakeScreenshot(byte[], out int, out int, out int)"/>.</returns>
        int GetUncompressedBufferSize();

        /// <summary>
        /// Gets a buffer of uncompressed data.
        /// </summary>
        /// <param name="buffer">
        /// In out. An array that is at least <see cref="GetUncompressedBufferSize"/> long.
        /// </param>
        /// <param name="width">
        /// Gets the width of the screen capture.
        /// </param>
        /// <param name="height">
        /// Gets the height of the screen capture.
        /// </param>
        /// <param name="stride">
        /// Gets the number of bytes between two rows of pixels in the image.
        /// </param>
        void TakeScreenshot(byte[] buffer, out int width, out int height, out int stride);

        /// <summary>
        /// Takes a screenshot of the image and returns the data as a PNG-compressed array.
        /// </summary>
        /// <returns>
        /// A buffer containing a screenshot of the screen.
        /// </returns>
        byte[] GetCompressedScreenshot();

        /// <summary>
        /// Takes a screenshot of the image and returns the data as a PNG-compressed stream.
        /// </summary>
        /// <param name="stream"> The stream from the screen shot of the image.</param>
        /// <returns>
        /// <c>true</c> if the screenshot was successfully written to the stream; otherwise, <c>false</c>.
        /// </returns>
        bool GetCompressedScreenshot(Stream stream);
    }
}
