// Stands in for the SharpAdbClient library (not served by NuGet): watching the adb server's
// device list (host:track-devices) and raising an event for each change.

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace SharpAdbClient
{
    /// <summary>
    /// The data of a device event.
    /// </summary>
    public class DeviceDataEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceDataEventArgs"/> class.
        /// </summary>
        /// <param name="device">The device.</param>
        public DeviceDataEventArgs(DeviceData device)
        {
            this.Device = device;
        }

        /// <summary>
        /// Gets the device.
        /// </summary>
        public DeviceData Device { get; }
    }

    /// <summary>
    /// Watches the device list of an adb server over one kept-open connection.
    /// </summary>
    public class DeviceMonitor : IDisposable
    {
        /// <summary>
        /// The connection to the adb server.
        /// </summary>
        private readonly AdbSocket socket;

        /// <summary>
        /// The devices of the last list, by serial number.
        /// </summary>
        private Dictionary<string, DeviceData> devices = new Dictionary<string, DeviceData>();

        /// <summary>
        /// The task that reads the lists after the first.
        /// </summary>
        private Task monitorTask;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceMonitor"/> class.
        /// </summary>
        /// <param name="socket">A new connection to the adb server; disposed with the monitor.</param>
        public DeviceMonitor(AdbSocket socket)
        {
            this.socket = socket ?? throw new ArgumentNullException(nameof(socket));
        }

        /// <summary>
        /// Occurs when a device appears.
        /// </summary>
        public event EventHandler<DeviceDataEventArgs> DeviceConnected;

        /// <summary>
        /// Occurs when a device goes away.
        /// </summary>
        public event EventHandler<DeviceDataEventArgs> DeviceDisconnected;

        /// <summary>
        /// Occurs when the state of a device changes.
        /// </summary>
        public event EventHandler<DeviceDataEventArgs> DeviceChanged;

        /// <summary>
        /// Starts watching: the first list is read (and its devices raised as connected) before
        /// this returns; later lists are read in the background until <see cref="Dispose"/>.
        /// </summary>
        public void Start()
        {
            if (this.monitorTask != null)
            {
                return;
            }

            this.socket.Request("host:track-devices");
            this.Update(this.socket.ReadString());

            this.monitorTask = Task.Factory.StartNew(this.Monitor, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Stops watching and closes the connection.
        /// </summary>
        public void Dispose()
        {
            this.socket.Dispose();
            this.monitorTask?.Wait(TimeSpan.FromSeconds(5));
        }

        /// <summary>
        /// Reads the lists the server sends on each change until the connection closes.
        /// </summary>
        private void Monitor()
        {
            while (true)
            {
                string list;

                try
                {
                    list = this.socket.ReadString();
                }
                catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
                {
                    // The monitor was disposed or the server went away.
                    return;
                }

                try
                {
                    this.Update(list);
                }
                catch (Exception ex)
                {
                    // A failing handler must not end the watching of later changes.
                    Trace.TraceError($"A device event handler failed: {ex}");
                }
            }
        }

        /// <summary>
        /// Compares a new list with the last and raises the events.
        /// </summary>
        /// <param name="list">The list: <c>serial\tstate</c> lines.</param>
        private void Update(string list)
        {
            Dictionary<string, DeviceData> current = DeviceData.ParseList(list).ToDictionary(d => d.Serial);

            foreach (DeviceData device in this.devices.Values.Where(d => !current.ContainsKey(d.Serial)))
            {
                this.DeviceDisconnected?.Invoke(this, new DeviceDataEventArgs(device));
            }

            foreach (DeviceData device in current.Values)
            {
                if (!this.devices.TryGetValue(device.Serial, out DeviceData old))
                {
                    this.DeviceConnected?.Invoke(this, new DeviceDataEventArgs(device));
                }
                else if (old.State != device.State)
                {
                    this.DeviceChanged?.Invoke(this, new DeviceDataEventArgs(device));
                }
            }

            this.devices = current;
        }
    }
}
