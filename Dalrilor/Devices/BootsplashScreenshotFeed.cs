/*
 * Serves a synthetic boot screen as a screenshot feed, whose progress is driven by a timer. The
 * timer fires 100 times over the boot time. Each tick raises progress by one and raises
 * ScreenshotReceived, and the timer stops at 100. Every screenshot request renders the current
 * progress and the status message last set through Report.
 */
using Dalrilor.Runtime;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Timers;

namespace Dalrilor.Devices
{
    internal class BootsplashScreenshotFeed : IRawScreenshotFeed, IProgress<string>
    {
        private System.Timers.Timer timer;
        private int progress;
        private string statusMessage;
        private bool disposed;

        public BootsplashScreenshotFeed(Primitives.IDevice device, TimeSpan bootTime, bool autoStart = true)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            this.Device = device;
            // The interval is a hundredth of the boot time, e.g. 30 seconds gives a tick every 300
            // ms. A zero boot time gives a zero interval, which Timer rejects.
            this.timer = new System.Timers.Timer(bootTime.TotalMilliseconds / 100);
            this.timer.Elapsed += this.OnTimerElapsed;

            if (autoStart)
            {
                this.timer.Start();
            }
        }

        public event EventHandler ScreenshotReceived;

        public Primitives.IDevice Device { get; private set; }

        public bool Disposed => this.disposed;

        public void Start()
        {
            this.timer.Start();
        }

        public void Reset()
        {
            this.timer.Stop();
            this.progress = 0;
            // Raises the event so listeners fetch a frame showing the emptied bar.
            this.ScreenshotReceived?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            this.timer.Dispose();
            this.disposed = true;
        }

        public bool GetCompressedScreenshot(Stream stream)
        {
            Bootsplash.GetDefaultBootScreen(stream, this.Device, this.progress, this.statusMessage);
            return true;
        }

        public byte[] GetCompressedScreenshot()
        {
            using (MemoryStream stream = new())
            {
                Bootsplash.GetDefaultBootScreen(stream, this.Device, this.progress, this.statusMessage);
                return stream.ToArray();
            }
        }

        public int GetUncompressedBufferSize()
        {
            // Four bytes per pixel matches the 32bpp format used by TakeScreenshot; 1080x1920
            // needs 8,294,400 bytes.
            return this.Device.Resolution.Width * this.Device.Resolution.Height * 4;
        }

        public void TakeScreenshot(byte[] buffer, out int width, out int height, out int stride)
        {
            using (var content = Bootsplash.GetDefaultBootScreen(this.Device, this.progress, this.statusMessage))
            {
                using (Bitmap bootscreen = Bootsplash.RenderBootScreen(content))
                {
                    var data = bootscreen.LockBits(
                        this.Device.Resolution,
                        ImageLockMode.ReadOnly,
                        PixelFormat.Format32bppRgb);

                    width = data.Width;
                    height = data.Height;
                    stride = data.Stride;

                    // The buffer must hold height * stride bytes, the size
                    // GetUncompressedBufferSize reports.
                    System.Runtime.InteropServices.Marshal.Copy(data.Scan0, buffer, 0, height * data.Stride);
                    bootscreen.UnlockBits(data);
                }
            }
        }

        public Image TakeScreenshot()
        {
            throw new NotSupportedException();
        }

        public void Report(string value)
        {
            // The message shows from the next rendered frame; no event is raised here.
            this.statusMessage = value;
        }

        void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            this.progress++;
            // Runs on a thread-pool thread, since the timer has no synchronizing object; the timer
            // itself is passed as sender.
            this.ScreenshotReceived?.Invoke(sender, e);

            if (this.progress >= 100)
            {
                this.timer.Stop();
            }
        }
    }
}
