/*
 * Adapts a raw screenshot feed into a VNC framebuffer source. It retakes the screenshot only after
 * the feed's ScreenshotReceived event, subscribed in the constructor, has marked the cached frame
 * outdated. Capture reuses one pixel buffer and one framebuffer across calls, replacing each only
 * when it no longer fits.
 */
using RemoteViewing.Vnc;
using System;

namespace Dalrilor.Runtime.Vnc
{
    public class RawScreenshotFeedFramebufferSource : IVncFramebufferSource
    {
        VncFramebuffer framebuffer;
        byte[] decompressedBuffer;
        bool framebufferOutdated;

        public RawScreenshotFeedFramebufferSource(IRawScreenshotFeed screenshotFeed)
        {
            if (screenshotFeed == null)
            {
                throw new ArgumentNullException(nameof(screenshotFeed));
            }

            this.ScreenshotFeed = screenshotFeed;
            this.ScreenshotFeed.ScreenshotReceived += this.OnScreenshotReceived;
        }

        public IRawScreenshotFeed ScreenshotFeed { get; private set; }

        public bool SupportsResizing => false;

        public VncFramebuffer Capture()
        {
            // Returns the cached frame when nothing new has arrived since the last capture; the
            // first call always falls through because framebuffer is still null.
            if (this.framebuffer != null && !this.framebufferOutdated)
            {
                return this.framebuffer;
            }

            int uncompressedBufferSize = this.ScreenshotFeed.GetUncompressedBufferSize();

            // The buffer only grows: if a later size is smaller, the larger array is kept and only
            // its front part is filled.
            if (this.decompressedBuffer == null || this.decompressedBuffer.Length < uncompressedBufferSize)
            {
                this.decompressedBuffer = new byte[uncompressedBufferSize];
            }

            this.ScreenshotFeed.TakeScreenshot(this.decompressedBuffer, out int width, out int height, out int stride);

            if (this.framebuffer == null || this.framebuffer.Width != width || this.framebuffer.Height != height)
            {
                this.framebuffer = new VncFramebuffer(this.ScreenshotFeed.Device.Name, width, height, VncPixelFormat.RGB32);
            }

            // The flag is cleared before copying, so a ScreenshotReceived raised during the copy
            // leaves it set and the next Capture retakes the screenshot.
            this.framebufferOutdated = false;

            VncPixelFormat.Copy(
                this.decompressedBuffer, width, stride, VncPixelFormat.RGB32,
                new VncRectangle(0, 0, width, height),
                this.framebuffer.GetBuffer(), this.framebuffer.Width, this.framebuffer.Stride, this.framebuffer.PixelFormat,
                0, 0);

            return this.framebuffer;
        }

        public ExtendedDesktopSizeStatus SetDesktopSize(int width, int height)
        {
            return ExtendedDesktopSizeStatus.Prohibited;
        }

        private void OnScreenshotReceived(object sender, EventArgs e)
        {
            this.framebufferOutdated = true;
        }
    }
}
