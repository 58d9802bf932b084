// Stand-in for the usbmuxd daemon with one iOS device attached: a TCP listener on 127.0.0.1 that
// answers the usbmuxd requests (16-byte header + property list: ListDevices, Listen, Connect,
// ReadPairRecord, ReadBUID) and, after a Connect, serves the device port on the same connection:
// lockdownd on 62078, the services lockdown started on the ports it handed out, and the device
// agent on 8100 once its XCUITest run started through testmanagerd.
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Claunia.PropertyList;

namespace iOSDevice
{
    /// <summary>
    /// The usbmuxd stand-in and its device.
    /// </summary>
    public sealed class DeviceStandIn : IDisposable
    {
        /// <summary>
        /// The port usbmuxd listens on when it is reached over TCP.
        /// </summary>
        public const int DefaultPort = 27015;

        /// <summary>
        /// The lockdown port of the device.
        /// </summary>
        public const int LockdownPort = 62078;

        private const int PlistMessage = 8;

        private readonly TcpListener listener;
        private readonly CancellationTokenSource stop = new CancellationTokenSource();
        private readonly ConcurrentDictionary<int, string> services = new ConcurrentDictionary<int, string>();
        private readonly List<Stream> listeners = new List<Stream>();
        private int nextServicePort = 49152;

        private DeviceStandIn(IPEndPoint endPoint)
        {
            this.listener = new TcpListener(endPoint);
            this.listener.Start();
            this.EndPoint = (IPEndPoint)this.listener.LocalEndpoint;
            this.services[LockdownPort] = "com.apple.mobile.lockdown";
            _ = this.AcceptLoop();
        }

        /// <summary>
        /// Gets the endpoint usbmuxd listens on.
        /// </summary>
        public IPEndPoint EndPoint { get; }

        /// <summary>
        /// Gets the state of the device.
        /// </summary>
        public DeviceState State { get; } = new DeviceState();

        /// <summary>
        /// Gets the device agent; it answers on <see cref="DeviceAgent.Port"/> once <see cref="StartDeviceAgent"/> ran.
        /// </summary>
        public DeviceAgent Agent { get; } = new DeviceAgent();

        /// <summary>
        /// Gets the apps running on the device, by process id.
        /// </summary>
        internal ConcurrentDictionary<int, InstalledApp> Processes { get; } = new ConcurrentDictionary<int, InstalledApp>();

        /// <summary>
        /// Gets the test runners, by the XCTest session identifier they were launched with.
        /// </summary>
        internal ConcurrentDictionary<string, TestRunner> TestRunners { get; } = new ConcurrentDictionary<string, TestRunner>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Gets the in-app test server; it answers on <see cref="TestServer.Port"/> once <see cref="StartTestServer"/> ran.
        /// </summary>
        public TestServer TestServer { get; } = new TestServer();

        /// <summary>
        /// Gets the system BUID of the host.
        /// </summary>
        public string SystemBuid { get; } = "0D1E2F30-4152-6374-8596-A7B8C9DAEBFC";

        /// <summary>
        /// Gets the host ID of the pairing record.
        /// </summary>
        public string HostId { get; } = "8A7B6C5D-4E3F-2A1B-0C9D-8E7F6A5B4C3D";

        /// <summary>
        /// Starts the stand-in on <paramref name="endPoint"/> (port 0 picks a free port).
        /// </summary>
        public static DeviceStandIn Start(IPEndPoint endPoint)
        {
            return new DeviceStandIn(endPoint);
        }

        /// <summary>
        /// Hands out a port for a service lockdown starts.
        /// </summary>
        public int StartService(string name)
        {
            int port = Interlocked.Increment(ref this.nextServicePort);
            this.services[port] = name;
            return port;
        }

        /// <summary>
        /// Opens the device agent's port, as the agent's XCUITest run does when it starts (testmanagerd
        /// starts it once the IDE started the test plan).
        /// </summary>
        internal void StartDeviceAgent()
        {
            this.services[DeviceAgent.Port] = "device agent";
        }

        /// <summary>
        /// Opens the in-app test server's port, as the app under test does when it starts.
        /// </summary>
        public void StartTestServer()
        {
            this.services[TestServer.Port] = "in-app test server";
        }

        /// <summary>
        /// Detaches the device and attaches it again, as a restart does.
        /// </summary>
        public async Task Reattach()
        {
            this.Notify(new NSDictionary { { "MessageType", "Detached" }, { "DeviceID", this.State.DeviceId } });
            await Task.Delay(500).ConfigureAwait(false);
            this.Notify(this.AttachedMessage());
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            this.stop.Cancel();
            this.listener.Stop();
        }

        /// <summary>
        /// Reads a usbmuxd message: the header values and the property list.
        /// </summary>
        internal static async Task<(uint Tag, NSDictionary Plist)> ReadMuxerMessage(Stream stream, CancellationToken cancellationToken)
        {
            byte[] header = await ReadExactly(stream, 16, cancellationToken).ConfigureAwait(false);
            if (header == null)
            {
                return (0, null);
            }

            int length = BinaryPrimitives.ReadInt32LittleEndian(header);
            byte[] payload = await ReadExactly(stream, length - 16, cancellationToken).ConfigureAwait(false);
            return (BinaryPrimitives.ReadUInt32LittleEndian(header.AsSpan(12)), payload == null ? null : (NSDictionary)PropertyListParser.Parse(payload));
        }

        /// <summary>
        /// Writes a usbmuxd message with an XML property list.
        /// </summary>
        internal static void WriteMuxerMessage(Stream stream, uint tag, NSDictionary plist)
        {
            byte[] payload = Encoding.UTF8.GetBytes(plist.ToXmlPropertyList());
            byte[] packet = new byte[payload.Length + 16];
            BinaryPrimitives.WriteInt32LittleEndian(packet, packet.Length);
            BinaryPrimitives.WriteInt32LittleEndian(packet.AsSpan(4), 1);
            BinaryPrimitives.WriteInt32LittleEndian(packet.AsSpan(8), PlistMessage);
            BinaryPrimitives.WriteUInt32LittleEndian(packet.AsSpan(12), tag);
            payload.CopyTo(packet, 16);

            lock (stream)
            {
                stream.Write(packet, 0, packet.Length);
                stream.Flush();
            }
        }

        /// <summary>
        /// Reads a service message: a 4-byte big-endian length and a property list, XML or binary.
        /// </summary>
        internal static async Task<NSObject> ReadPlist(Stream stream, CancellationToken cancellationToken)
        {
            byte[] length = await ReadExactly(stream, 4, cancellationToken).ConfigureAwait(false);
            if (length == null)
            {
                return null;
            }

            byte[] payload = await ReadExactly(stream, BinaryPrimitives.ReadInt32BigEndian(length), cancellationToken).ConfigureAwait(false);
            return payload == null ? null : PropertyListParser.Parse(payload);
        }

        /// <summary>
        /// Writes a service message with an XML, or binary, property list.
        /// </summary>
        internal static void WritePlist(Stream stream, NSObject plist, bool binary = false)
        {
            byte[] payload = binary ? BinaryPropertyListWriter.WriteToArray(plist) : Encoding.UTF8.GetBytes(plist.ToXmlPropertyList());
            byte[] packet = new byte[payload.Length + 4];
            BinaryPrimitives.WriteInt32BigEndian(packet, payload.Length);
            payload.CopyTo(packet, 4);
            stream.Write(packet, 0, packet.Length);
            stream.Flush();
        }

        /// <summary>
        /// Reads exactly <paramref name="count"/> bytes; <see langword="null"/> when the stream ends first.
        /// </summary>
        internal static async Task<byte[]> ReadExactly(Stream stream, int count, CancellationToken cancellationToken)
        {
            byte[] buffer = new byte[count];
            int offset = 0;
            while (offset < count)
            {
                int read = await stream.ReadAsync(buffer, offset, count - offset, cancellationToken).ConfigureAwait(false);
                if (read == 0)
                {
                    return null;
                }

                offset += read;
            }

            return buffer;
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
                catch (Exception)
                {
                    return;
                }

                _ = Task.Run(() => this.Serve(client));
            }
        }

        private async Task Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    while (true)
                    {
                        (uint tag, NSDictionary request) = await ReadMuxerMessage(stream, this.stop.Token).ConfigureAwait(false);
                        if (request == null)
                        {
                            return;
                        }

                        switch (request.ObjectForKey("MessageType")?.ToString())
                        {
                            case "ListDevices":
                                WriteMuxerMessage(stream, tag, new NSDictionary { { "DeviceList", new NSArray(this.AttachedMessage()) } });
                                break;

                            case "Listen":
                                WriteMuxerMessage(stream, tag, Result(0));
                                lock (this.listeners)
                                {
                                    this.listeners.Add(stream);
                                }

                                WriteMuxerMessage(stream, 0, this.AttachedMessage());
                                await Task.Delay(Timeout.Infinite, this.stop.Token).ConfigureAwait(false);
                                return;

                            case "ReadBUID":
                                WriteMuxerMessage(stream, tag, new NSDictionary { { "BUID", this.SystemBuid } });
                                break;

                            case "ReadPairRecord":
                                if (request.ObjectForKey("PairRecordID")?.ToString() != this.State.Udid)
                                {
                                    WriteMuxerMessage(stream, tag, Result(2));
                                    break;
                                }

                                var record = new NSDictionary { { "HostID", this.HostId }, { "SystemBUID", this.SystemBuid }, { "WiFiMACAddress", this.State.Values["WiFiAddress"] } };
                                WriteMuxerMessage(stream, tag, new NSDictionary { { "PairRecordData", new NSData(Encoding.UTF8.GetBytes(record.ToXmlPropertyList())) } });
                                break;

                            case "Connect":
                                int deviceId = ((NSNumber)request["DeviceID"]).ToInt();
                                int port = ((NSNumber)request["PortNumber"]).ToInt();
                                port = ((port & 0xFF) << 8) | ((port >> 8) & 0xFF);

                                if (deviceId != this.State.DeviceId || !this.services.TryGetValue(port, out string service))
                                {
                                    WriteMuxerMessage(stream, tag, Result(deviceId != this.State.DeviceId ? 2 : 3));
                                    break;
                                }

                                WriteMuxerMessage(stream, tag, Result(0));
                                await Services.Serve(this, service, stream, this.stop.Token).ConfigureAwait(false);
                                return;

                            default:
                                WriteMuxerMessage(stream, tag, Result(1));
                                break;
                        }
                    }
                }
                catch (Exception ex) when (ex is IOException || ex is OperationCanceledException || ex is ObjectDisposedException)
                {
                }
                finally
                {
                    lock (this.listeners)
                    {
                        this.listeners.Remove(stream);
                    }
                }
            }
        }

        private void Notify(NSDictionary message)
        {
            lock (this.listeners)
            {
                foreach (var stream in this.listeners)
                {
                    try
                    {
                        WriteMuxerMessage(stream, 0, message);
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }

        private NSDictionary AttachedMessage()
        {
            return new NSDictionary
            {
                { "MessageType", "Attached" },
                { "DeviceID", this.State.DeviceId },
                {
                    "Properties", new NSDictionary
                    {
                        { "ConnectionSpeed", 480000000 },
                        { "ConnectionType", "USB" },
                        { "DeviceID", this.State.DeviceId },
                        { "LocationID", 336592896 },
                        { "ProductID", 4776 },
                        { "SerialNumber", this.State.Udid },
                        { "UDID", this.State.Udid },
                        { "USBSerialNumber", this.State.Udid },
                    }
                },
            };
        }

        private static NSDictionary Result(int number)
        {
            return new NSDictionary { { "MessageType", "Result" }, { "Number", number } };
        }
    }
}
