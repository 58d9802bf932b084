/*
 * Produces device screenshots rotated to match the current screen orientation. The constructor
 * blocks until the developer disk image is mounted, then opens a screenshot client and a
 * SpringBoard client through the managed context. TakeScreenshot uses both clients, and Dispose
 * closes both. Every asynchronous call is waited on synchronously, so each member blocks the
 * calling thread.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Dalrilor.Common;
using Dalrilor.Devices.iOS.Managed;
using Dalrilor.iOS.Instruments.Managed;
using Dalrilor.iOS.Instruments.Managed.SpringBoardServices;
using Dalrilor.Primitives;
using Dalrilor.Runtime;
using Image = System.Drawing.Image;

namespace Dalrilor.Devices.iOS
{
    internal class ScreenshotFeed : IScreenshotFeed, IDisposable
    {
        private readonly IManagedContext managedContext;

        private IScreenshotClient screenshotClient;
        private ISpringBoardClient springBoardClient;

        private bool disposed;

        public ScreenshotFeed(IDevice device, IManagedContext managedContext, ISettings settings)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            this.Device = device;
            this.managedContext = managedContext;

            // The mount must finish before the clients are opened, because the connections below
            // run only after Wait returns; a failure surfaces as an AggregateException from Wait.
            this.EnsureDeveloperImageMounted(device.UniqueId, settings.DeveloperDiskDir, CancellationToken.None).Wait();

            this.screenshotClient = this.managedContext.ConnectToScreenshotr(device.UniqueId, CancellationToken.None).Result;
            this.springBoardClient = this.managedContext.ConnectToSpringBoard(device.UniqueId, CancellationToken.None).Result;
        }

        public IDevice Device { get; private set; }

        public bool Disposed
        {
            get { return this.disposed; }
        }

        public Image TakeScreenshot()
        {
            var screenshotBytes = this.screenshotClient.CaptureScreenshot(CancellationToken.None).Result;

            // A null byte array is treated as a timed-out capture.
            if (screenshotBytes == null)
            {
                return null; // Return null when taking a screenshot timed out
            }

            SpringBoardServicesInterfaceOrientation orientation;

            // Any failure while reading the orientation discards the captured bytes and returns
            // null, so callers get the same result as for a timeout.
            try
            {
                orientation = this.springBoardClient.GetInterfaceOrientation(CancellationToken.None).Result;
            }
            catch (Exception)
            {
                return null;
            }

            // The stream is left open because Image.FromStream needs its source stream for as long
            // as the image is in use.
            var imageStream = new MemoryStream(screenshotBytes);
            var image = Image.FromStream(imageStream);

            // RotateImage changes the image in place, so the same object is returned.
            this.RotateImage(image, orientation);

            return image;
        }

        public void Dispose()
        {
            this.screenshotClient.Dispose();
            this.springBoardClient.Dispose();
            this.disposed = true;
        }

        /// <summary>
        /// Opens image-mounter and lockdown connections for the device and disposes both once
        /// EnsureDeveloperDiskMounted completes or throws.
        /// </summary>
        internal virtual async Task EnsureDeveloperImageMounted(string deviceId, string developerDiskDir, CancellationToken cancellationToken)
        {
            using (var imageMounterClient = await this.managedContext.ConnectToImageMounter(deviceId, cancellationToken).ConfigureAwait(false))
            {
                using (var lockDownClient = await this.managedContext.ConnectToLockdown(deviceId, cancellationToken).ConfigureAwait(false))
                {
                    await imageMounterClient.EnsureDeveloperDiskMounted(lockDownClient, developerDiskDir, cancellationToken).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Portrait, and any orientation not listed, leaves the image unchanged. Example:
        /// LandscapeLeft rotates it 90 degrees clockwise, PortraitUpsideDown 180 degrees and
        /// LandscapeRight 270 degrees.
        /// </summary>
        private void RotateImage(Image image, SpringBoardServicesInterfaceOrientation orientation)
        {
            switch (orientation)
            {
                case SpringBoardServicesInterfaceOrientation.LandscapeLeft:
                    image.RotateFlip(RotateFlipType.Rotate90FlipNone);
                    break;
                case SpringBoardServicesInterfaceOrientation.PortraitUpsideDown:
                    image.RotateFlip(RotateFlipType.Rotate180FlipNone);
                    break;
                case SpringBoardServicesInterfaceOrientation.LandscapeRight:
                    image.RotateFlip(RotateFlipType.Rotate270FlipNone);
                    break;
            }
        }
    }
}
