// Stands in for the SharpAdbClient library (not served by NuGet): one TCP connection to an adb
// server, speaking the adb host protocol (4-hex-digit length framing, OKAY/FAIL replies).

using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using SharpAdbClient.Exceptions;

namespace SharpAdbClient
{
    /// <summary>
    /// A connection to an adb server. Each instance serves one request (or one device service),
    /// as the adb server closes or takes over the connection after it.
    /// </summary>
    public class AdbSocket : IDisposable
    {
        /// <summary>
        /// The connected socket.
        /// </summary>
        private readonly Socket socket;

        /// <summary>
        /// Initializes a new instance of the <see cref="AdbSocket"/> class and connects it.
        /// </summary>
        /// <param name="endPoint">The end point of the adb server, a <see cref="DnsEndPoint"/> or an <see cref="IPEndPoint"/>.</param>
        public AdbSocket(EndPoint endPoint)
        {
            if (endPoint == null)
            {
                throw new ArgumentNullException(nameof(endPoint));
            }

            this.socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
            this.socket.NoDelay = true;

            try
            {
                this.socket.Connect(endPoint);
            }
            catch
            {
                this.socket.Dispose();
                throw;
            }

            this.Stream = new NetworkStream(this.socket, true);
        }

        /// <summary>
        /// Gets the stream over the connection.
        /// </summary>
        internal NetworkStream Stream { get; }

        /// <summary>
        /// Closes the connection.
        /// </summary>
        public void Dispose()
        {
            this.Stream.Dispose();
        }

        /// <summary>
        /// Sends a request as 4 hex digits of length followed by the UTF-8 text.
        /// </summary>
        /// <param name="request">The request, such as <c>host:version</c>.</param>
        internal void SendAdbRequest(string request)
        {
            byte[] body = Encoding.UTF8.GetBytes(request);
            byte[] length = Encoding.ASCII.GetBytes(body.Length.ToString("X4", CultureInfo.InvariantCulture));
            this.Stream.Write(length, 0, length.Length);
            this.Stream.Write(body, 0, body.Length);
        }

        /// <summary>
        /// Reads an OKAY reply; a FAIL reply throws with the server's message.
        /// </summary>
        internal void ReadAdbResponse()
        {
            string status = Encoding.ASCII.GetString(this.ReadBytes(4));

            if (status == "FAIL")
            {
                throw new AdbException(this.ReadString());
            }

            if (status != "OKAY")
            {
                throw new AdbException($"The adb server sent '{status}' instead of OKAY or FAIL.");
            }
        }

        /// <summary>
        /// Reads a string sent as 4 hex digits of length followed by the text.
        /// </summary>
        /// <returns>The text.</returns>
        internal string ReadString()
        {
            string hex = Encoding.ASCII.GetString(this.ReadBytes(4));
            int length = int.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return Encoding.UTF8.GetString(this.ReadBytes(length));
        }

        /// <summary>
        /// Sends a request and reads its OKAY reply.
        /// </summary>
        /// <param name="request">The request.</param>
        internal void Request(string request)
        {
            this.SendAdbRequest(request);
            this.ReadAdbResponse();
        }

        /// <summary>
        /// Switches this connection to the device, so that the next request opens a service on it.
        /// </summary>
        /// <param name="device">The device.</param>
        internal void SetDevice(DeviceData device)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            this.Request($"host:transport:{device.Serial}");
        }

        /// <summary>
        /// Reads exactly <paramref name="count"/> bytes.
        /// </summary>
        /// <param name="count">The number of bytes.</param>
        /// <returns>The bytes.</returns>
        internal byte[] ReadBytes(int count)
        {
            byte[] buffer = new byte[count];
            this.Stream.ReadExactly(buffer, 0, count);
            return buffer;
        }
    }

    /// <summary>
    /// The factories the <see cref="AdbClient"/> uses to open connections.
    /// </summary>
    public static class Factories
    {
        /// <summary>
        /// Gets the factory that opens a new <see cref="AdbSocket"/> to an end point.
        /// </summary>
        public static Func<EndPoint, AdbSocket> AdbSocketFactory { get; } = endPoint => new AdbSocket(endPoint);
    }
}
