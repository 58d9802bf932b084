// Stand-in for the adb server with one Android device attached: serves the adb host protocol
// (4-hex-digit framed requests, OKAY/FAIL replies) on a loopback TCP port, with the host services,
// the device transport (shell, sync, reboot, reverse) and port forwards as real loopback listeners.
// The device itself is StandInDevice; it runs no Android code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Stubs.AndroidDevice
{
    /// <summary>
    /// An adb server on <c>127.0.0.1</c> that presents one <see cref="StandInDevice"/>.
    /// </summary>
    public sealed class AdbHost : IDisposable
    {
        private readonly TcpListener listener;

        private readonly CancellationTokenSource stop = new CancellationTokenSource();

        private readonly Dictionary<int, (string Remote, TcpListener Listener)> forwards = new Dictionary<int, (string, TcpListener)>();

        /// <summary>
        /// Initializes a new instance of the <see cref="AdbHost"/> class and starts listening.
        /// </summary>
        /// <param name="port">The port to listen on; 0 picks a free one.</param>
        /// <param name="device">The device to present.</param>
        public AdbHost(int port, StandInDevice device)
        {
            this.Device = device ?? throw new ArgumentNullException(nameof(device));
            this.listener = new TcpListener(IPAddress.Loopback, port);
            this.listener.Start();
            this.Port = ((IPEndPoint)this.listener.LocalEndpoint).Port;
            _ = this.AcceptLoop();
        }

        /// <summary>
        /// Gets the port the server listens on.
        /// </summary>
        public int Port { get; }

        /// <summary>
        /// Gets the device the server presents.
        /// </summary>
        public StandInDevice Device { get; }

        /// <summary>
        /// Stops the server and closes the forwards.
        /// </summary>
        public void Dispose()
        {
            this.stop.Cancel();
            this.listener.Stop();

            lock (this.forwards)
            {
                foreach (var forward in this.forwards.Values)
                {
                    forward.Listener.Stop();
                }

                this.forwards.Clear();
            }
        }

        private static void WriteOkay(Stream stream, string payload = null)
        {
            Write(stream, "OKAY");

            if (payload != null)
            {
                WriteString(stream, payload);
            }
        }

        private static void WriteFail(Stream stream, string message)
        {
            Write(stream, "FAIL");
            WriteString(stream, message);
        }

        private static void WriteString(Stream stream, string value)
        {
            byte[] body = Encoding.UTF8.GetBytes(value);
            Write(stream, body.Length.ToString("X4", CultureInfo.InvariantCulture));
            stream.Write(body, 0, body.Length);
        }

        private static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        private static string ReadRequest(Stream stream)
        {
            byte[] length = new byte[4];
            stream.ReadExactly(length, 0, 4);
            byte[] body = new byte[int.Parse(Encoding.ASCII.GetString(length), NumberStyles.HexNumber, CultureInfo.InvariantCulture)];
            stream.ReadExactly(body, 0, body.Length);
            return Encoding.UTF8.GetString(body);
        }

        private async Task AcceptLoop()
        {
            while (!this.stop.IsCancellationRequested)
            {
                TcpClient client;

                try
                {
                    client = await this.listener.AcceptTcpClientAsync(this.stop.Token).ConfigureAwait(false);
                }
                catch (Exception) when (this.stop.IsCancellationRequested)
                {
                    return;
                }

                _ = Task.Run(() => this.Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    this.ServeRequest(stream, ReadRequest(stream));
                }
                catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is SocketException)
                {
                    // The client closed the connection.
                }
            }
        }

        private void ServeRequest(NetworkStream stream, string request)
        {
            string serial = this.Device.Serial;

            if (request == "host:version")
            {
                WriteOkay(stream, "0029");
            }
            else if (request == "host:devices" || request == "host:devices-l")
            {
                WriteOkay(stream, this.DeviceList(request.EndsWith("-l", StringComparison.Ordinal)));
            }
            else if (request == "host:track-devices")
            {
                // The device never changes, so one list is sent and the connection kept open.
                WriteOkay(stream, this.DeviceList(false));
                stream.ReadByte();
            }
            else if (request.StartsWith("host:connect:", StringComparison.Ordinal))
            {
                // host:connect is answered at once with a failure message and no connection is
                // tried; the real adb server attempts a TCP connection to the given address.
                WriteOkay(stream, $"failed to connect to {request.Substring("host:connect:".Length)}");
            }
            else if (request == $"host:transport:{serial}" || request == "host:transport-any")
            {
                WriteOkay(stream);
                this.ServeDeviceService(stream, ReadRequest(stream));
            }
            else if (request.StartsWith($"host-serial:{serial}:", StringComparison.Ordinal))
            {
                this.ServeForward(stream, request.Substring($"host-serial:{serial}:".Length));
            }
            else if (request == "host:list-forward")
            {
                this.ServeForward(stream, "list-forward");
            }
            else
            {
                WriteFail(stream, request.StartsWith("host-serial:", StringComparison.Ordinal) || request.StartsWith("host:transport:", StringComparison.Ordinal) ? "device not found" : $"unknown host service {request}");
            }
        }

        private string DeviceList(bool long_)
        {
            return long_
                ? $"{this.Device.Serial}\tdevice product:{this.Device.Product} model:{this.Device.Model} device:{this.Device.Product} transport_id:1\n"
                : $"{this.Device.Serial}\tdevice\n";
        }

        private void ServeForward(NetworkStream stream, string request)
        {
            if (request == "list-forward")
            {
                lock (this.forwards)
                {
                    WriteOkay(stream, string.Concat(this.forwards.Select(f => $"{this.Device.Serial} tcp:{f.Key} {f.Value.Remote}\n")));
                }
            }
            else if (request.StartsWith("killforward:tcp:", StringComparison.Ordinal))
            {
                int port = int.Parse(request.Substring("killforward:tcp:".Length), CultureInfo.InvariantCulture);

                lock (this.forwards)
                {
                    if (!this.forwards.Remove(port, out var forward))
                    {
                        WriteFail(stream, $"listener 'tcp:{port}' not found");
                        return;
                    }

                    forward.Listener.Stop();
                }

                WriteOkay(stream);
                WriteOkay(stream);
            }
            else if (request.StartsWith("forward:", StringComparison.Ordinal))
            {
                string spec = request.Substring("forward:".Length);
                bool norebind = spec.StartsWith("norebind:", StringComparison.Ordinal);
                string[] parts = (norebind ? spec.Substring("norebind:".Length) : spec).Split(';');

                // Only a tcp: local side is accepted here; the real adb server also forwards from
                // local sockets such as localabstract:, which this stub answers with FAIL.
                if (parts.Length != 2 || !parts[0].StartsWith("tcp:", StringComparison.Ordinal))
                {
                    WriteFail(stream, $"cannot forward {spec}");
                    return;
                }

                int port = int.Parse(parts[0].Substring(4), CultureInfo.InvariantCulture);

                lock (this.forwards)
                {
                    if (this.forwards.TryGetValue(port, out var existing))
                    {
                        if (norebind)
                        {
                            WriteFail(stream, $"cannot rebind existing socket tcp:{port}");
                            return;
                        }

                        existing.Listener.Stop();
                        this.forwards.Remove(port);
                    }

                    var forwardListener = new TcpListener(IPAddress.Loopback, port);
                    forwardListener.Start();
                    port = ((IPEndPoint)forwardListener.LocalEndpoint).Port;
                    this.forwards[port] = (parts[1], forwardListener);
                    _ = this.ForwardLoop(forwardListener, parts[1]);
                }

                WriteOkay(stream);
                WriteOkay(stream, parts[0] == "tcp:0" ? port.ToString(CultureInfo.InvariantCulture) : null);
            }
            else
            {
                WriteFail(stream, $"unknown host service {request}");
            }
        }

        private async Task ForwardLoop(TcpListener forwardListener, string remote)
        {
            while (true)
            {
                TcpClient client;

                try
                {
                    client = await forwardListener.AcceptTcpClientAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    return;
                }

                _ = Task.Run(() => this.Device.ConnectSocket(client, remote));
            }
        }

        private void ServeDeviceService(NetworkStream stream, string service)
        {
            if (service.StartsWith("shell:", StringComparison.Ordinal))
            {
                string command = service.Substring("shell:".Length);
                WriteOkay(stream);

                if (command.StartsWith("logcat", StringComparison.Ordinal))
                {
                    // No log entries are written; the service stays open until the client closes it.
                    stream.ReadByte();
                    return;
                }

                Write(stream, this.Device.Shell(command));
            }
            else if (service == "sync:")
            {
                WriteOkay(stream);
                new SyncHandler(this.Device, stream).Run();
            }
            else if (service == "reboot:" || service.StartsWith("reboot:", StringComparison.Ordinal))
            {
                WriteOkay(stream);
            }
            else if (service == "reverse:list-forward")
            {
                WriteOkay(stream);
                WriteOkay(stream, string.Concat(this.Device.ReverseForwards.Select(f => $"host-1 {f.Key} {f.Value}\n")));
            }
            else if (service.StartsWith("reverse:forward:", StringComparison.Ordinal))
            {
                string spec = service.Substring("reverse:forward:".Length);
                bool norebind = spec.StartsWith("norebind:", StringComparison.Ordinal);
                string[] parts = (norebind ? spec.Substring("norebind:".Length) : spec).Split(';');

                if (parts.Length != 2 || (norebind && this.Device.ReverseForwards.ContainsKey(parts[0])))
                {
                    WriteOkay(stream);
                    WriteFail(stream, $"cannot reverse-forward {spec}");
                    return;
                }

                this.Device.ReverseForwards[parts[0]] = parts[1];
                WriteOkay(stream);
                WriteOkay(stream);
            }
            else
            {
                WriteFail(stream, $"unknown service {service}");
            }
        }
    }
}
