using System;
using System.Net;

namespace Dalrilor.Common
{
    public static class EndPointExtensions
    {
        /// <summary>
        /// Gets the host for an <see cref="EndPoint"/>.
        /// </summary>
        /// <param name="endPoint">The <see cref="EndPoint"/> for which to get the host.</param>
        /// <returns>The host for <paramref name="endPoint"/>.</returns>
        public static string GetHost(this EndPoint endPoint)
        {
            if (endPoint == null)
            {
                throw new ArgumentNullException(nameof(endPoint));
            }


            if (endPoint is IPEndPoint ipEndPoint)
            {
                // Returns the plain textual address, for example 127.0.0.1. IPv6 addresses come
                // back without brackets.
                return ipEndPoint.Address.ToString();
            }
            else if (endPoint is DnsEndPoint dnsEndPoint)
            {
                return dnsEndPoint.Host;
            }
            else
            {
                throw new ArgumentOutOfRangeException(nameof(endPoint));
            }
        }

        /// <summary>
        /// Gets the port for an <see cref="EndPoint"/>.
        /// </summary>
        /// <param name="endPoint">The <see cref="EndPoint"/> for which to get the port.</param>
        /// <returns>The port for <paramref name="endPoint"/>.</returns>
        public static int GetPort(this EndPoint endPoint)
        {
            if (endPoint == null)
            {
                throw new ArgumentNullException(nameof(endPoint));
            }

            if (endPoint is IPEndPoint ipEndPoint)
            {
                return ipEndPoint.Port;
            }
            else if (endPoint is DnsEndPoint dnsEndPoint)
            {
                return dnsEndPoint.Port;
            }
            else
            {
                throw new ArgumentOutOfRangeException(nameof(endPoint));
            }
        }
    }
}
