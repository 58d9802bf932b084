using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Devices.iOS.Managed
{
    /// <summary>
    /// Provides extension methods for the <see cref="MuxerDeviceClient"/> class.
    /// </summary>
    public static class MuxerDeviceClientExtensions
    {
        /// <summary>
        /// Opens a TCP connection to a port on an iOS device.
        /// </summary>
        /// <param name="client">
        /// The <see cref="MuxerDeviceClient"/> the communicate with the iOS device.
        /// </param>
        /// <param name="device">
        /// The iOS device to connect to.
        /// </param>
        /// <param name="serviceName">
        /// The name of the service to connect to.
        /// </param>
        /// <param name="secureServiceName">
        /// The name of the secure service to connect to.
        /// </param>
        /// <param name="enableSsl">
        /// <see langword="true"/> to enable SSL, or false otherwise.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> the can be used to cancel the running task.
        /// </param>
        /// <returns>
        /// A <see cref="Stream"/> that can be used to send and received data from the muxer.
        /// </returns>
        public static Task<Stream> Connect(this IMuxerDeviceClient client, IMuxerDevice device, string serviceName, string secureServiceName, bool enableSsl, CancellationToken cancellationToken)
        {
            // Only the client is checked here; device and service names are checked by the Connect
            // overload.
            if (client == null)
            {
                throw new ArgumentNullException(nameof(client));
            }

            // The SSL flag picks the service name and is also passed on so the connection's TLS
            // matches the chosen service.
            string actualServiceName = enableSsl ? secureServiceName : serviceName;

            return client.Connect(device, actualServiceName, enableSsl, cancellationToken);
        }
    }
}
