using Dalrilor.Common;
using Dalrilor.Primitives;
using Dalrilor.Runtime;
using Dalrilor.Runtime.Android;
using Google.Protobuf;
using Jp.Co.Welbelia.Stf.Proto;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Devices.Android.OpenStf
{
    /// <summary>
    /// The part that <see cref="StfServiceClient"/> and <see cref="StfAgentClient"/> share: the STF
    /// package on the device, and a socket to one of its abstract sockets that carries
    /// length-delimited <see cref="Envelope"/> messages.
    /// </summary>
    internal abstract class StfConnection : IStfClient, IDisposable
    {
        /// <summary>
        /// The name of the STF package on the device.
        /// </summary>
        public const string PackageName = "jp.co.welbelia.stf";

        private TcpClient client;

        /// <summary>
        /// Initializes a new instance of the <see cref="StfConnection"/> class.
        /// </summary>
        /// <param name="device">
        /// The device on which STF runs.
        /// </param>
        /// <param name="deviceProvider">
        /// The provider of the device.
        /// </param>
        protected StfConnection(IDevice device, IDeviceProvider deviceProvider)
        {
            this.Device = device ?? throw new ArgumentNullException(nameof(device));
            this.DeviceProvider = deviceProvider as IAndroidDeviceProvider ?? throw new ArgumentOutOfRangeException(nameof(deviceProvider));
        }

        /// <summary>
        /// Gets the device on which STF runs.
        /// </summary>
        public IDevice Device { get; }

        /// <inheritdoc/>
        public bool Disposed { get; private set; }

        /// <summary>
        /// Gets the provider of the device.
        /// </summary>
        protected IAndroidDeviceProvider DeviceProvider { get; }

        /// <summary>
        /// Gets the stream to the STF socket, once connected.
        /// </summary>
        protected NetworkStream Stream { get; private set; }

        /// <summary>
        /// Checks that the STF package is installed on the device. No copy of it ships with this
        /// program, so a device without it cannot be served.
        /// </summary>
        public void Install()
        {
            if (!this.DeviceProvider.GetInstalledApplications(this.Device, CancellationToken.None).GetAwaiter().GetResult().Any(a => string.Equals(a.AppId, PackageName)))
            {
                throw new InvalidOperationException($"The STF package {PackageName} is not installed on the device {this.Device.SerialNumber}.");
            }
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Waits for the abstract socket to appear on the device, forwards it and connects to it.
        /// </summary>
        /// <param name="socket">
        /// The name of the abstract socket, without the leading <c>@</c>.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        protected async Task Connect(string socket, CancellationToken cancellationToken)
        {
            await this.DeviceProvider.WaitForSocketExists(this.Device, "@" + socket, cancellationToken, 3000).ConfigureAwait(false);
            EndPoint endPoint = await this.DeviceProvider.StartPortForwarding(this.Device, "localabstract:" + socket).ConfigureAwait(false);

            this.client = new TcpClient();
            await this.client.ConnectAsync(endPoint.GetHost(), endPoint.GetPort()).WaitAsync(cancellationToken).ConfigureAwait(false);
            this.Stream = this.client.GetStream();
        }

        /// <summary>
        /// Sends one message, wrapped in an <see cref="Envelope"/>.
        /// </summary>
        /// <param name="type">
        /// The type of the message.
        /// </param>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="id">
        /// The id of a request whose response is expected, or 0.
        /// </param>
        protected void Send(MessageType type, IMessage message, uint id = 0)
        {
            this.EnsureNotDisposed();

            var envelope = new Envelope()
            {
                Id = id,
                Type = type,
                Message = message.ToByteString(),
            };

            lock (this.Stream)
            {
                envelope.WriteDelimitedTo(this.Stream);
                this.Stream.Flush();
            }
        }

        /// <summary>
        /// Throws when this object is disposed.
        /// </summary>
        protected void EnsureNotDisposed()
        {
            if (this.Disposed)
            {
                throw new ObjectDisposedException(this.GetType().Name);
            }
        }

        /// <summary>
        /// Closes the connection.
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> when called from <see cref="Dispose()"/>.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.Disposed && disposing)
            {
                this.Stream?.Dispose();
                this.client?.Dispose();
            }

            this.Disposed = true;
        }
    }
}
