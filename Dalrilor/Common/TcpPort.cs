using System.Net;
using System.Net.Sockets;

namespace Dalrilor.Common
{
    /// <summary>
    /// Finds free TCP ports on the local machine.
    /// </summary>
    public static class TcpPort
    {
        /// <summary>
        /// Reserves a TCP port that no other program uses: the port stays bound on the loopback
        /// address until the reservation is disposed.
        /// </summary>
        /// <returns>
        /// The reservation, whose <see cref="TcpPortReservation.PortNumber"/> is the free port.
        /// </returns>
        public static TcpPortReservation GetAvailablePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            return new TcpPortReservation(listener);
        }
    }
}
