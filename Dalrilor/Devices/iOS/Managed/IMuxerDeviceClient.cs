using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Devices.iOS.Managed
{
    /// <summary>
    /// A client of the iOS muxer daemon (<c>usbmuxd</c>). Use the <see cref="MuxerDeviceClient"/> class.
    /// </summary>
    public interface IMuxerDeviceClient : IDisposable
    {
        /// <summary>
        /// Gets the device with a specific UDID.
        /// </summary>
        /// <param name="udid">
        /// The UDID of the device.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the running task.
        /// </param>
        /// <returns>
        /// The device.
        /// </returns>
        Task<MuxerDevice> GetDevice(string udid, CancellationToken cancellationToken);

        /// <summary>
        /// Connects to a port on a device.
        /// </summary>
        /// <param name="device">
        /// The device to connect to.
        /// </param>
        /// <param name="port">
        /// The port number, in host byte order.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the running task.
        /// </param>
        /// <returns>
        /// A <see cref="Stream"/> to the port.
        /// </returns>
        Task<Stream> Connect(IMuxerDevice device, int port, CancellationToken cancellationToken);

        /// <summary>
        /// Starts a service through lockdown and connects to it.
        /// </summary>
        /// <param name="device">
        /// The device to connect to.
        /// </param>
        /// <param name="serviceName">
        /// The name of the service.
        /// </param>
        /// <param name="enableSsl">
        /// <see langword="true"/> to return the connection over TLS when the service uses TLS.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the running task.
        /// </param>
        /// <returns>
        /// A <see cref="Stream"/> to the service.
        /// </returns>
        Task<Stream> Connect(IMuxerDevice device, string serviceName, bool enableSsl, CancellationToken cancellationToken);

        /// <summary>
        /// Reads the system BUID of the host from the muxer.
        /// </summary>
        /// <param name="device">
        /// The device for which the BUID is read.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the running task.
        /// </param>
        /// <returns>
        /// The BUID.
        /// </returns>
        Task<string> ReadBuid(IMuxerDevice device, CancellationToken cancellationToken);

        /// <summary>
        /// Reads the pairing record of a device from the muxer.
        /// </summary>
        /// <param name="device">
        /// The device for which to read the pairing record.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the running task.
        /// </param>
        /// <returns>
        /// The pairing record.
        /// </returns>
        Task<PairingRecord> ReadPairRecordData(IMuxerDevice device, CancellationToken cancellationToken);
    }
}
