using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Devices.iOS.Managed
{
    /// <summary>
    /// A client of the lockdown daemon of an iOS device. Use the <see cref="LockdownClient"/> class.
    /// </summary>
    public interface ILockdownClient : IDisposable
    {
        /// <summary>
        /// Starts a session with the device.
        /// </summary>
        /// <param name="cancellationToken">
        /// A cancellation token which signals that the request should be aborted.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        Task StartSession(CancellationToken cancellationToken);

        /// <summary>
        /// Stops the session with the device.
        /// </summary>
        /// <param name="cancellationToken">
        /// A cancellation token which signals that the request should be aborted.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        Task StopSession(CancellationToken cancellationToken);

        /// <summary>
        /// Starts a service on the device.
        /// </summary>
        /// <param name="serviceName">
        /// The name of the service.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token which signals that the request should be aborted.
        /// </param>
        /// <returns>
        /// The port and TLS setting of the service.
        /// </returns>
        Task<ServiceDescriptor> StartService(string serviceName, CancellationToken cancellationToken);

        /// <summary>
        /// Gets the version of the mobile OS on the device.
        /// </summary>
        /// <param name="cancellationToken">
        /// A cancellation token which signals that the request should be aborted.
        /// </param>
        /// <returns>
        /// The product version.
        /// </returns>
        Task<string> GetProductVersion(CancellationToken cancellationToken);

        /// <summary>
        /// Gets the build number of the mobile OS on the device.
        /// </summary>
        /// <param name="cancellationToken">
        /// A cancellation token which signals that the request should be aborted.
        /// </param>
        /// <returns>
        /// The build version.
        /// </returns>
        Task<string> GetBuildVersion(CancellationToken cancellationToken);

        /// <summary>
        /// Gets a value of the global domain of the device.
        /// </summary>
        /// <param name="key">
        /// The key of the value.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token which signals that the request should be aborted.
        /// </param>
        /// <returns>
        /// The value.
        /// </returns>
        Task<string> GetValue(string key, CancellationToken cancellationToken);

        /// <summary>
        /// Gets a value of a domain of the device.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the value.
        /// </typeparam>
        /// <param name="domain">
        /// The domain of the value.
        /// </param>
        /// <param name="key">
        /// The key of the value.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token which signals that the request should be aborted.
        /// </param>
        /// <returns>
        /// The value.
        /// </returns>
        Task<T> GetValue<T>(string domain, string key, CancellationToken cancellationToken);
    }
}
