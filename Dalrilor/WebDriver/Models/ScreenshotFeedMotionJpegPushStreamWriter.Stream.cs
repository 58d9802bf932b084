using Microsoft.AspNetCore.Http;
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.WebDriver.Models
{
    public partial class ScreenshotFeedMotionJpegPushStreamWriter
    {
        /// <summary>
        /// How long to wait for a new frame of a feed before sending the current one again.
        /// </summary>
        private static readonly TimeSpan FrameInterval = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Writes the frames of the feed to the response as JPEG images, each followed by the
        /// encapsulation boundary unless <see cref="OmitBoundaries"/> is set, until the feed is
        /// disposed or the request is cancelled.
        /// </summary>
        /// <param name="context">The request whose response receives the frames.</param>
        /// <param name="cancellationToken">A token which stops the stream.</param>
        /// <returns>A task which completes when the stream ends.</returns>
        public async Task OnStreamAvailable(HttpContext context, CancellationToken cancellationToken)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            var frameReceived = new SemaphoreSlim(0);
            EventHandler onScreenshotReceived = (sender, e) => frameReceived.Release();

            if (this.RawFeed != null)
            {
                this.RawFeed.ScreenshotReceived += onScreenshotReceived;
            }

            try
            {
                while (!cancellationToken.IsCancellationRequested && !this.Feed.Disposed)
                {
                    using (var frame = new MemoryStream())
                    {
                        if (this.RawFeed != null && this.ScaleFactor == 100 && !this.ForcePortrait)
                        {
                            this.RawFeed.GetCompressedScreenshot(frame);
                            frame.Position = 0;
                        }
                        else
                        {
                            Image screenshot = this.Feed.TakeScreenshot();

                            if (screenshot != null && this.ForcePortrait && screenshot.Width > screenshot.Height)
                            {
                                screenshot.RotateFlip(RotateFlipType.Rotate270FlipNone);
                            }

                            if (screenshot != null)
                            {
                                this.WriteImage(screenshot, frame);
                            }
                        }

                        if (frame.Length > 0)
                        {
                            await frame.CopyToAsync(context.Response.Body, cancellationToken).ConfigureAwait(false);

                            if (!this.OmitBoundaries)
                            {
                                await WriteEncapsulationBoundary(context.Response.Body, cancellationToken).ConfigureAwait(false);
                            }
                        }
                    }

                    await frameReceived.WaitAsync(FrameInterval, cancellationToken).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
            }
            finally
            {
                if (this.RawFeed != null)
                {
                    this.RawFeed.ScreenshotReceived -= onScreenshotReceived;
                }
            }
        }
    }
}
