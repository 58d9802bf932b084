/*
 * Answers an MVC request with the reconnecting motion JPEG stream. It copies its properties into a
 * new ReconnectingScreenshotFeedMotionJpegPushStreamWriter and returns that writer's streaming
 * task.
 */
using Microsoft.AspNetCore.Mvc;
using Dalrilor.Runtime;
using System;
using System.Threading.Tasks;

namespace Dalrilor.WebDriver.Models
{
    public class ScreenshotFeedActionResult : IActionResult
    {
        public ConfigSettings Settings { get; set; }

        public bool OmitBoundaries { get; set; }

        public bool ForcePortrait { get; set; }

        public IScreenshotFeed ScreenshotFeed { get; set; }

        public IDeviceProvider DeviceProvider { get; set; }

        public int ScaleFactor { get; set;  }

        public TimeSpan? ReconnectTimeout { get; set;  }

        public Task ExecuteResultAsync(ActionContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            // The device is taken from ScreenshotFeed, so ScreenshotFeed must be set; the writer's
            // constructor rejects a null DeviceProvider.
            var writer = new ReconnectingScreenshotFeedMotionJpegPushStreamWriter(this.Settings, this.ScreenshotFeed.Device, this.DeviceProvider, this.ScreenshotFeed, this.ScaleFactor);
            writer.OmitBoundaries = this.OmitBoundaries;
            writer.ForcePortrait = this.ForcePortrait;
            // A null ReconnectTimeout keeps the writer's 45-second default.
            if (this.ReconnectTimeout.HasValue)
            {
                writer.ReconnectTimeout = this.ReconnectTimeout.Value;
            }

            // Because the abort token also ends the writer's waits, the returned task runs until
            // the client disconnects or the device fails to return.
            return writer.OnStreamAvailable(context.HttpContext, context.HttpContext.RequestAborted);
        }
    }
}
