using Dalrilor.Primitives;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Devices.Android
{
    /// <summary>
    /// Sends touch input to an Android device.
    /// </summary>
    internal interface IAndroidTouchClient : IDisposable
    {
        /// <summary>
        /// Gets a value indicating whether this <see cref="IAndroidTouchClient"/> is disposed.
        /// </summary>
        bool Disposed { get; }

        /// <summary>
        /// Gets the device to which this <see cref="IAndroidTouchClient"/> instance is connected.
        /// </summary>
        IDevice Device { get; }

        /// <summary>
        /// Gets the protocol that is used to send touch input.
        /// </summary>
        IAndroidTouchProtocol Protocol { get; }

        /// <summary>
        /// Installs the touch client on the device.
        /// </summary>
        void Install();

        /// <summary>
        /// Starts the touch client on the device.
        /// </summary>
        /// <param name="cancellationToken">
        /// A cancellation token.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        Task Start(CancellationToken cancellationToken);
    }
}
