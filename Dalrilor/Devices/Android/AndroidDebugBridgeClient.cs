/*
 * Wraps an ADB client so callers can list devices, connect to network devices, and be notified
 * when devices connect, disconnect or change. Every public operation first calls EnsureAdbRunning.
 * Unless ClientOnly is set, that call asks the shared AdbServer to start the server from the
 * configured path, and it raises AdbRestarted whenever the server was not already running.
 * Register opens one DeviceMonitor socket, routes its three device events through the protected
 * On* methods to this class's own events, and starts it. Unregister and Dispose release that
 * monitor so a later Register can build a new one.
 */
using Dalrilor.Common;
using SharpAdbClient;
using SharpAdbClient.Logs;
using System;
using System.Collections.Generic;
using System.Net;

namespace Dalrilor.Devices.Android
{
    internal class AndroidDebugBridgeClient : IAndroidDebugBridgeClient, IDisposable
    {
        /// <summary>
        /// Supplies the adb executable path used when EnsureAdbRunning starts the server.
        /// </summary>
        private readonly ISettings settings;

        private DeviceMonitor monitor;

        /// <summary>
        /// Builds an AdbClient for the given endpoint with the shared socket factory, then chains
        /// to the IAdbClient constructor.
        /// </summary>
        public AndroidDebugBridgeClient(EndPoint adbEndPoint, ISettings settings)
            : this(new AdbClient(adbEndPoint, Factories.AdbSocketFactory), settings)
        {
        }

        /// <summary>
        /// The default sync factory opens a new AdbSocket to the client's endpoint on every call,
        /// so each ISyncService it returns runs over its own connection.
        /// </summary>
        public AndroidDebugBridgeClient(IAdbClient client, ISettings settings)
            : this(client, (DeviceData device) => new SyncService(new AdbSocket(client.EndPoint), device), settings)
        {
        }

        public AndroidDebugBridgeClient(IAdbClient client, Func<DeviceData, ISyncService> syncServiceFactory, ISettings settings)
        {
            this.Client = client;
            this.SyncServiceFactory = syncServiceFactory;
            this.settings = settings;
        }

        public event EventHandler AdbRestarted;

        public event EventHandler<DeviceEventArgs> DeviceConnected;

        public event EventHandler<DeviceEventArgs> DeviceDisconnected;

        public event EventHandler<DeviceEventArgs> DeviceChanged;

        public IAdbClient Client { get; private set; }

        /// <summary>
        /// When true, EnsureAdbRunning skips starting the server and assumes an external server is
        /// already listening.
        /// </summary>
        public bool ClientOnly { get; set; }

        public Func<DeviceData, ISyncService> SyncServiceFactory { get; private set; }

        public void Register()
        {
            this.EnsureAdbRunning();

            // The guard makes repeated Register calls do nothing after the first success, although
            // the server check above still runs each time.
            if (this.monitor == null)
            {
                LocalDeviceProviderEventSource.Instance.ConnectingToDeviceMonitor($"{this.Client.EndPoint.GetHost()}:{this.Client.EndPoint.GetPort()}");

                try
                {
                    this.monitor = new DeviceMonitor(new AdbSocket(this.Client.EndPoint));
                }
                catch (Exception ex)
                {
                    LocalDeviceProviderEventSource.Instance.ConnectingToDeviceMonitorFailed(ex.Message);
                    // Rethrows after logging and leaves monitor null, so a later Register call
                    // tries again.
                    throw;
                }

                LocalDeviceProviderEventSource.Instance.ConnectedToDeviceMonitor();

                // Handlers are attached before Start so events raised once the monitor runs reach
                // this class's listeners.
                this.monitor.DeviceConnected += this.HandleDeviceConnected;
                this.monitor.DeviceDisconnected += this.HandleDeviceDisconnected;
                this.monitor.DeviceChanged += this.HandleDeviceChanged;

                this.monitor.Start();

                LocalDeviceProviderEventSource.Instance.RegisteredAndroidDebugBridgeClient();
            }
        }

        public void Unregister()
        {
            if (this.monitor != null)
            {
                // Clearing the field after disposal lets a later Register create a fresh monitor.
                this.monitor.Dispose();
                this.monitor = null;
            }
        }

        /// <summary>
        /// Both ConnectTo overloads make sure the server is up before asking it to connect to a
        /// network device.
        /// </summary>
        public void ConnectTo(IPEndPoint address)
        {
            this.EnsureAdbRunning();
            this.Client.Connect(address);
        }

        public void ConnectTo(DnsEndPoint address)
        {
            this.EnsureAdbRunning();
            this.Client.Connect(address);
        }

        public IEnumerable<DeviceData> GetDevices()
        {
            this.EnsureAdbRunning();
            return this.Client.GetDevices();
        }

        public void Dispose()
        {
            this.Unregister();
        }

        protected void EnsureAdbRunning()
        {
            if (this.ClientOnly)
            {
                // If we don't automatically start and stop the ADB server, just assume it's running
                return;
            }

            // Any result other than AlreadyRunning counts as a restart, so listeners are also told
            // about the first start.
            StartServerResult result = AdbServer.Instance.StartServer(this.settings.AndroidAdbPath, true);

            if (result != StartServerResult.AlreadyRunning)
            {
                this.OnAdbRestarted();
            }
        }

        protected void OnAdbRestarted()
        {
            // With no subscribers, nothing is raised.
            this.AdbRestarted?.Invoke(this, EventArgs.Empty);
        }

        protected void OnDeviceConnected(DeviceData device)
        {
            this.DeviceConnected?.Invoke(this, new DeviceEventArgs(device));
        }

        protected void OnDeviceDisconnected(DeviceData device)
        {
            this.DeviceDisconnected?.Invoke(this, new DeviceEventArgs(device));
        }

        protected void OnDeviceChanged(DeviceData device)
        {
            this.DeviceChanged?.Invoke(this, new DeviceEventArgs(device));
        }

        /// <summary>
        /// Each handler converts the monitor's DeviceDataEventArgs into this class's
        /// DeviceEventArgs carrying the same DeviceData.
        /// </summary>
        private void HandleDeviceDisconnected(object sender, DeviceDataEventArgs e)
        {
            this.OnDeviceDisconnected(e.Device);
        }

        private void HandleDeviceChanged(object sender, DeviceDataEventArgs e)
        {
            this.OnDeviceChanged(e.Device);
        }

        private void HandleDeviceConnected(object sender, DeviceDataEventArgs e)
        {
            this.OnDeviceConnected(e.Device);
        }
    }
}
