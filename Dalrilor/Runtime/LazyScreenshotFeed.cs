using Dalrilor.Primitives;
using System;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// A screen capture feed which allows you to generate a screen
    /// capture on demand.
    /// </summary>
    internal class LazyScreenshotFeed : IScreenshotFeed
    {
        /// <summary>
        /// This flag is only recorded; TakeScreenshot does not check it, so screenshots can still
        /// be taken after Dispose.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="LazyScreenshotFeed"/> class.
        /// </summary>
        /// <param name="device">
        /// The <see cref="IDevice"/> for which to generate screenshots.
        /// </param>
        /// <param name="deviceProvider">
        /// The <see cref="IDeviceProvider"/> which manages the <paramref name="device"/>.
        /// </param>
        public LazyScreenshotFeed(IDevice device, IDeviceProvider deviceProvider)
        {
            Device = device ?? throw new ArgumentNullException(nameof(device));
            DeviceProvider = deviceProvider ?? throw new ArgumentNullException(nameof(deviceProvider));
        }

        /// <summary>
        /// Gets the <see cref="IDevice"/> to take screenshots from.
        /// </summary>
        public IDevice Device { get; private set; }

        /// <summary>
        /// Gets the <see cref="IDeviceProvider"/> to which this <see cref="LazyScreenshotFeed"/> belongs.
        /// </summary>
        public IDeviceProvider DeviceProvider { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is disposed.
        /// </summary>
        public bool Disposed => this.disposed;

        /// <inheritdoc/>
        public System.Drawing.Image TakeScreenshot()
        {
            // A new screenshot is fetched from the provider on every call, and nothing is cached.
            // The caller owns the returned image and must dispose it.
            return this.DeviceProvider.TakeScreenshotAsImage(Device);
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            // Nothing is released here, because the feed holds no resources of its own. The device
            // and the provider are left as they are.
            this.disposed = true;
        }
    }
}
