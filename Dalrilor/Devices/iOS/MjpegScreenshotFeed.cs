using System;
using System.Drawing;
using System.IO;
using Dalrilor.Primitives;
using Dalrilor.Runtime;
using TurboJpegWrapper;

namespace Dalrilor.Devices.iOS
{
    /// <summary>
    /// Provides a screenshot feed that uses MJPEG to receive its data.
    /// </summary>
    internal partial class MjpegScreenshotFeed : IRawScreenshotFeed
    {
        /// <summary>
        /// Disposed by this feed's Dispose even though it is passed in from outside.
        /// </summary>
        private readonly MjpegClient mjpegClient;
        private bool disposed = false;

        private readonly TJDecompressor decompressor = new TJDecompressor();

        /// <summary>
        /// Initializes a new instance of the MjpegScreenshotFeed class.
        /// </summary>
        /// <param name="device">The device for which to get screenshots.</param>
        /// <param name="mjpegClient">The client used to connect to the screenshot relay.</param>
        /// <exception cref="System.ArgumentNullException">
        /// If <paramref name="device"/> or <paramref name="mjpegClient"/> is <see langword="null"/>.
        /// </exception>
        public MjpegScreenshotFeed(IDevice device, MjpegClient mjpegClient)
         {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            if (mjpegClient == null)
            {
                throw new ArgumentNullException(nameof(mjpegClient));
            }

            this.mjpegClient = mjpegClient;
            // The client's event is re-raised with its sender unchanged, so handlers see the MJPEG
            // client as sender, not this feed.
            this.mjpegClient.ScreenshotReceived += this.OnScreenshotReceived;

            this.Device = device;
        }

        public event EventHandler ScreenshotReceived;

        public IDevice Device { get; private set; }

        public bool Disposed => this.disposed;

        /// <summary>
        /// Releases all resources used by this <see cref="MjpegScreenshotFeed"/>.
        /// </summary>
        public void Dispose()
        {
            this.mjpegClient?.Dispose();

            this.disposed = true;
        }

        /// <summary>
        /// Only the stream overload produces data. This one always throws.
        /// </summary>
        public byte[] GetCompressedScreenshot()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets the screenshot image in the JPEG format.
        /// </summary>
        /// <param name="stream">
        /// The <see cref="Stream"/> to which the JPEG image should be written.
        /// </param>
        /// <returns>
        /// <c>true</c> if the image was successfully written to the <paramref name="stream"/>;
        /// otherwise <c>false</c>.
        /// </returns>
        public bool GetCompressedScreenshot(Stream stream)
        {
            try
            {
                // Buffer and Length are both read under the client's read lock, so they describe
                // the same frame.
                this.mjpegClient.BufferLock.EnterReadLock();

                // An empty buffer writes nothing to the stream and returns false.
                if (this.mjpegClient.Length == 0)
                {
                    return false;
                }

                // Only the first Length bytes are written, because the buffer can be longer than
                // the current frame.
                stream.Write(this.mjpegClient.Buffer, 0, this.mjpegClient.Length);

                return true;
            }
            finally
            {
                this.mjpegClient.BufferLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Takes a screenshot of the device.
        /// </summary>
        /// <returns>The screenshot as a .NET <see cref="Image"/> object.</returns>
        public Image TakeScreenshot()
        {
            // Always throws, because this feed does not decode frames into an Image.
            throw new NotSupportedException();
        }

        protected void OnScreenshotReceived(object sender, EventArgs e)
        {
            this.ScreenshotReceived?.Invoke(sender, e);
        }
    }
}
