/*
 * Streams one device's screenshots to an HTTP response as motion JPEG and keeps the response open
 * while the device drops off and comes back. Each pass of the loop builds a
 * ScreenshotFeedMotionJpegPushStreamWriter for the current feed and awaits it. When that writer
 * returns and the client is still connected, the loop waits for the device-collection handler to
 * report a removal, pushes a boot-screen frame, waits for the device to return, and then asks the
 * provider for a new feed. The handler and the loop share state only through three
 * AsyncManualResetEvents, and the handler is attached only while OnStreamAvailable runs.
 */
using Microsoft.AspNetCore.Http;
using Nito.AsyncEx;
using Dalrilor.Devices;
using Dalrilor.Primitives;
using Dalrilor.Runtime;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.WebDriver.Models
{
    public class ReconnectingScreenshotFeedMotionJpegPushStreamWriter
    {
        private readonly IDevice device;
        private readonly IDeviceProvider deviceProvider;
        private readonly int scaleFactor;
        private readonly int screenshotFeedId;
        /// <summary>
        /// After each reconnect this is replaced by a new feed from the provider, so later passes
        /// do not reuse the feed given to the constructor.
        /// </summary>
        private IScreenshotFeed screenshotFeed;

        /// <summary>
        /// A process-wide counter shared by all instances; the lock stops two constructors on
        /// different threads from taking the same id.
        /// </summary>
        private static readonly object NextScreenshotFeedIdLock = new object();
        private static int nextScreenshotFeedId = 0;

        public ReconnectingScreenshotFeedMotionJpegPushStreamWriter(ConfigSettings settings, IDevice device, IDeviceProvider deviceProvider, IScreenshotFeed screenshotFeed, int scaleFactor)
        {
            this.Settings = settings;
            this.device = device ?? throw new ArgumentNullException(nameof(device));
            this.deviceProvider = deviceProvider ?? throw new ArgumentNullException(nameof(deviceProvider));
            this.screenshotFeed = screenshotFeed ?? throw new ArgumentNullException(nameof(screenshotFeed));
            // The default wait for a removal event after the inner writer stops;
            // ScreenshotFeedActionResult overrides it when its own ReconnectTimeout has a value.
            this.ReconnectTimeout = TimeSpan.FromSeconds(45);

            this.scaleFactor = scaleFactor;

            // Callers may replace this delegate; it is invoked synchronously with the response
            // body as its stream.
            this.GetBootScreen = this.GetDefaultBootScreen;

            lock (NextScreenshotFeedIdLock)
            {
                // Increment first and then copy, so the first instance in the process gets 1 and
                // the second gets 2.
                nextScreenshotFeedId++;
                this.screenshotFeedId = nextScreenshotFeedId;
            }
        }

        public Action<Stream> GetBootScreen { get; set; }

        public ConfigSettings Settings { get; }

        public bool OmitBoundaries { get; set; }

        public bool ForcePortrait { get; set; }

        public TimeSpan ReconnectTimeout { get; set; }

        /// <summary>
        /// The handler sets this when the device leaves the collection and resets it when the
        /// device is added again; DeviceReconnected below follows the opposite pattern.
        /// </summary>
        internal AsyncManualResetEvent DeviceDisconnected { get; } = new AsyncManualResetEvent();

        internal AsyncManualResetEvent DeviceDisconnectProcessed { get; } = new AsyncManualResetEvent();

        internal AsyncManualResetEvent DeviceReconnected { get; } = new AsyncManualResetEvent();

        public async Task OnStreamAvailable(HttpContext context, CancellationToken cancellationToken)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            if (!this.OmitBoundaries)
            {
                // This write sits outside the try block, so a failure here reaches the caller
                // instead of being logged as ScreenshotFeedFailed.
                await ScreenshotFeedMotionJpegPushStreamWriter.WriteEncapsulationBoundary(context.Response.Body, cancellationToken).ConfigureAwait(false);
            }

            // Subscribing before streaming starts means a removal that happens while frames are
            // flowing still sets DeviceDisconnected for the wait below.
            this.deviceProvider.Devices.CollectionChanged += this.OnDeviceCollectionChanged;

            try
            {
                while (!context.RequestAborted.IsCancellationRequested)
                {
                    ScreenshotFeedEventSource.Instance.StartingScreenshotFeed(this.screenshotFeedId, this.device.UniqueId);

                    var writer = new ScreenshotFeedMotionJpegPushStreamWriter(this.Settings, this.device, this.screenshotFeed, this.screenshotFeedId, this.scaleFactor);
                    writer.OmitBoundaries = this.OmitBoundaries;
                    writer.ForcePortrait = this.ForcePortrait;

                    // Completes only when the inner writer stops; anything it throws is caught
                    // below and ends the loop.
                    await writer.OnStreamAvailable(context, cancellationToken).ConfigureAwait(false);

                    if (context.RequestAborted.IsCancellationRequested)
                    {
                        ScreenshotFeedEventSource.Instance.UserCancelledScreenshotFeed(this.screenshotFeedId, this.device.UniqueId);
                        break;
                    }

                    ScreenshotFeedEventSource.Instance.StoppedScreenshotFeed(this.screenshotFeedId, this.device.UniqueId);

                    // We got disconnected. Wait for the device to come back.
                    // Push the boot screen to the client to visually indicate we are waiting for the device.
                    var reconnectTask = Task.Delay(this.ReconnectTimeout, context.RequestAborted);
                    // Finishes when a removal is seen, when ReconnectTimeout passes, or when the
                    // request aborts, because cancelling the delay also completes it; WhenAny does
                    // not throw for the cancelled delay.
                    await Task.WhenAny(this.DeviceDisconnected.WaitAsync(), reconnectTask).ConfigureAwait(false);

                    // If no removal arrived in time, the boot frame and the second wait are
                    // skipped, and the checks below decide on their own.
                    if (this.DeviceDisconnected.IsSet)
                    {
                        // Notify that we handled the event, so the next screenshot feed
                        // doesn't start sending Boot splash frames
                        this.GetBootScreen(context.Response.Body);

                        if (!this.OmitBoundaries)
                        {
                            // Ends the boot frame's part, so the client shows it and the next JPEG
                            // starts a new part.
                            await ScreenshotFeedMotionJpegPushStreamWriter.WriteEncapsulationBoundary(context.Response.Body, cancellationToken).ConfigureAwait(false);
                        }

                        // Set once the boot frame has been sent; this class never resets it.
                        this.DeviceDisconnectProcessed.Set();

                        // A fixed two-minute limit for the device to return, independent of
                        // ReconnectTimeout.
                        var connectionTimeoutTask = Task.Delay(TimeSpan.FromMinutes(2), context.RequestAborted);
                        var deviceReconnectTask = this.DeviceReconnected.WaitAsync(context.RequestAborted);
                        await Task.WhenAny(connectionTimeoutTask, deviceReconnectTask).ConfigureAwait(false);
                    }

                    if (context.RequestAborted.IsCancellationRequested)
                    {
                        ScreenshotFeedEventSource.Instance.UserCancelledScreenshotFeed(this.screenshotFeedId, this.device.UniqueId);
                        break;
                    }

                    // Only a removal resets DeviceReconnected, so after one reconnect it stays
                    // set. If the writer later stops and no removal arrives within
                    // ReconnectTimeout, the loop restarts with a new feed instead of ending here.
                    if (!this.DeviceReconnected.IsSet)
                    {
                        ScreenshotFeedEventSource.Instance.DeviceDidNotReconnect(this.screenshotFeedId, this.device.UniqueId);
                        break;
                    }

                    // Unfortunately, a ADB client gets allocated as part of the screenshot
                    // feed (as it's used to read the screenshot stream). To fix reconnect to an Android device,
                    // we get a new screenshot feed.
                    this.screenshotFeed = this.deviceProvider.GetScreenshotFeed(this.device);
                }
            }
            catch (Exception ex)
            {
                // Errors end the stream quietly: only the message is logged and the method
                // completes normally, so the caller's task does not fault.
                ScreenshotFeedEventSource.Instance.ScreenshotFeedFailed(this.screenshotFeedId, this.device.UniqueId, ex.Message);
            }
            finally
            {
                ScreenshotFeedEventSource.Instance.ScreenshotFeedStopped(this.screenshotFeedId, this.device.UniqueId);

                // Detaching here stops the provider from holding a reference to this writer or
                // signalling it after the response has ended.
                this.deviceProvider.Devices.CollectionChanged -= this.OnDeviceCollectionChanged;
            }
        }

        private void GetDefaultBootScreen(Stream bootscreenStream)
        {
            Bootsplash.GetDefaultBootScreen(bootscreenStream, this.device);
        }

        private void OnDeviceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Report that the device became available.
            if (e.NewItems != null && e.NewItems.Cast<IDevice>().Any(d => d.UniqueId == this.device.UniqueId))
            {
                this.DeviceDisconnected.Reset();
                this.DeviceReconnected.Set();
            }

            // Report that the device was lost.
            if (e.OldItems != null && e.OldItems.Cast<IDevice>().Any(d => d.UniqueId == this.device.UniqueId))
            {
                this.DeviceReconnected.Reset();
                this.DeviceDisconnected.Set();
            }
        }
    }
}
