using Dalrilor.Primitives;
using System;
using System.Drawing;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Allows consumers to take screenshots of a device.
    /// </summary>
    public interface IScreenshotFeed : IDisposable
    {
        /// <summary>
        /// Gets the device exposed by this <see cref="IScreenshotFeed"/>.
        /// </summary>
        /// <value>The device.</value>
        IDevice Device { get; }

        /// <summary>
        /// True once the feed has been disposed; check this before calling TakeScreenshot, since a
        /// disposed feed cannot be expected to capture.
        /// </summary>
        bool Disposed { get; }

        /// <summary>
        /// Takes a screenshot of the device exposed by this <see cref="IScreenshotFeed"/>.
        /// </summary>
        /// <returns>A screenshot of the device.</returns>
        Image TakeScreenshot();
    }
}
