using Dalrilor.Primitives;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Provides extension methods for the <see cref="IDeviceProvider"/> class.
    /// </summary>
    public static class DeviceProviderExtensions
    {
        /// <summary>
        /// Takes a screenshot from a device.
        /// </summary>
        /// <param name="provider">
        /// The device provider to take the screenshot with.
        /// </param>
        /// <param name="device">
        /// The <see cref="IDevice" /> to take the screenshot from.
        /// </param>
        /// <returns>
        /// The <see cref="byte"/> array which contains the screenshot.
        /// </returns>
        public static byte[] TakeScreenshot(this IDeviceProvider provider, IDevice device)
        {
            if (provider == null)
            {
                throw new ArgumentNullException(nameof(provider));
            }

            // Blocks the calling thread until the provider's asynchronous screenshot completes; a
            // failure surfaces as an AggregateException rather than the original exception, and
            // the call can never be cancelled.
            return provider.TakeScreenshot(device, CancellationToken.None).Result;
        }

        /// <summary>
        /// Takes a screenshot from a device.
        /// </summary>
        /// <param name="provider">
        /// The device provider to take the screenshot with.
        /// </param>
        /// <param name="device">
        /// The <see cref="IDevice" /> to take the screenshot from.
        /// </param>
        /// <returns>
        /// An <see cref="System.Drawing.Image"/> which contains the screenshot.
        /// </returns>
        public static System.Drawing.Image TakeScreenshotAsImage(this IDeviceProvider provider, IDevice device)
        {
            if (provider == null)
            {
                throw new ArgumentNullException(nameof(provider));
            }

            // The null check above is repeated here so that a null provider is reported against
            // this method's parameter name before the byte-array overload runs.
            var bytes = provider.TakeScreenshot(device);

            // The stream is left open because the returned image still refers to it;
            // System.Drawing expects the source stream to stay open for the image's lifetime.
            var stream = new MemoryStream(bytes);
            return System.Drawing.Image.FromStream(stream);
        }

        /// <summary>
        /// Takes a screenshot from a device as a Base64 PNG string.
        /// </summary>
        /// <param name="provider">
        /// The device provider to take the screenshot with.
        /// </param>
        /// <param name="device">
        /// The <see cref="IDevice" /> to take the screenshot from.
        /// </param>
        /// <param name="prefix">
        /// A flag which determines whether the string should have <c>data:image/png;base64</c> as a prefix.
        /// </param>
        /// <returns>
        /// The Base64 PNG representation of the screenshot.
        /// </returns>
        public static string TakeScreenshotAsBase64PngString(this IDeviceProvider provider, IDevice device, bool prefix)
        {
            if (provider == null)
            {
                throw new ArgumentNullException(nameof(provider));
            }

            // The screenshot is decoded into an image and re-encoded, so the output is always PNG
            // whatever format the provider returned.
            using (var image = provider.TakeScreenshotAsImage(device))
            {
                using (var stream = new MemoryStream())
                {
                    image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);

                    if (prefix)
                    {
                        // With the prefix set, the result is a data URI that can be used directly
                        // as an image source; without it, the result is the bare Base64 text.
                        return "data:image/png;base64," + Convert.ToBase64String(stream.ToArray());
                    }

                    return Convert.ToBase64String(stream.ToArray());
                }
            }
        }

        /// <summary>
        /// Waits for the test port on <paramref name="device" /> to close.
        /// </summary>
        /// <param name="provider">
        /// The <see cref="IDeviceProvider"/> which provides access to <paramref name="device"/>.
        /// </param>
        /// <param name="device">
        /// The device for which to wait for the test port to close.
        /// </param>
        /// <param name="port">
        /// The port to wait for.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> representing the asynchronous operation.
        /// </returns>
        public static async Task WaitForTestPortClosed(this IDeviceProvider provider, IDevice device, int port, CancellationToken cancellationToken)
        {
            if (provider == null)
            {
                throw new ArgumentNullException(nameof(provider));
            }

            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            var watch = new Stopwatch();
            watch.Start();

            // Polls until the port is seen closed or the timeout runs out. The device is always
            // checked at least once, and it is checked again after each interval delay.
            // Cancellation interrupts only the delay, not the port check.
            while (watch.Elapsed < Timeouts.WaitForPortClosedTimeout)
            {
                bool open = provider.IsPortOpen(device, port);

                if (!open)
                {
                    return;
                }

                await Task.Delay(Timeouts.WaitForPortClosedInterval, cancellationToken)
                    .ConfigureAwait(false);
            }

            // Reached only when the port was still open on every check within the timeout.
            throw new TimeoutException($"The port {port} did not close on the device {device} within the allotted timeframe of {Timeouts.WaitForPortClosedTimeout}");
        }

        /// <summary>
        /// Retrieves an installed application. Throws an exception if the application is not
        /// installed or cannot be downloaded.
        /// </summary>
        /// <param name="provider">The device provider to download the application from.</param>
        /// <param name="device">The <see cref="IDevice" /> to download the application from.</param>
        /// <param name="appId">The app identifier of the application to download.</param>
        /// <param name="stream">
        /// The stream you wish to download the application to.
        /// </param>
        /// <param name="progress">
        /// A progress handler used to report the download progress.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public static async Task<IDeployedApp> GetInstalledApplication(this IDeviceProvider provider, IDevice device, string appId, Stream stream, IProgress<int> progress, CancellationToken cancellationToken)
        {
            if (provider == null)
            {
                throw new ArgumentNullException(nameof(provider));
            }

            if (device == null)
            {
                // Unlike the provider check, a null device is reported as ArgumentException with
                // the parameter name as its message.
                throw new ArgumentException(nameof(device));
            }

            // Only applications whose identifier equals appId exactly, using ordinal string
            // comparison, are kept. The query is deferred, so each Count call below enumerates the
            // filtered result again.
            var installedApps = (await provider.GetInstalledApplications(device, cancellationToken)
                .ConfigureAwait(false))
                .Where(a => a.AppId == appId);

            // The order of these checks decides which error the caller gets: "not installed" is
            // reported before "cannot be downloaded", and that is reported before "multiple
            // applications".
            if (installedApps.Count() == 0)
            {
                throw new InvalidOperationException(appId + " is not installed on " + device.UniqueId);
            }

            var downloadableApps = installedApps.Where(a => a.CanDownloadFromDevice);

            if (downloadableApps.Count() == 0)
            {
                throw new InvalidOperationException(appId + " cannot be downloaded.");
            }

            // Exactly one downloadable match is required; with two or more it is unclear which one
            // to download, so the download is refused.
            if (downloadableApps.Count() > 1)
            {
                throw new InvalidOperationException(appId + " cannot be downloaded. There are multiple applications with the " + appId + " identifier.");
            }

            var downloadableApp = downloadableApps.First();

            // The app's contents are written to the caller's stream, which is not disposed here
            // and stays owned by the caller.
            await provider.GetInstalledApplication(device, downloadableApp, stream, progress, cancellationToken)
                .ConfigureAwait(false);

            return downloadableApp;
        }
    }
}
