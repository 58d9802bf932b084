/*
 * Sends one screenshot feed to a client as multipart/x-mixed-replace JPEG frames. The constructor
 * validates its inputs and sets up JPEG saving at quality 100. The static separator write marks
 * where one frame ends and the next begins, and WriteImage scales a screenshot and encodes it into
 * a stream ready to be read from the start.
 */
using Microsoft.AspNetCore.Http;
using Dalrilor.Primitives;
using Dalrilor.Runtime;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.WebDriver.Models
{
    // See https://stackoverflow.com/questions/8536093/what-is-multipart-x-mixed-replace
    public partial class ScreenshotFeedMotionJpegPushStreamWriter
    {
        private readonly ImageCodecInfo jpegCodec;
        private readonly EncoderParameters jpegParameters;
        private readonly int screenshotFeedId;

        /// <summary>
        /// The multipart separator below is built from this token, so any header announcing the
        /// boundary must use the same value.
        /// </summary>
        public const string Boundary = "gc0p4Jq0M2Yt08jU534c0p";
        /// <summary>
        /// Computed once. The leading CRLF ends the previous part, and the blank line after the
        /// Content-Type header starts the JPEG bytes.
        /// </summary>
        private static readonly byte[] EncapsulationBoundary = Encoding.UTF8.GetBytes(string.Concat("\r\n--", Boundary, "\r\nContent-Type: image/jpeg\r\n\r\n"));

        public ScreenshotFeedMotionJpegPushStreamWriter(ConfigSettings settings, IDevice device, IScreenshotFeed feed, int screenshotFeedId, int scaleFactor)
        {
            if (feed == null)
            {
                throw new ArgumentNullException(nameof(feed));
            }

            // ScaleFactor is a percentage: 100 leaves the size unchanged and 50 halves each side,
            // so zero or negative values are rejected.
            if (scaleFactor <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(scaleFactor));
            }

            this.Settings = settings;
            this.Device = device;
            this.Feed = feed;
            this.ScaleFactor = scaleFactor;
            this.screenshotFeedId = screenshotFeedId;

            // The search stops at the first JPEG entry; if there is no match, jpegCodec stays
            // null.
            foreach (var encoder in ImageCodecInfo.GetImageDecoders())
            {
                if (encoder.FormatID == ImageFormat.Jpeg.Guid)
                {
                    this.jpegCodec = encoder;
                    break;
                }
            }

            this.jpegParameters = new EncoderParameters(1);
            // The quality value is passed as a long, as the Quality encoder parameter expects; 100
            // keeps the highest quality.
            this.jpegParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L);
        }

        public ConfigSettings Settings { get; }

        public IDevice Device { get; }

        public bool OmitBoundaries { get; set; }

        public bool ForcePortrait { get; set; }

        /// <summary>
        /// Gets the <see cref="IScreenshotFeed"/> from which to obtain the images.
        /// </summary>
        public IScreenshotFeed Feed { get; private set; }

        /// <summary>
        /// Gets the <see cref="IRawScreenshotFeed"/> from which to obtain the raw image stream.
        /// </summary>
        public IRawScreenshotFeed RawFeed => this.Feed as IRawScreenshotFeed;

        /// <summary>
        /// Gets the scale factor that decides how much to scale down the screenshots when returning them to the client.
        /// </summary>
        public int ScaleFactor { get; private set; }

        /// <summary>
        /// Flushes after writing so the separator reaches the client immediately instead of waiting
        /// in a buffer.
        /// </summary>
        public static async Task WriteEncapsulationBoundary(Stream stream, CancellationToken cancellationToken)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            await stream.WriteAsync(EncapsulationBoundary, 0, EncapsulationBoundary.Length, cancellationToken).ConfigureAwait(false);
            await stream.FlushAsync(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Takes ownership of screenshot and disposes it on both paths. For example, a 1081×1920
        /// image at ScaleFactor 50 becomes 540×960, because the double result 540.5 is truncated by
        /// the int cast.
        /// </summary>
        private void WriteImage(Image screenshot, Stream screenshotStream)
        {
            Image toSave;
            if (this.ScaleFactor != 100)
            {
                toSave = new Bitmap(screenshot, (int)((double)screenshot.Width * this.ScaleFactor / 100d), (int)((double)screenshot.Height * this.ScaleFactor / 100d));
                screenshot.Dispose();
            }
            else
            {
                toSave = screenshot;
            }

            using (toSave)
            {
                toSave.Save(screenshotStream, this.jpegCodec, this.jpegParameters);
            }
            // Rewinds so the caller can read the JPEG from the start; this requires a seekable
            // stream.
            screenshotStream.Position = 0;
        }
    }
}
