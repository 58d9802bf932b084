// Stands in for the SharpAdbClient library (not served by NuGet): the client of an adb server,
// with the host services, port forwards, shell commands and log service the project calls.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SharpAdbClient.Logs;

namespace SharpAdbClient
{
    /// <summary>
    /// The state of a device as the adb server reports it.
    /// </summary>
    public enum DeviceState
    {
        /// <summary>A state the project does not tell apart (bootloader, recovery, no permissions, ...).</summary>
        Unknown,

        /// <summary>The device is connected but does not answer (<c>offline</c>).</summary>
        Offline,

        /// <summary>The device is ready for commands (<c>device</c>).</summary>
        Online,

        /// <summary>The device has not accepted this computer's adb key (<c>unauthorized</c>).</summary>
        Unauthorized,
    }

    /// <summary>
    /// A device listed by the adb server.
    /// </summary>
    public class DeviceData
    {
        /// <summary>
        /// Gets or sets the serial number the adb server knows the device by.
        /// </summary>
        public string Serial { get; set; }

        /// <summary>
        /// Gets or sets the state of the device.
        /// </summary>
        public DeviceState State { get; set; }

        /// <summary>
        /// Gets or sets the model name the adb server reports (<c>model:</c>), or <c>null</c>.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Returns the serial number.
        /// </summary>
        /// <returns>The serial number.</returns>
        public override string ToString()
        {
            return this.Serial;
        }

        /// <summary>
        /// Parses one line of <c>host:devices-l</c> or <c>host:track-devices</c>, such as
        /// <c>emulator-5554  device product:sdk model:Pixel device:generic transport_id:1</c>.
        /// </summary>
        /// <param name="line">The line.</param>
        /// <returns>The device.</returns>
        internal static DeviceData Parse(string line)
        {
            string[] tokens = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            string model = tokens.Skip(2).FirstOrDefault(t => t.StartsWith("model:", StringComparison.Ordinal));

            return new DeviceData
            {
                Serial = tokens[0],
                State = tokens.Length < 2 ? DeviceState.Unknown : tokens[1] switch
                {
                    "device" => DeviceState.Online,
                    "offline" => DeviceState.Offline,
                    "unauthorized" => DeviceState.Unauthorized,
                    _ => DeviceState.Unknown,
                },
                Name = model?.Substring("model:".Length),
            };
        }

        /// <summary>
        /// Parses a device list, one device a line.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <returns>The devices.</returns>
        internal static List<DeviceData> ParseList(string list)
        {
            return list.Split('\n')
                .Where(l => !string.IsNullOrWhiteSpace(l))
                .Select(Parse)
                .ToList();
        }
    }

    /// <summary>
    /// A port forward between this computer and a device.
    /// </summary>
    public class ForwardData
    {
        /// <summary>
        /// Gets or sets the serial number of the device.
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Gets or sets the device-side socket, such as <c>tcp:6790</c> or <c>localabstract:minicap</c>.
        /// </summary>
        public string Remote { get; set; }

        /// <summary>
        /// Gets or sets the socket on this computer.
        /// </summary>
        public ForwardSpec LocalSpec { get; set; }
    }

    /// <summary>
    /// A socket spec of a forward, such as <c>tcp:5000</c>.
    /// </summary>
    public class ForwardSpec
    {
        /// <summary>
        /// Gets or sets the TCP port, or 0 when the spec is not a TCP port.
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Parses a socket spec.
        /// </summary>
        /// <param name="spec">The spec.</param>
        /// <returns>The parsed spec.</returns>
        internal static ForwardSpec Parse(string spec)
        {
            int port = 0;

            if (spec.StartsWith("tcp:", StringComparison.Ordinal))
            {
                int.TryParse(spec.Substring(4), NumberStyles.None, CultureInfo.InvariantCulture, out port);
            }

            return new ForwardSpec { Port = port };
        }
    }

    /// <summary>
    /// The client of an adb server.
    /// </summary>
    public interface IAdbClient
    {
        /// <summary>
        /// Gets the end point of the adb server.
        /// </summary>
        EndPoint EndPoint { get; }

        /// <summary>
        /// Asks the adb server to connect to a device over the network (<c>host:connect</c>).
        /// </summary>
        /// <param name="endPoint">The device's end point.</param>
        /// <returns>The server's answer, such as <c>connected to 10.0.0.2:5555</c>.</returns>
        string Connect(EndPoint endPoint);

        /// <summary>
        /// Lists the devices (<c>host:devices-l</c>).
        /// </summary>
        /// <returns>The devices.</returns>
        List<DeviceData> GetDevices();

        /// <summary>
        /// Forwards a local TCP port to an abstract unix socket on the device.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="localPort">The local port, or 0 to let the adb server pick one.</param>
        /// <param name="remoteSocket">The name of the abstract unix socket.</param>
        /// <returns>The local port.</returns>
        int CreateForward(DeviceData device, int localPort, string remoteSocket);

        /// <summary>
        /// Forwards a local socket to a device socket (<c>host-serial:…:forward</c>).
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="local">The local spec; <c>tcp:0</c> lets the adb server pick the port.</param>
        /// <param name="remote">The device spec.</param>
        /// <param name="allowRebind"><c>false</c> to fail when the local socket is already forwarded.</param>
        /// <returns>The local TCP port.</returns>
        int CreateForward(DeviceData device, string local, string remote, bool allowRebind);

        /// <summary>
        /// Forwards a device socket to a local socket (<c>reverse:forward</c>).
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="remote">The device spec.</param>
        /// <param name="local">The local spec.</param>
        /// <param name="allowRebind"><c>false</c> to fail when the device socket is already forwarded.</param>
        void CreateReverseForward(DeviceData device, string remote, string local, bool allowRebind);

        /// <summary>
        /// Lists the forwards of the adb server (<c>host-serial:…:list-forward</c>).
        /// </summary>
        /// <param name="device">The device.</param>
        /// <returns>The forwards.</returns>
        IEnumerable<ForwardData> ListForward(DeviceData device);

        /// <summary>
        /// Lists the reverse forwards of the device (<c>reverse:list-forward</c>).
        /// </summary>
        /// <param name="device">The device.</param>
        /// <returns>The forwards; <see cref="ForwardData.Remote"/> is the device side.</returns>
        IEnumerable<ForwardData> ListReverseForward(DeviceData device);

        /// <summary>
        /// Removes the forward of a local TCP port (<c>host-serial:…:killforward</c>).
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="localPort">The local port.</param>
        void RemoveForward(DeviceData device, int localPort);

        /// <summary>
        /// Runs a shell command on the device and waits until it ends.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="device">The device.</param>
        /// <param name="receiver">Receives the output line by line, or <c>null</c> to drop it.</param>
        void ExecuteRemoteCommand(string command, DeviceData device, IShellOutputReceiver receiver = null);

        /// <summary>
        /// Runs a shell command on the device until it ends or is cancelled.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="device">The device.</param>
        /// <param name="receiver">Receives the output line by line, or <c>null</c> to drop it.</param>
        /// <param name="cancellationToken">Closes the connection, ending the command.</param>
        /// <returns>A task that ends with the command.</returns>
        Task ExecuteRemoteCommandAsync(string command, DeviceData device, IShellOutputReceiver receiver, CancellationToken cancellationToken);

        /// <summary>
        /// Reboots the device (<c>reboot:</c>).
        /// </summary>
        /// <param name="device">The device.</param>
        void Reboot(DeviceData device);

        /// <summary>
        /// Reads the device's log (<c>logcat -B</c>) until cancelled or until the device ends it.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="messageSink">Receives each log entry.</param>
        /// <param name="cancellationToken">Ends the reading.</param>
        /// <param name="logNames">The log buffers to read.</param>
        /// <returns>A task that ends with the reading.</returns>
        Task RunLogServiceAsync(DeviceData device, Action<LogEntry> messageSink, CancellationToken cancellationToken, params LogId[] logNames);
    }

    /// <summary>
    /// The client of an adb server; each call opens its own connection.
    /// </summary>
    public class AdbClient : IAdbClient
    {
        /// <summary>
        /// Opens connections to the adb server.
        /// </summary>
        private readonly Func<EndPoint, AdbSocket> adbSocketFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="AdbClient"/> class.
        /// </summary>
        /// <param name="endPoint">The end point of the adb server.</param>
        /// <param name="adbSocketFactory">Opens connections to the adb server.</param>
        public AdbClient(EndPoint endPoint, Func<EndPoint, AdbSocket> adbSocketFactory)
        {
            this.EndPoint = endPoint ?? throw new ArgumentNullException(nameof(endPoint));
            this.adbSocketFactory = adbSocketFactory ?? throw new ArgumentNullException(nameof(adbSocketFactory));
        }

        /// <inheritdoc/>
        public EndPoint EndPoint { get; }

        /// <inheritdoc/>
        public string Connect(EndPoint endPoint)
        {
            string address = endPoint is DnsEndPoint dns ? $"{dns.Host}:{dns.Port}" : endPoint.ToString();

            using (AdbSocket socket = this.adbSocketFactory(this.EndPoint))
            {
                socket.Request($"host:connect:{address}");
                return socket.ReadString();
            }
        }

        /// <inheritdoc/>
        public List<DeviceData> GetDevices()
        {
            using (AdbSocket socket = this.adbSocketFactory(this.EndPoint))
            {
                socket.Request("host:devices-l");
                return DeviceData.ParseList(socket.ReadString());
            }
        }

        /// <inheritdoc/>
        public int CreateForward(DeviceData device, int localPort, string remoteSocket)
        {
            return this.CreateForward(device, $"tcp:{localPort}", $"localabstract:{remoteSocket}", true);
        }

        /// <inheritdoc/>
        public int CreateForward(DeviceData device, string local, string remote, bool allowRebind)
        {
            using (AdbSocket socket = this.adbSocketFactory(this.EndPoint))
            {
                string rebind = allowRebind ? string.Empty : "norebind:";

                // The first OKAY takes the request, the second tells the forward is set up; only
                // for tcp:0 does the server then send the port it picked.
                socket.Request($"host-serial:{device.Serial}:forward:{rebind}{local};{remote}");
                socket.ReadAdbResponse();

                return local == "tcp:0"
                    ? int.Parse(socket.ReadString(), CultureInfo.InvariantCulture)
                    : ForwardSpec.Parse(local).Port;
            }
        }

        /// <inheritdoc/>
        public void CreateReverseForward(DeviceData device, string remote, string local, bool allowRebind)
        {
            using (AdbSocket socket = this.OpenService(device, $"reverse:forward:{(allowRebind ? string.Empty : "norebind:")}{remote};{local}"))
            {
                // The device's own status follows the server's OKAY for the opened service.
                socket.ReadAdbResponse();
            }
        }

        /// <inheritdoc/>
        public IEnumerable<ForwardData> ListForward(DeviceData device)
        {
            using (AdbSocket socket = this.adbSocketFactory(this.EndPoint))
            {
                socket.Request($"host-serial:{device.Serial}:list-forward");

                // Lines are "serial local remote".
                return ParseForwards(socket.ReadString())
                    .Select(t => new ForwardData { SerialNumber = t[0], LocalSpec = ForwardSpec.Parse(t[1]), Remote = t[2] })
                    .ToList();
            }
        }

        /// <inheritdoc/>
        public IEnumerable<ForwardData> ListReverseForward(DeviceData device)
        {
            using (AdbSocket socket = this.OpenService(device, "reverse:list-forward"))
            {
                socket.ReadAdbResponse();

                // Lines are "transport device-side host-side"; the list is of this device only.
                return ParseForwards(socket.ReadString())
                    .Select(t => new ForwardData { SerialNumber = device.Serial, Remote = t[1], LocalSpec = ForwardSpec.Parse(t[2]) })
                    .ToList();
            }
        }

        /// <inheritdoc/>
        public void RemoveForward(DeviceData device, int localPort)
        {
            using (AdbSocket socket = this.adbSocketFactory(this.EndPoint))
            {
                socket.Request($"host-serial:{device.Serial}:killforward:tcp:{localPort}");
                socket.ReadAdbResponse();
            }
        }

        /// <inheritdoc/>
        public void ExecuteRemoteCommand(string command, DeviceData device, IShellOutputReceiver receiver = null)
        {
            this.ExecuteRemoteCommandAsync(command, device, receiver, CancellationToken.None).GetAwaiter().GetResult();
        }

        /// <inheritdoc/>
        public Task ExecuteRemoteCommandAsync(string command, DeviceData device, IShellOutputReceiver receiver, CancellationToken cancellationToken)
        {
            return this.RunServiceAsync(device, "shell:" + command, cancellationToken, stream =>
            {
                ReadLines(stream, receiver);
                receiver?.Flush();
            });
        }

        /// <inheritdoc/>
        public void Reboot(DeviceData device)
        {
            using (this.OpenService(device, "reboot:"))
            {
            }
        }

        /// <inheritdoc/>
        public Task RunLogServiceAsync(DeviceData device, Action<LogEntry> messageSink, CancellationToken cancellationToken, params LogId[] logNames)
        {
            string buffers = string.Concat(logNames.Select(l => " -b " + l.ToString().ToLowerInvariant()));

            return this.RunServiceAsync(device, "shell:logcat -B" + buffers, cancellationToken, stream =>
            {
                LogEntry entry;

                while ((entry = LogEntry.Read(stream)) != null)
                {
                    messageSink(entry);
                }
            });
        }

        /// <summary>
        /// Splits a forward list into its lines' three fields.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <returns>The fields of each line.</returns>
        private static IEnumerable<string[]> ParseForwards(string list)
        {
            return list.Split('\n')
                .Select(l => l.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                .Where(t => t.Length >= 3);
        }

        /// <summary>
        /// Hands the output of a shell command to the receiver, one line at a time, without the
        /// line ends (<c>\n</c>, or <c>\r\n</c> from a terminal).
        /// </summary>
        /// <param name="stream">The output.</param>
        /// <param name="receiver">The receiver, or <c>null</c>.</param>
        private static void ReadLines(Stream stream, IShellOutputReceiver receiver)
        {
            using (StreamReader reader = new StreamReader(stream, new UTF8Encoding(false), false, 4096, true))
            {
                StringBuilder line = new StringBuilder();
                char[] buffer = new char[4096];
                int read;

                while ((read = reader.Read(buffer, 0, buffer.Length)) > 0)
                {
                    for (int i = 0; i < read; i++)
                    {
                        if (buffer[i] == '\n')
                        {
                            receiver?.AddOutput(line.ToString().TrimEnd('\r'));
                            line.Clear();
                        }
                        else
                        {
                            line.Append(buffer[i]);
                        }
                    }
                }

                if (line.Length > 0)
                {
                    receiver?.AddOutput(line.ToString().TrimEnd('\r'));
                }
            }
        }

        /// <summary>
        /// Opens a service on the device: the transport request, then the service request.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="service">The service, such as <c>shell:ls</c>.</param>
        /// <returns>The connection, now carrying the service.</returns>
        private AdbSocket OpenService(DeviceData device, string service)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            AdbSocket socket = this.adbSocketFactory(this.EndPoint);

            try
            {
                socket.SetDevice(device);
                socket.Request(service);
                return socket;
            }
            catch
            {
                socket.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Opens a service on the device and reads its output on the thread pool until the
        /// device closes the connection; cancelling closes the connection.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="service">The service.</param>
        /// <param name="cancellationToken">Ends the service.</param>
        /// <param name="read">Reads the output.</param>
        /// <returns>A task that ends with the service.</returns>
        private Task RunServiceAsync(DeviceData device, string service, CancellationToken cancellationToken, Action<Stream> read)
        {
            return Task.Run(
                () =>
                {
                    using (AdbSocket socket = this.OpenService(device, service))
                    using (cancellationToken.Register(socket.Dispose))
                    {
                        try
                        {
                            read(socket.Stream);
                        }
                        catch (Exception) when (cancellationToken.IsCancellationRequested)
                        {
                            throw new OperationCanceledException(cancellationToken);
                        }
                    }
                },
                cancellationToken);
        }
    }
}
