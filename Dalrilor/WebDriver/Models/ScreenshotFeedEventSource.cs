/*
 * Logs screenshot-feed lifecycle and timing events through one shared instance. Each method writes
 * a single message with its own EventId, at Information for lifecycle events and Debug for
 * timings. It logs only when a Logger has been assigned and that level is enabled; with no Logger
 * every call does nothing.
 */
using Microsoft.Extensions.Logging;
using System.Diagnostics;
using System.Diagnostics.Tracing;

namespace Dalrilor.WebDriver.Models
{
    internal class ScreenshotFeedEventSource
    {
        /// <summary>
        /// The single shared instance used by the writers; the private setter prevents code outside
        /// this class from swapping it.
        /// </summary>
        public static ScreenshotFeedEventSource Instance { get; private set; } = new ScreenshotFeedEventSource();

        /// <summary>
        /// The host assigns this; until then IsEnabled returns false and nothing is logged.
        /// </summary>
        public ILogger Logger { get; set; }

        public void StartingScreenshotFeed(int screenshotFeedId, string uniqueId)
        {
            // Checking the level first avoids building the message argument array when the level
            // is off.
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.LogInformation(
                    new EventId(1, "StartingScreenshotFeed"),
                    "Starting the screenshot feed {0} for device {1}",
                    screenshotFeedId,
                    uniqueId);
            }
        }

        public void StoppedScreenshotFeed(int screenshotFeedId, string uniqueId)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.LogInformation(
                    new EventId(2, "StoppedScreenshotFeed"),
                    "Stopped the current screenshot feed {0} for device {1}, probably because the device has disconnected.",
                    screenshotFeedId,
                    uniqueId);
            }
        }

        /// <summary>
        /// Logged at Information with the exception message only; the stack trace is not recorded.
        /// </summary>
        public void ScreenshotFeedFailed(int screenshotFeedId, string uniqueId, string message)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.LogInformation(
                    new EventId(3, "ScreenshotFeedFailed"),
                    "An error occurred while running the screenshot feed {0} for device {1}. {2}",
                    screenshotFeedId,
                    uniqueId,
                    message);
            }
        }

        public void ScreenshotFeedStopped(int screenshotFeedId, string uniqueId)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.LogInformation(
                    new EventId(4, "ScreenshotFeedStopped"),
                    "Stopped the screenshot feed {0} for device {1}",
                    screenshotFeedId,
                    uniqueId);
            }
        }

        /// <summary>
        /// Timing events use Debug, so they appear only when the logger enables that lower level.
        /// </summary>
        public void CapturedScreenshot(int screenshotFeedId, long elapsedMilliseconds)
        {
            if (this.IsEnabled(LogLevel.Debug))
            {
                this.Logger.LogDebug(
                    new EventId(5, "CapturedScreenshot"),
                    "Screenshot feed {0} captured a screenshot {1} ms",
                    screenshotFeedId,
                    elapsedMilliseconds);
            }
        }

        /// <summary>
        /// The reconnecting writer calls this whenever it sees the abort token, whether during
        /// streaming or while waiting for a reconnect.
        /// </summary>
        public void UserCancelledScreenshotFeed(int screenshotFeedId, string uniqueId)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.LogInformation(
                    new EventId(6, "UserCancelledScreenshotFeed"),
                    "The user requested cancellation for the screenshot feed {0} for device {1}",
                    screenshotFeedId,
                    uniqueId);
            }
        }

        /// <summary>
        /// The reconnecting writer logs this when its waits end with DeviceReconnected still unset.
        /// </summary>
        public void DeviceDidNotReconnect(int screenshotFeedId, string uniqueId)
        {
            if (this.IsEnabled(LogLevel.Information))
            {
                this.Logger.LogInformation(
                    new EventId(7, "DeviceDidNotReconnect"),
                    "The device {1} did not reconnect after disconnecting, stopping the screenshot feed {0}.",
                    screenshotFeedId,
                    uniqueId);
            }
        }

        public void SentScreenshot(
            int screenshotFeedId,
            long elapsedMilliseconds)
        {
            if (this.IsEnabled(LogLevel.Debug))
            {
                this.Logger.LogDebug(
                    new EventId(8, nameof(SentScreenshot)),
                    "Screenshot feed {0} transferred the screenshot to the client. Elapsed time {1}.",
                    screenshotFeedId,
                    elapsedMilliseconds);
            }
        }

        public void ConvertingImage(
            int screenshotFeedId,
            long elapsedMilliseconds)
        {
            if (this.IsEnabled(LogLevel.Debug))
            {
                this.Logger.LogDebug(
                    new EventId(9, nameof(ConvertingImage)),
                    "Screenshot feed {0} is converting the image and saving it to the internal stream. Elapsed time {1}.",
                    screenshotFeedId,
                    elapsedMilliseconds);
            }
        }

        public void LoggedScreenshot(
            int screenshotFeedId,
            long elapsedMilliseconds)
        {
            if (this.IsEnabled(LogLevel.Debug))
            {
                this.Logger.LogDebug(
                    new EventId(9, nameof(LoggedScreenshot)),
                    "Screenshot feed {0} has logged the last screenshot. Total time {1}.",
                    screenshotFeedId,
                    elapsedMilliseconds);
            }
        }

        /// <summary>
        /// The null check comes first, so logging calls are harmless before a Logger is assigned.
        /// </summary>
        private bool IsEnabled(LogLevel level)
        {
            return this.Logger != null && this.Logger.IsEnabled(level);
        }
    }
}
