using Dalrilor.Primitives;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Devices.Android.Mini
{
    /// <summary>
    /// Performs actions on the minicap service that is installed on the device.
    /// </summary>
    internal interface IMiniCapClient : IDisposable
    {
        /// <summary>
        /// Occurs when a new screenshot is received from the API.
        /// </summary>
        event EventHandler ScreenshotReceived;

        /// <summary>
        /// Gets the width of the virtual display.
        /// </summary>
        int Width { get; }

        /// <summary>
        /// Gets the height of the virtual display.
        /// </summary>
        int Height { get; }

        /// <summary>
        /// Gets the device to which this <see cref="IMiniCapClient"/> instance is connected.
        /// </summary>
        IDevice Device { get; }

        /// <summary>
        /// Gets the screenshot that was received from minicap.
        /// </summary>
        byte[] Screenshot { get; }

        /// <summary>
        /// Gets a <see cref="ReaderWriterLockSlim"/> that must be used when accessing or modifying the
        /// <see cref="Screenshot"/> or <see cref="ScreenshotSize"/> properties of this instance.
        /// </summary>
        ReaderWriterLockSlim ScreenshotLock { get; }

        /// <summary>
        /// Gets the length of the current screenshot.
        /// </summary>
        int ScreenshotSize { get; }

        /// <summary>
        /// Gets the rotation of the device.
        /// </summary>
        int Rotation { get; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="IMiniCapClient"/> is disposed.
        /// </summary>
        bool Disposed { get; }

        /// <summary>
        /// Registers this instance of the <see cref="IMiniCapClient"/> to listen for
        /// updates from the device.
        /// </summary>
        void Register();

        /// <summary>
        /// Unregisters this instance of the <see cref="IMiniCapClient"/> from listening
        /// for updates from the device.
        /// </summary>
        void Unregister();

        /// <summary>
        /// Installs minicap on the device.
        /// </summary>
        void Install();

        /// <summary>
        /// Starts minicap on the device.
        /// </summary>
        /// <param name="cancellationToken">
        /// A cancellation token.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        Task Start(CancellationToken cancellationToken);

        /// <summary>
        /// Stops minicap on the device.
        /// </summary>
        /// <param name="cancellationToken">
        /// A cancellation token.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        Task Stop(CancellationToken cancellationToken);
    }
}
