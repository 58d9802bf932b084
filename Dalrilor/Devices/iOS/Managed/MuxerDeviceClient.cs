using Claunia.PropertyList;
using Microsoft.Extensions.Logging;
using Dalrilor.Devices.iOS.Managed.MuxerMessages;
using Dalrilor.Devices.iOS.Webkit;
using Dalrilor.Primitives;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dalrilor.iOS.Instruments.Properties;

namespace Dalrilor.Devices.iOS.Managed
{
    /// <summary>
    /// Client to the iOS multiplexing daemon (<c>usbmuxd</c>).
    /// </summary>
    public class MuxerDeviceClient : IMuxerDeviceClient, IDisposable
    {
        /// <summary>
        /// The default TCP port number for communication between client and muxer.
        /// </summary>
        public const int DefaultMuxerPort = 27015;

        /// <summary>
        /// The default hostname for communication between client and muxer.
        /// </summary>
        public const string DefaultMuxerHost = "127.0.0.1";

        /// <summary>
        /// Only used on non-Windows hosts that are not WSL; under WSL the daemon is reached over
        /// TCP instead.
        /// </summary>
        private const string MuxerSocket = "/var/run/usbmuxd";

        /// <summary>
        /// Lazy so /proc is read at most once per process, and only on the first Connect call.
        /// </summary>
        private static readonly Lazy<bool> IsWindowsSubsystemForLinux = new Lazy<bool>(GetIsWindowsSubsystemForLinux);

        private readonly Func<Stream> connectionFactory;
        private readonly SslFactory sslFactory;
        private readonly ILogger<MuxerDeviceClient> logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="MuxerDeviceClient"/> class.
        /// </summary>
        /// <param name="forceTcp">
        /// If <see langword="true"/> always use TCP instead of unix sockets.
        /// </param>
        /// <param name="muxerHost">
        /// The host name of the <c>usbmuxd</c> host.
        /// </param>
        /// <param name="muxerPort">
        /// The port number on which the <c>usbmuxd</c> process is listening.
        /// </param>
        /// <param name="logger">
        /// The logger to use for logging.
        /// </param>
        public MuxerDeviceClient(bool forceTcp, string muxerHost, int muxerPort, ILogger<MuxerDeviceClient> logger)
            : this(() => Connect(forceTcp, muxerHost, muxerPort), logger, null)
        {
            // Set only by this constructor, so ForceTcp stays null when another constructor built
            // the client; the nullable bool tells "not given" apart from false.
            this.ForceTcp = forceTcp;
            this.MuxerHost = muxerHost;
            this.MuxerPort = muxerPort;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MuxerDeviceClient"/> class.
        /// </summary>
        /// <param name="logger">
        /// The logger to use for logging.
        /// </param>
        public MuxerDeviceClient(ILogger<MuxerDeviceClient> logger)
            : this(() => Connect(false, DefaultMuxerHost, DefaultMuxerPort), logger, null)
        {
        }

        /// <summary>
        /// Settable so tests can swap in a fake lockdown connection; defaults to the real
        /// LockdownClient.Connect.
        /// </summary>
        internal Func<IMuxerDeviceClient, IMuxerDevice, CancellationToken, Task<LockdownClient>> LockdownFactory { get; set; } = LockdownClient.Connect;

        /// <summary>
        /// Initializes a new instance of the <see cref="MuxerDeviceClient"/> class.
        /// </summary>
        /// <param name="connectionFactory">
        /// Creates the underlying data stream to the iOS muxer device. Used for testing.
        /// </param>
        /// <param name="logger">
        /// The logger to use for logging.
        /// </param>
        /// <param name="sslFactory">
        /// An instance of the <see cref="SslFactory"/> class that can create in instance
        /// of the .NET <see cref="SslStream"/> class. Used for testing.
        /// </param>
        public MuxerDeviceClient(Func<Stream> connectionFactory, ILogger<MuxerDeviceClient> logger, SslFactory sslFactory = null)
        {
            if (connectionFactory == null)
            {
                throw new ArgumentNullException(nameof(connectionFactory));
            }

            // Without an injected factory, a default SslFactory is used.
            this.sslFactory = sslFactory ?? new SslFactory();
            this.connectionFactory = connectionFactory;
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="MuxerDeviceClient"/>
        /// should use unit sockets or TCP to communicate with the iOS muxer daemon.
        /// </summary>
        internal bool? ForceTcp { get; private set; }

        internal string MuxerHost { get; private set; }

        internal int MuxerPort { get; private set; }

        /// <summary>
        /// Connects a new socket to the iOS muxer daemon (<c>usbmuxd</c>). On Windows, the daemon listens as a
        /// TCP port (default: 27015). On other platforms, the daemon listens on a unix socket (default
        /// <c>/var/run/usbmuxd</c>).
        /// </summary>
        /// <param name="forceTcp">
        /// Always connect via a TCP connection, even on macOS and Linux.
        /// </param>
        /// <param name="muxerHost">
        /// The host name of the muxer daemon. Only used for TCP connections.
        /// </param>
        /// <param name="muxerPort">
        /// The port on which the muxer daemon is listening. Only used for TCP connections.
        /// </param>
        /// <returns>
        /// An open <see cref="Stream"/> to the muxer daemon.
        /// </returns>
        public static Stream Connect(bool forceTcp, string muxerHost, int muxerPort = DefaultMuxerPort)
        {
            // Kept outside the try so the socket made in either branch can be wrapped into the
            // returned stream.
            Socket socket = null;

            try
            {
                // If we're on Windows, use TCP, otherwise use unix sockets.
                if (forceTcp || RuntimeInformation.IsOSPlatform(OSPlatform.Windows) || IsWindowsSubsystemForLinux.Value)
                {
                    // Windows, WSL and forceTcp all reach the daemon over TCP at
                    // muxerHost:muxerPort.
                    socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
                    socket.Connect(muxerHost, muxerPort);
                }
                else
                {
                    // A missing socket file means no daemon is running; null is returned instead
                    // of an exception so callers such as ListDevices can treat it as "no devices".
                    if (!File.Exists(MuxerSocket))
                    {
                        return null;
                    }

                    socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.IP);
                    var endpoint = new UnixDomainSocketEndPoint(MuxerSocket);
                    socket.Connect(endpoint);
                }
            }
            catch (SocketException ex)
            {
                // Only SocketException is wrapped; the message names muxerHost even for the
                // unix-socket path.
                throw new MuxerException(string.Format(CultureInfo.CurrentCulture, Resources.MuxerConnectionFailed, muxerHost), ex);
            }

            // ownsSocket is true, so disposing the stream also closes the socket.
            return new NetworkStream(socket, ownsSocket: true);
        }

        /// <summary>
        /// The caller's port is in host order; it is byte-swapped here because the muxer expects
        /// network order, e.g. 62078 (0xF27E) is sent as 0x7EF2.
        /// </summary>
        public Task<Stream> Connect(IMuxerDevice device, int port, CancellationToken cancellationToken)
        {
            // Need to reverse the byte order
            ushort portNumber = (ushort)((port >> 8 & 0xff) | ((port & 0xff) << 8));
            // A raw port connection never negotiates TLS, so EnableServiceSSL is false.
            var service = new ServiceDescriptor
            {
                Port = portNumber,
                EnableServiceSSL = false,
            };

            return this.Connect(device, service, cancellationToken);
        }

        /// <summary>
        /// Connects to a port on a device, without throwing an exception.
        /// </summary>
        /// <param name="device">
        /// The iOS device to connect to.
        /// </param>
        /// <param name="port">
        /// The port number to which to connect, in big endian format.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> the can be used to cancel the running task.
        /// </param>
        /// <returns></returns>
        public Task<(MuxerError result, Stream connectionSocket)> TryConnect(IMuxerDevice device, int port, CancellationToken cancellationToken)
        {
            // Need to reverse the byte order
            ushort portNumber = (ushort)((port >> 8 & 0xff) | ((port & 0xff) << 8));
            // Same byte swap as Connect; a failure is returned as a MuxerError and not thrown.
            var service = new ServiceDescriptor
            {
                Port = portNumber,
                EnableServiceSSL = false,
            };

            return TryConnect(device, service, cancellationToken);
        }

        /// <summary>
        /// Connects to a port on a device.
        /// </summary>
        /// <param name="device">
        /// The iOS device to connect to.
        /// </param>
        /// <param name="service">
        /// The service to connect to. Its port number is in big endian format.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> the can be used to cancel the running task.
        /// </param>
        /// <returns></returns>
        public virtual async Task<Stream> Connect(IMuxerDevice device, ServiceDescriptor service, CancellationToken cancellationToken)
        {
            (MuxerError result, Stream stream) = await this.TryConnect(device, service, cancellationToken).ConfigureAwait(false);

            // Turns the non-throwing TryConnect result into an exception carrying the muxer error
            // code.
            if (result != MuxerError.Success)
            {
                throw new MuxerException($"The device returned an invalid response number when connecting. Expected Success but got {result}", result);
            }

            return stream;
        }

        /// <summary>
        /// Each device connection uses its own muxer stream; after a successful Connect reply the
        /// muxer forwards that stream to the device port.
        /// </summary>
        public virtual async Task<(MuxerError result, Stream connectionSocket)> TryConnect(IMuxerDevice device, ServiceDescriptor service, CancellationToken cancellationToken)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            // Throws MuxerException if the daemon is not reachable, unlike ListDevices, which
            // returns an empty list.
            var stream = this.ConnectToMuxer();

            var connectMessage = new ConnectMessage
            {
                DeviceID = device.DeviceID,
                PortNumber = service.Port,
                MessageType = MuxerMessageType.Connect,
            };

            await stream.WriteMuxerMessageAsync(connectMessage, PListFormat.Xml, cancellationToken).ConfigureAwait(false);

            var resultMessage = await stream.ReadMuxerMessageAsync<ResultMessage>(cancellationToken).ConfigureAwait(false);

            if (resultMessage.Number != MuxerError.Success)
            {
                // On failure the stream is disposed here and null is returned, so the caller owns
                // a stream only on Success.
                stream.Dispose();

                return (resultMessage.Number, null);
            }

            return (resultMessage.Number, stream);
        }

        public Task<Stream> Connect(IMuxerDevice device, string serviceName, CancellationToken cancellationToken)
        {
            return this.Connect(device, serviceName, false, cancellationToken);
        }

        /// <summary>
        /// Opens a TCP connection to a port on an iOS device.
        /// </summary>
        /// <param name="device">
        /// The iOS device to connect to.
        /// </param>
        /// <param name="serviceName">
        /// The name of the service to connect to.
        /// </param>
        /// <param name="enableSsl">
        /// <see langword="true"/> to enable SSL, or false otherwise.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> the can be used to cancel the running task.
        /// </param>
        /// <returns>
        /// A <see cref="Stream"/> that can be used to send and received data from the muxer.
        /// </returns>
        public async Task<Stream> Connect(IMuxerDevice device, string serviceName, bool enableSsl, CancellationToken cancellationToken)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            // An empty name is rejected too, but with ArgumentNullException.
            if (string.IsNullOrEmpty(serviceName))
            {
                throw new ArgumentNullException(nameof(serviceName));
            }

            ServiceDescriptor service;
            PairingRecord pairingRecord;

            // The lockdown connection is disposed before the service connection is opened, so the
            // two never overlap.
            using (var lockdown = await this.LockdownFactory(this, device, cancellationToken).ConfigureAwait(false))
            {
                await lockdown.StartSession(cancellationToken).ConfigureAwait(false);
                service = await lockdown.StartService(serviceName, cancellationToken).ConfigureAwait(false);
                // The session is stopped before dispose; the pairing record is still read after
                // StopSession.
                await lockdown.StopSession(cancellationToken).ConfigureAwait(false);

                pairingRecord = lockdown.PairingRecord;
            }

            // The port is returned in little endian format; but we need
            // it in big endian format to connect over USB.
            var data = BitConverter.GetBytes(service.Port);
            // Swaps the byte order of the lockdown-reported port to network order, e.g. 0x1234
            // becomes 0x3412; this assumes the host is little endian.
            Array.Reverse(data);
            service.Port = BitConverter.ToUInt16(data, 0);

            var connection = await this.Connect(device, service, cancellationToken).ConfigureAwait(false);

            // If the service requires TLS, the handshake is done even when the caller did not ask
            // for SSL; without SSL, roots are trusted and the SSL wrapper is then disposed.
            if (service.EnableServiceSSL)
            {
                var sslConnection = await this.sslFactory.EnableSsl(connection, pairingRecord, trustAllRoots: !enableSsl, cancellationToken).ConfigureAwait(false);

                if (enableSsl)
                {
                    return sslConnection;
                }
                else
                {
                    // Only the SSL wrapper is disposed here and the plain connection is returned;
                    // this relies on the wrapper not owning the inner stream.
                    sslConnection.Dispose();
                }
            }

            return connection;
        }

        /// <summary>
        /// Reads the BUID from the muxer.
        /// </summary>
        /// <returns>
        /// The BUID that was read from the muxer.
        /// </returns>
        public async Task<string> ReadBuid(IMuxerDevice device, CancellationToken cancellationToken)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            // A fresh muxer connection per request; the muxer answers one request per stream here.
            using (var stream = this.ConnectToMuxer())
            {
                var message = new RequestMessage
                {
                    MessageType = MuxerMessageType.ReadBUID,
                };

                await stream.WriteMuxerMessageAsync(message, PListFormat.Xml, cancellationToken).ConfigureAwait(false);

                var response = await stream.ReadMuxerMessageAsync<BuidMessage>(cancellationToken).ConfigureAwait(false);
                return response.BUID;
            }
        }

        /// <summary>
        /// Reads the pairing record for a device.
        /// </summary>
        /// <param name="device">
        /// The iOS device for which to read the pairing record.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> the can be used to cancel the running task.
        /// </param>
        /// <returns>
        /// A <see cref="PairingRecord"/> which contains the pairing record of the device.
        /// </returns>
        public async Task<PairingRecord> ReadPairRecordData(IMuxerDevice device, CancellationToken cancellationToken)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            using (var stream = this.ConnectToMuxer())
            {
                var message = new ReadPairRecordMessage
                {
                    MessageType = MuxerMessageType.ReadPairRecord,
                    PairRecordID = device.Udid,
                };

                await stream.WriteMuxerMessageAsync(message, PListFormat.Xml, cancellationToken).ConfigureAwait(false);

                var response = await stream.ReadMuxerMessageAsync<PairRecordDataMessage>(cancellationToken).ConfigureAwait(false);

                // A failed lookup throws and carries the muxer error code.
                if (response.Number != MuxerError.Success)
                {
                    throw new MuxerException($"An error occurred while reading the pairing record for device {device.Udid}: {response.Number}.", response.Number);
                }

                return PairingRecord.ReadFromData(response.PairRecordData);
            }
        }

        /// <summary>
        /// Gets the <see cref="MuxerDevice"/> with a specific UDID.
        /// </summary>
        /// <param name="udid">
        /// A string which represents the unique identifier of the iOS device to fetch.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> the can be used to cancel the running task.
        /// </param>
        /// <returns></returns>
        /// <exception cref="DeviceNotFoundException">
        /// A device with the specified UDID was not found.
        /// </exception>
        /// <exception cref="IOException">
        /// An I/O error occurred while connecting to the muxer or communication with the muxer.
        /// </exception>
        public async Task<MuxerDevice> GetDevice(string udid, CancellationToken cancellationToken)
        {
            // The match is case-insensitive, and matching is a lazy query, so each Count, First
            // and Single below runs it again and lists devices again.
            var matching = (await this.ListDevices(cancellationToken).ConfigureAwait(false))
                .Where(d => string.Equals(d.Udid, udid, StringComparison.OrdinalIgnoreCase));

            // If only one device was found, return that device - Windows and Dalrilor Agent deliver different device
            // id's, so we cannot use the device id to select the correct device.
            if (matching.Count() == 0)
            {
                // No match at all is reported as DeviceNotFoundException.
                throw new DeviceNotFoundException("iOS", udid);
            }

            if (matching.Count() == 1)
            {
                // A single match is returned whatever its connection type.
                return matching.First();
            }

            // If multiple devices were found, return the device connected over USB (primarily used by Dalrilor
            // Agent iPhones show up both via USB and via Dalrilor Agent)
            return matching.Single(d => d.ConnectionType == ConnectionType.USB);
        }

        /// <summary>
        /// Gets a list of devices that are currently attached to the system.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> the can be used to cancel the running task.
        /// </param>
        /// <returns>
        /// A collection of <see cref="MuxerDevice"/> obejcts that represent the devices.
        /// </returns>
        public virtual async Task<Collection<MuxerDevice>> ListDevices(CancellationToken cancellationToken)
        {
            var devices = new Collection<MuxerDevice>();

            // A null stream here means the daemon socket file is missing, so the list is empty and
            // no error is raised.
            var stream = this.TryConnectToMuxer();

            if (stream == null)
            {
                return devices;
            }

            using (stream)
            {
                var message = new RequestMessage
                {
                    MessageType = MuxerMessageType.ListDevices,
                };

                await stream.WriteMuxerMessageAsync(message, PListFormat.Xml, cancellationToken).ConfigureAwait(false);

                var response = await stream.ReadMuxerMessageAsync<DeviceListMessage>(cancellationToken).ConfigureAwait(false);

                foreach (var device in response.DeviceList)
                {
                    // Enum.Parse throws for a connection type string that ConnectionType does not
                    // name.
                    var connectionType = (ConnectionType)Enum.Parse(typeof(ConnectionType), device.Properties.ConnectionType, ignoreCase: true);

                    // usbmuxd sends serial numbers in XXXXXXXXYYYYYYYYYYYYYYYY format;
                    // modern iOS devices send it as XXXXXXXX-YYYYYYYYYYYYYYYY
                    var muxerDevice = new MuxerDevice
                    {
                        ConnectionType = connectionType,
                        DeviceID = device.Properties.DeviceID,
                        Udid = PatchUdid(device.Properties.SerialNumber),
                        IPAddress = connectionType == ConnectionType.Network ? device.Properties.IPAddress : null,
                    };

                    devices.Add(muxerDevice);
                }
            }

            return devices;
        }

        /// <summary>
        /// Listens for device attach or detach events.
        /// </summary>
        /// <param name="onAttached">
        /// A <see cref="Func{T, TResult}"/> that is called when a device is connected.
        /// </param>
        /// <param name="onDetached">
        /// A <see cref="Func{T, TResult}"/> that is called when a device is disconnected.
        /// </param>
        /// <param name="onPaired">
        /// A <see cref="Func{T, TResult}"/> that is called when a device is paired.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> the can be used to cancel the running task.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the operation. When the task has been completed
        /// successfully, it returns <see langword="true"/> if the operation was completed
        /// successfully and <see langword="false"/> if the operation was cancelled by
        /// one of the event handlers.
        /// </returns>
        /// <exception cref="MuxerException">
        /// The muxer replied with a failure code or an error occurred while communicating
        /// with the muxer.
        /// </exception>
        public virtual async Task<bool> Listen(
            Func<AttachedMessage, MuxerListenAction> onAttached,
            Func<DetachedMessage, MuxerListenAction> onDetached,
            Func<PairedMessage, MuxerListenAction> onPaired,
            CancellationToken cancellationToken)
        {
            // The stream is disposed whether the listen loop ends by a handler, by the stream
            // closing or by an exception.
            using (var stream = this.ConnectToMuxer())
            {
                return await this.Listen(stream, onAttached, onDetached, onPaired, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Listens for device attach or detach events.
        /// </summary>
        /// <param name="stream">
        /// A <see cref="Stream"/> to the muxer.
        /// </param>
        /// <param name="onAttached">
        /// A <see cref="Func{T, TResult}"/> that is called when a device is connected.
        /// </param>
        /// <param name="onDetached">
        /// A <see cref="Func{T, TResult}"/> that is called when a device is disconnected.
        /// </param>
        /// <param name="onPaired">
        /// A <see cref="Func{T, TResult}"/> that is called when a device is paired.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> the can be used to cancel the running task.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the operation. When the task has been completed
        /// successfully, it returns <see langword="true"/> if the operation was completed
        /// successfully and <see langword="false"/> if the operation was cancelled by
        /// one of the event handlers.
        /// </returns>
        /// <exception cref="MuxerException">
        /// The muxer replied with a failure code or an error occurred while communicating
        /// with the muxer.
        /// </exception>
        public async Task<bool> Listen(
            Stream stream,
            Func<AttachedMessage, MuxerListenAction> onAttached,
            Func<DetachedMessage, MuxerListenAction> onDetached,
            Func<PairedMessage, MuxerListenAction> onPaired,
            CancellationToken cancellationToken)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            try
            {
                // The Listen request is sent in binary plist, unlike the XML requests elsewhere.
                var message = new ListenMessage
                {
                    ConnType = 1,
                    MessageType = MuxerMessageType.Listen,
                    kLibUSBMuxVersion = 3,
                };

                await stream.WriteMuxerMessageAsync(message, PListFormat.Binary, cancellationToken).ConfigureAwait(false);

                MuxerMessage rawResponse = null;
                rawResponse = await stream.ReadMuxerMessageAsync(cancellationToken).ConfigureAwait(false);

                // A null read means the stream ended; false tells the caller the listen was
                // interrupted rather than stopped.
                if (rawResponse == null)
                {
                    logger.LogWarning("The server unexpectedly close the connection when sending the Listen command.");
                    return false;
                }

                var response = rawResponse.AsPoco();

                // Check the response to the listen command. If it's not 'OK', cancel.
                if (!(response is ResultMessage listenResult))
                {
                    // Any reply other than a Result to the Listen request is treated as a protocol
                    // error.
                    throw new InvalidOperationException();
                }

                if (listenResult.Number != MuxerError.Success)
                {
                    throw new MuxerException($"An error occurred while listening for device notifications.", listenResult.Number);
                }

                // Runs until a handler returns StopListening, the stream ends or an exception is
                // thrown; cancellation comes through the read.
                while (true)
                {
                    rawResponse = await stream.ReadMuxerMessageAsync(cancellationToken).ConfigureAwait(false);

                    if (rawResponse == null)
                    {
                        break;
                    }

                    response = rawResponse.AsPoco();

                    // A null handler ignores that kind of event.
                    switch (response)
                    {
                        case AttachedMessage attached:
                            if (onAttached != null && onAttached(attached) == MuxerListenAction.StopListening)
                            {
                                return true;
                            }

                            break;

                        case DetachedMessage detached:
                            if (onDetached != null && onDetached(detached) == MuxerListenAction.StopListening)
                            {
                                return true;
                            }

                            break;

                        case PairedMessage paired:
                            if (onPaired != null && onPaired(paired) == MuxerListenAction.StopListening)
                            {
                                return true;
                            }

                            break;

                        default:
                            // An unknown message type aborts the listen.
                            throw new InvalidDataException();
                    }
                }

                if (rawResponse == null)
                {
                    logger.LogWarning("The server unexpectedly close the connection when listening for device notifications.");
                }

                // Always false here, since the loop only breaks when rawResponse is null.
                return rawResponse != null;
            }
            catch (IOException ex) when (ex.InnerException is SocketException && ((SocketException)ex.InnerException).SocketErrorCode == SocketError.ConnectionReset)
            {
                // A connection reset from the daemon counts as an interruption, not an error, so
                // WaitForReboot can reconnect.
                return false;
            }
            catch (IOException ex) when (ex.InnerException is SocketException)
            {
                SocketException socketException = (SocketException)ex.InnerException;

                logger.LogWarning(ex, $"Got an unexpected SocketException with error code {socketException.SocketErrorCode}");
                // Any other socket error is logged and rethrown as is.
                throw;
            }
        }

        /// <summary>
        /// Waits for an iOS device to reboot.
        /// </summary>
        /// <param name="device">
        /// The iOS device for which to wait.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> the can be used to cancel the running task.
        /// </param>
        /// <returns>
        /// A <see cref="MuxerDevice"/> that represents the state of the iOS device
        /// after it has rebooted.
        /// </returns>
        public async Task<IMuxerDevice> WaitForReboot(IMuxerDevice device, CancellationToken cancellationToken)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            this.logger.LogInformation($"Waiting for device {device.Udid} to reboot");

            // Attach events are ignored until this device's detach has been seen, so the device
            // being attached before the reboot does not end the wait.
            bool didDisconnect = false;

            var waitTask = this.Listen(
                message =>
                {
                    if (didDisconnect)
                    {
                        // Matches on either UDID or SerialNumber because the device Udid may be
                        // either form.
                        if (string.Equals(message.Properties.UDID, device.Udid, StringComparison.OrdinalIgnoreCase) ||
                         string.Equals(message.Properties.SerialNumber, device.Udid, StringComparison.OrdinalIgnoreCase))
                        {
                            this.logger.LogInformation($"Device {message.Properties.UDID} connected.");
                            return MuxerListenAction.StopListening;
                        }
                    }

                    return MuxerListenAction.ContinueListening;
                },
                message =>
                {
                    // Detach events carry only DeviceID, so the device is matched by DeviceID and
                    // not by UDID.
                    if (message.DeviceID == device.DeviceID)
                    {
                        didDisconnect = true;
                        this.logger.LogInformation($"Device {device.Udid} disconnected");
                        return MuxerListenAction.ContinueListening;
                    }

                    return MuxerListenAction.ContinueListening;
                },
                null,
                cancellationToken);

            // False means the muxer connection dropped; the wait then starts over with a new
            // listen.
            while (!await waitTask.ConfigureAwait(false))
            {
                this.logger.LogInformation("The connection with the muxer has been interrupted.");

                // Wait for a connection with the muxer to be restored.
                await this.WaitForMuxer(cancellationToken).ConfigureAwait(false);
                this.logger.LogInformation("The connection with the muxer has been restored");

                // After a reconnect, any attach of the device ends the wait without needing a
                // detach first, since the detach may have happened while disconnected.
                waitTask = this.Listen(
                    message =>
                    {
                        if (string.Equals(message.Properties.UDID, device.Udid, StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(message.Properties.SerialNumber, device.Udid, StringComparison.OrdinalIgnoreCase))
                        {
                            this.logger.LogInformation($"Device {message.Properties.UDID} connected.");
                            return MuxerListenAction.StopListening;
                        }

                        return MuxerListenAction.ContinueListening;
                    },
                    null,
                    null,
                    cancellationToken);
            }

            // The device is looked up again because its DeviceID may have changed across the
            // reboot.
            return await this.GetDevice(device.Udid, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Waits for the iOS mux daemon service to become available.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> the can be used to cancel the running task.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> that runs until the iOS mux daemon service
        /// is started; or the <paramref name="cancellationToken"/> signals a cancellation.
        /// </returns>
        public virtual async Task WaitForMuxer(CancellationToken cancellationToken)
        {
            // Only Linux polls for the daemon; on other platforms this returns at once.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                return;
            }

            while (!IsUsbmuxdRunning() && !cancellationToken.IsCancellationRequested)
            {
                // Polls every 100 ms; cancellation throws from Task.Delay.
                await Task.Delay(TimeSpan.FromMilliseconds(100), cancellationToken).ConfigureAwait(false);
            }
        }

        /// <inheritdoc/>
        public virtual void Dispose()
        {
        }

        /// <summary>
        /// Only 24-character values get a dash, e.g. 8+16 characters become
        /// "XXXXXXXX-YYYYYYYYYYYYYYYY"; null and other lengths are returned unchanged.
        /// </summary>
        internal static string PatchUdid(string udid)
        {
            // If the udid is of the format XXXXXXXXYYYYYYYYYYYYYYYY, change
            // it to XXXXXXXX-YYYYYYYYYYYYYYYY
            if (udid == null || udid.Length != 24)
            {
                return udid;
            }

            return udid.Substring(0, 8) + "-" + udid.Substring(8);
        }

        private static bool IsUsbmuxdRunning()
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                return false;
            }

            if (!File.Exists(MuxerSocket))
            {
                return false;
            }

            try
            {
                // Only a trial connect; the socket is closed at once and a refused connect means
                // the daemon is not running.
                using (var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.IP))
                {
                    UnixDomainSocketEndPoint endpoint = new UnixDomainSocketEndPoint(MuxerSocket);
                    socket.Connect(endpoint);
                }
            }
            catch (SocketException)
            {
                return false;
            }

            return true;
        }

        private static bool GetIsWindowsSubsystemForLinux()
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                return false;
            }

            if (!File.Exists("/proc/sys/kernel/osrelease"))
            {
                // We are running on linux but WSL kernel is not available.
                return false;
            }

            string releaseInfo = File.ReadAllText("/proc/sys/kernel/osrelease");
            // WSL kernels report "microsoft" in the kernel release string, which is used here as
            // the WSL marker.
            return releaseInfo.Contains("microsoft", StringComparison.OrdinalIgnoreCase);
        }

        private Stream TryConnectToMuxer()
        {
            return this.connectionFactory();
        }

        /// <summary>
        /// Same connection as TryConnectToMuxer, but a null stream becomes a MuxerException.
        /// </summary>
        private Stream ConnectToMuxer()
        {
            return TryConnectToMuxer() ?? throw new MuxerException("Could not connect to the iOS Muxer Daemon. Make sure the Apple Mobile Device Service (Windows) or usbmuxd daemon (macOS, Linux) is running.");
        }
    }
}
