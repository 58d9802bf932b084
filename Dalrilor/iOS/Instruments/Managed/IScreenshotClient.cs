using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.iOS.Instruments.Managed
{
    /// <summary>
    /// A client of the screenshot service of an iOS device. Use the <see cref="ScreenshotClient"/> class.
    /// </summary>
    public interface IScreenshotClient : IDisposable
    {
        /// <summary>
        /// Takes a screenshot.
        /// </summary>
        /// <param name="cancellationToken">A cancellation token that allows the process to be cancelled.</param>
        /// <returns>The image, as the device encoded it (PNG or TIFF).</returns>
        Task<byte[]> CaptureScreenshot(CancellationToken cancellationToken);
    }
}
