using Org.BouncyCastle.Security;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Devices.iOS.Managed
{
    /// <summary>
    /// Starts and stops TLS on a connection to a device, with the host certificate of the pairing
    /// record as the client certificate.
    /// </summary>
    public class SslFactory
    {
        private readonly ConditionalWeakTable<Stream, LockdownTlsProtocol> protocols = new ConditionalWeakTable<Stream, LockdownTlsProtocol>();
        private int connectionIndex;

        /// <summary>
        /// Starts TLS on a connection. The inner stream stays open when the TLS stream is closed.
        /// </summary>
        /// <param name="stream">
        /// The connection to the device.
        /// </param>
        /// <param name="pairingRecord">
        /// The pairing record which holds the host certificate and key.
        /// </param>
        /// <param name="trustAllRoots">
        /// <see langword="true"/> to accept any device certificate. The device certificate is not
        /// checked in either case (see <see cref="DeviceTlsAuthentication"/>).
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the running task.
        /// </param>
        /// <returns>
        /// The TLS stream.
        /// </returns>
        public virtual Task<Stream> EnableSsl(Stream stream, PairingRecord pairingRecord, bool trustAllRoots, CancellationToken cancellationToken)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            if (pairingRecord?.HostCertificate == null || pairingRecord.HostPrivateKey == null)
            {
                throw new ArgumentException("The pairing record holds no host certificate and key.", nameof(pairingRecord));
            }

            return Task.Run(
                () =>
                {
                    var protocol = new LockdownTlsProtocol(stream, new SecureRandom(), Interlocked.Increment(ref this.connectionIndex), leaveInnerStreamOpen: true);
                    protocol.Connect(new DeviceTlsClient(pairingRecord.HostCertificate, pairingRecord.HostPrivateKey));
                    this.protocols.AddOrUpdate(protocol.Stream, protocol);
                    return protocol.Stream;
                },
                cancellationToken);
        }

        /// <summary>
        /// Stops TLS on a stream returned by <see cref="EnableSsl"/>; other streams are left as
        /// they are.
        /// </summary>
        /// <param name="stream">
        /// The stream.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that can be used to cancel the running task.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public virtual Task DisableSsl(Stream stream, CancellationToken cancellationToken)
        {
            if (stream != null && this.protocols.TryGetValue(stream, out LockdownTlsProtocol protocol))
            {
                this.protocols.Remove(stream);
                protocol.Close();
            }

            return Task.CompletedTask;
        }
    }
}
