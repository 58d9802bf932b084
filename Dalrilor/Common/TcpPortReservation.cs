using System;
using System.Net;
using System.Net.Sockets;

namespace Dalrilor.Common
{
    /// <summary>
    /// A TCP port held by this process until the reservation is disposed; created by
    /// <see cref="TcpPort.GetAvailablePort"/>.
    /// </summary>
    public sealed class TcpPortReservation : IDisposable
    {
        /// <summary>
        /// The listener that keeps the port bound.
        /// </summary>
        private readonly TcpListener listener;

        /// <summary>
        /// Initializes a new instance of the <see cref="TcpPortReservation"/> class.
        /// </summary>
        /// <param name="listener">
        /// A started listener that holds the port.
        /// </param>
        internal TcpPortReservation(TcpListener listener)
        {
            this.listener = listener ?? throw new ArgumentNullException(nameof(listener));
            this.PortNumber = ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        /// <summary>
        /// Gets the number of the reserved port.
        /// </summary>
        public int PortNumber { get; }

        /// <summary>
        /// Releases the port.
        /// </summary>
        public void Dispose()
        {
            this.listener.Stop();
        }
    }
}
