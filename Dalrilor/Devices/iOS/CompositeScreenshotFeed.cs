/*
 * Presents a device's screen as one feed that starts as the boot screen and switches to a live
 * feed once a task supplying it completes. ActiveScreenshotFeed picks the live feed if set,
 * otherwise the boot screen. Every screenshot method forwards to it, returning null, false, -1 or
 * zero sizes when neither exists. Start attaches a continuation that either swaps in the live feed
 * and disposes the boot screen, or writes the failure onto the boot screen. In every case it sets
 * Status and signals Initialized. ScreenshotReceived relays events from whichever inner feed is
 * subscribed.
 */
using Dalrilor.Devices.Android.ScrCpy;
using Dalrilor.Runtime;
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Dalrilor.Common.IO;

namespace Dalrilor.Devices.iOS
{
    using Dalrilor.Primitives;
    using IDevice = Dalrilor.Primitives.IDevice;

    internal class CompositeScreenshotFeed : IRawScreenshotFeed, IProgress<string>
    {
        private Task<IRawScreenshotFeed> screenshotFeedTask;
        private BootsplashScreenshotFeed bootsplashScreenshotFeed;
        private IRawScreenshotFeed screenshotFeed;
        private bool disposed;

        /// <summary>
        /// If the MjpegClient task faults, reading t.Result throws, so the wrapped task faults too
        /// and Start takes its failure branch.
        /// </summary>
        public CompositeScreenshotFeed(IDevice device, Task<MjpegClient> mjpegClientTask, TimeSpan bootTime)
        : this(device, mjpegClientTask?.ContinueWith(t => new MjpegScreenshotFeed(device, t.Result) as IRawScreenshotFeed), bootTime)
        {
        }

        /// <summary>
        /// No live feed yet: the boot screen runs until Start is called.
        /// </summary>
        public CompositeScreenshotFeed(IDevice device, TimeSpan bootTime)
        : this(device, (Task<IRawScreenshotFeed>)null, bootTime)
        {
        }

        /// <summary>
        /// Stays unsignaled until a Start continuation has finished, whatever its outcome.
        /// </summary>
        internal ManualResetEvent Initialized { get; private set; } = new ManualResetEvent(false);

        public CompositeScreenshotFeed(IDevice device, Task<IRawScreenshotFeed> screenshotFeedTask, TimeSpan bootTime)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            this.Device = device;

            this.Status = CompositeScreenshotFeedStatus.Booting;
            this.bootsplashScreenshotFeed = new BootsplashScreenshotFeed(device, bootTime);
            // Relays the boot screen's progress ticks; its timer already started in its
            // constructor.
            this.bootsplashScreenshotFeed.ScreenshotReceived += this.OnScreenshotReceived;
            if(screenshotFeedTask != null)
                this.Start(screenshotFeedTask);
        }

        public event EventHandler ScreenshotReceived;

        public CompositeScreenshotFeedStatus Status { get; private set; }

        public IDevice Device { get; private set; }

        public IRawScreenshotFeed ActiveScreenshotFeed
        {
            get
            {
                return this.screenshotFeed ?? this.bootsplashScreenshotFeed;
            }
        }

        public bool Disposed => this.disposed;

        public void Start(Task<MjpegClient> mjpegClientTask)
        {
            this.Start(mjpegClientTask?.ContinueWith(t => new MjpegScreenshotFeed(this.Device, t.Result) as IRawScreenshotFeed));
        }

        public void Start(Task<IRawScreenshotFeed> screenshotFeedTask)
        {
            if (screenshotFeedTask == null)
            {
                throw new ArgumentNullException(nameof(screenshotFeedTask));
            }

            this.screenshotFeedTask = screenshotFeedTask;
            this.screenshotFeedTask
              .ContinueWith(t =>
                  {
                      // The continuation runs on a thread-pool thread once the task completes, not
                      // on the thread that called Start.
                      if (t.IsCompletedSuccessfully)
                      {
                          // If Dispose ran first, the late feed is released here, as nothing else
                          // holds it.
                          if (this.disposed)
                          {
                              // Already disposed: release the late feed and leave the boot screen alone.
                              t.Result?.Dispose();
                              this.Initialized.Set();
                              return;
                          }

                          this.screenshotFeed = t.Result;

                          if (this.screenshotFeed != null)
                          {
                              this.screenshotFeed.ScreenshotReceived += this.OnScreenshotReceived;
                              this.Status = CompositeScreenshotFeedStatus.Running;
                          }
                          else
                          {
                              // With a null feed, ActiveScreenshotFeed returns null once the boot
                              // screen is dropped below.
                              this.Status = CompositeScreenshotFeedStatus.NullFeed;
                          }

                          // Clearing the field makes ActiveScreenshotFeed return the live feed and
                          // makes Report stop forwarding messages.
                          this.bootsplashScreenshotFeed.Dispose();
                          this.bootsplashScreenshotFeed = null;

                          this.Initialized.Set();
                      }
                      else
                      {
                          // A cancelled task has no exception and gets the generic message.
                          if (t.Exception != null)
                          {
                              this.bootsplashScreenshotFeed.ReportIfNotNull("Could not connect to the device. " + t.Exception.Unwrap().Message);
                          }
                          else
                          {
                              this.bootsplashScreenshotFeed.ReportIfNotNull("Could not connect to the device.");
                          }

                          // Reset stops the progress timer, empties the bar and raises a repaint,
                          // so the error text shows while the bar no longer fills.
                          this.bootsplashScreenshotFeed.Reset();

                          this.Status = CompositeScreenshotFeedStatus.BootFailed;

                          this.Initialized.Set();
                      }
                  });
        }

        /// <summary>
        /// Once disposed is set, a Start continuation that completes afterwards disposes its feed
        /// instead of installing it.
        /// </summary>
        public void Dispose()
        {
            this.bootsplashScreenshotFeed?.Dispose();
            this.screenshotFeed?.Dispose();
            this.disposed = true;
        }

        public byte[] GetCompressedScreenshot()
        {
            if (this.ActiveScreenshotFeed == null)
            {
                return null;
            }

            return this.ActiveScreenshotFeed.GetCompressedScreenshot();
        }

        public bool GetCompressedScreenshot(Stream stream)
        {
            if (this.ActiveScreenshotFeed == null)
            {
                return false;
            }

            return this.ActiveScreenshotFeed.GetCompressedScreenshot(stream);
        }

        public int GetUncompressedBufferSize()
        {
            if (this.ActiveScreenshotFeed == null)
            {
                return -1;
            }

            return this.ActiveScreenshotFeed.GetUncompressedBufferSize();
        }

        public void TakeScreenshot(byte[] buffer, out int width, out int height, out int stride)
        {
            if (this.ActiveScreenshotFeed == null)
            {
                width = 0;
                height = 0;
                stride = 0;
                return;
            }

            this.ActiveScreenshotFeed.TakeScreenshot(
                buffer: buffer,
                width: out width,
                height: out height,
                stride: out stride);
        }

        public System.Drawing.Image TakeScreenshot()
        {
            if (this.ActiveScreenshotFeed == null)
            {
                return null;
            }

            return this.ActiveScreenshotFeed.TakeScreenshot();
        }

        /// <summary>
        /// Status text only reaches the boot screen; once the live feed is installed, messages are
        /// dropped.
        /// </summary>
        public void Report(string value)
        {
            if (this.bootsplashScreenshotFeed != null)
            {
                this.bootsplashScreenshotFeed.Report(value);
            }
        }

        protected void OnScreenshotReceived(object sender, EventArgs e)
        {
            // Keeps the original sender, so listeners can tell which inner feed raised the event.
            this.ScreenshotReceived?.Invoke(sender, e);
        }


    }
}
