using Dalrilor.Common;
using Dalrilor.Common.IO;
using Dalrilor.Primitives;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Devices.Android.ScrCpy
{
    /// <summary>
    /// Runs the scrcpy server on an Android device and reads its H.264 video stream; the second
    /// socket to the server is handed to the <see cref="ScrCpyController"/> for input.
    /// </summary>
    /// <remarks>
    /// The server is started with tunnel forwarding: it listens on the abstract socket
    /// <c>@scrcpy</c>; the first connection gets a dummy byte, a <see cref="DeviceInfo"/> and then
    /// the video packets (each after a <see cref="PacketHeader"/>), the second connection takes
    /// control messages.
    /// </remarks>
    public class ScrCpyClient : IDisposable
    {
        /// <summary>
        /// The version of the scrcpy server that ships as an embedded resource; the server refuses
        /// to run when the version argument differs.
        /// </summary>
        private const string ServerVersion = "1.17";

        private const string ServerPath = "/data/local/tmp/scrcpy-server.jar";

        private readonly LocalDeviceProvider deviceProvider;

        private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        private TcpClient videoClient;

        private TcpClient controlClient;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScrCpyClient"/> class.
        /// </summary>
        /// <param name="deviceProvider">
        /// The provider of the device.
        /// </param>
        /// <param name="device">
        /// The device on which to run scrcpy.
        /// </param>
        public ScrCpyClient(LocalDeviceProvider deviceProvider, IDevice device)
        {
            this.deviceProvider = deviceProvider ?? throw new ArgumentNullException(nameof(deviceProvider));
            this.Device = device ?? throw new ArgumentNullException(nameof(device));
        }

        /// <summary>
        /// Raised for every video packet (H.264 data) the server sends; the sender is this client.
        /// </summary>
        public event EventHandler<byte[]> PacketReceived;

        /// <summary>
        /// Gets the device on which scrcpy runs.
        /// </summary>
        public IDevice Device { get; }

        /// <summary>
        /// Gets a value indicating whether this client is disposed, or its video stream has ended.
        /// </summary>
        public bool Disposed { get; private set; }

        /// <summary>
        /// Gets the width of the video, as reported by the server.
        /// </summary>
        public int Width { get; private set; }

        /// <summary>
        /// Gets the height of the video, as reported by the server.
        /// </summary>
        public int Height { get; private set; }

        /// <summary>
        /// Gets the controller that sends input to the device, once the server is started.
        /// </summary>
        public ScrCpyController ScrCpyController { get; private set; }

        /// <summary>
        /// Pushes the scrcpy server to the device, starts it, connects the video and control
        /// sockets and starts reading video packets.
        /// </summary>
        /// <param name="cancellationToken">
        /// A cancellation token.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// </returns>
        public async Task StartScrCpy(CancellationToken cancellationToken)
        {
            using (Stream server = EmbeddedResources.ScrCpy)
            {
                if (server == null)
                {
                    throw new InvalidOperationException("The scrcpy server does not ship with this program.");
                }

                this.deviceProvider.PushFile(this.Device, server, ServerPath, 0b110_100_100);
            }

            // version, log level, max size, bit rate, max fps, lock orientation, tunnel forward,
            // crop, send frame meta, control, display id, show touches, stay awake, codec options
            string command = $"CLASSPATH={ServerPath} app_process / com.genymobile.scrcpy.Server {ServerVersion} info 0 8000000 0 -1 true - true true 0 false false -";
            _ = this.deviceProvider.ExecuteShellCommand(this.Device, command, (line) => { }, this.cancellationTokenSource.Token);

            await this.deviceProvider.WaitForSocketExists(this.Device, "@scrcpy", cancellationToken, 3000).ConfigureAwait(false);
            EndPoint endPoint = await this.deviceProvider.StartPortForwarding(this.Device, "localabstract:scrcpy").ConfigureAwait(false);

            this.videoClient = new TcpClient();
            await this.videoClient.ConnectAsync(endPoint.GetHost(), endPoint.GetPort()).WaitAsync(cancellationToken).ConfigureAwait(false);
            var videoReader = new BinaryReader(this.videoClient.GetStream());

            // The dummy byte tells that the server accepted the connection.
            videoReader.ReadByte();

            this.controlClient = new TcpClient();
            await this.controlClient.ConnectAsync(endPoint.GetHost(), endPoint.GetPort()).WaitAsync(cancellationToken).ConfigureAwait(false);
            this.ScrCpyController = new ScrCpyController(this.controlClient.GetStream());

            DeviceInfo info = videoReader.ReadStruct<DeviceInfo>();
            this.Width = info.Width;
            this.Height = info.Height;

            _ = Task.Run(() => this.ReadVideo(videoReader, this.cancellationTokenSource.Token));
        }

        /// <summary>
        /// Stops scrcpy and closes the sockets.
        /// </summary>
        public void Dispose()
        {
            this.cancellationTokenSource.Cancel();
            this.videoClient?.Dispose();
            this.controlClient?.Dispose();
            this.Disposed = true;
        }

        private void ReadVideo(BinaryReader reader, CancellationToken cancellationToken)
        {
            try
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    PacketHeader header = reader.ReadStruct<PacketHeader>();
                    byte[] packet = reader.ReadBytes((int)header.PacketLength);

                    if (packet.Length < header.PacketLength)
                    {
                        break;
                    }

                    this.PacketReceived?.Invoke(this, packet);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is EndOfStreamException)
            {
            }

            // The client is dropped from the provider's cache once its stream ends.
            this.Dispose();
        }
    }
}
