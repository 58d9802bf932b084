/*
 * Adapts a screenshot feed that returns images into a VNC framebuffer source. Every Capture takes
 * a fresh screenshot and copies it into a framebuffer that is kept across calls. Resizing from the
 * client is not supported.
 */
using RemoteViewing.Vnc;
using RemoteViewing.Windows.Forms;
using System;

namespace Dalrilor.Runtime.Vnc
{
    public class ScreenshotFeedFramebufferSource : IVncFramebufferSource
    {
        VncFramebuffer framebuffer;

        public ScreenshotFeedFramebufferSource(IScreenshotFeed screenshotFeed)
        {
            if (screenshotFeed == null)
            {
                throw new ArgumentNullException(nameof(screenshotFeed));
            }

            this.ScreenshotFeed = screenshotFeed;
        }

        public IScreenshotFeed ScreenshotFeed { get; private set; }

        public bool SupportsResizing => false;

        public VncFramebuffer Capture()
        {
            using (var screenshot = this.ScreenshotFeed.TakeScreenshot())
            using (var source = new System.Drawing.Bitmap(screenshot))
            {
                // A new framebuffer is built only on the first call or when the screenshot's width
                // or height changes; otherwise the existing one is overwritten in place.
                if (this.framebuffer == null || this.framebuffer.Width != screenshot.Width || this.framebuffer.Height != screenshot.Height)
                {
                    this.framebuffer = new VncFramebuffer(this.ScreenshotFeed.Device?.Name ?? "Dalrilor", screenshot.Width, screenshot.Height, new VncPixelFormat());
                }


                // The copy runs under the framebuffer's SyncRoot, so code holding the same lock
                // never sees a partly copied frame.
                lock (this.framebuffer.SyncRoot)
                {
                    VncBitmap.CopyToFramebuffer(source, new VncRectangle(0, 0, screenshot.Width, screenshot.Height), this.framebuffer, 0, 0);

                    return this.framebuffer;
                }
            }
        }

        public ExtendedDesktopSizeStatus SetDesktopSize(int width, int height)
        {
            throw new NotImplementedException();
        }
    }
}
