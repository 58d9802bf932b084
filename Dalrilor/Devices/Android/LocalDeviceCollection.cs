using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Dalrilor.Common;
using Dalrilor.Common.Android;
using Dalrilor.Primitives;
using Dalrilor.Runtime;
using SharpAdbClient;
using AdbDeviceState = SharpAdbClient.DeviceState;
using DeviceState = Dalrilor.Primitives.DeviceState;

namespace Dalrilor.Devices.Android
{
    /// <summary>
    /// Represents a collection of Android devices attached to the current computer.
    /// Updates itself when new devices are attached and existing devices are removed.
    /// </summary>
    internal sealed class LocalDeviceCollection : ObservableDeviceCollection
    {
        /// <summary>
        /// The number of milliseconds between subsequent refreshes of the device state.
        /// </summary>
        private const int RefreshDeviceInterval = 500;

        /// <summary>
        /// The object used as a lock when refreshing the device state.
        /// </summary>
        private readonly object refreshDeviceStateLock = new object();

        /// <summary>
        /// The object used as a lock when refreshing the device list.
        /// </summary>
        private readonly object refreshDevicesLock = new object();

        /// <summary>
        /// The <see cref="IAndroidDebugBridgeClient"/> that is connected to the adb shell.
        /// </summary>
        private IAndroidDebugBridgeClient adb;

        /// <summary>
        /// An <see cref="AutoResetEvent"/> that is fired when we receive information
        /// about a new device.
        /// </summary>
        private AutoResetEvent deviceEventReceived;

        /// <summary>
        /// The number of milliseconds to wait until a new device event has been received.
        /// </summary>
        private int waitOnDeviceEventTimeout = 5000;

        /// <summary>
        /// A <see cref="Timer"/> that periodically refreshes the state of devices.
        /// </summary>
        private Timer refreshDeviceStateTimer;

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalDeviceCollection"/> class.
        /// </summary>
        /// <param name="provider">The <see cref="LocalDeviceProvider"/> that provides information about devices connected to this computer.</param>
        /// <param name="adb">The <see cref="IAndroidDebugBridgeClient"/> that is connected to the adb shell.</param>
        public LocalDeviceCollection(LocalDeviceProvider provider, IAndroidDebugBridgeClient adb)
            : base(provider)
        {
            this.adb = adb;
            this.adb.Register();
            adb.DeviceConnected += HandleDeviceEvent;
            adb.DeviceDisconnected += HandleDeviceEvent;
            adb.DeviceChanged += this.DeviceStateChanged;

            this.deviceEventReceived = new AutoResetEvent(initialState: false);
            // The timer first fires after 500 ms and then every 500 ms. Each tick only advances
            // devices that are in the Booting state.
            this.refreshDeviceStateTimer = new Timer(this.RefreshDeviceState, state: null, dueTime: RefreshDeviceInterval, period: RefreshDeviceInterval);
        }

        /// <summary>
        /// Gets the <see cref="LocalDeviceProvider"/> that manages this <see cref="IDeviceCollection"/>.
        /// </summary>
        public LocalDeviceProvider ProviderTyped
        {
            get
            {
                this.EnsureNotDisposed();
                return (LocalDeviceProvider)this.Provider;
            }
        }

        public IEnumerable<IDevice> PrimaryAndSecondaryDevices
        {
            get
            {
                this.EnsureNotDisposed();

                // The collection itself is the device list, so it is enumerated live and not as a
                // snapshot.
                return this;
            }
        }

        /// <summary>
        /// Initializes this <see cref="IDeviceCollection"/>.
        /// </summary>
        public override void Initialize()
        {
            this.EnsureNotDisposed();

            this.Refresh();
        }

        /// <summary>
        /// Connects to an Android device or emulator over TCP/IP.
        /// </summary>
        /// <param name="address">
        /// The IP address and TCP port at which the device is
        /// listening.
        /// </param>
        public void ConnectTo(IPEndPoint address)
        {
            this.EnsureNotDisposed();

            this.adb.ConnectTo(address);
            // This waits up to waitOnDeviceEventTimeout (5000 ms) for adb to report a connect,
            // then refreshes either way. Because the event is an AutoResetEvent, a Set left over
            // from an earlier device event lets this return at once.
            this.deviceEventReceived.WaitOne(this.waitOnDeviceEventTimeout);
            this.Refresh();
        }

        /// <summary>
        /// Connects to an Android device or emulator over TCP/IP.
        /// </summary>
        /// <param name="address">
        /// The DNS and TCP port to connect to.
        /// </param>
        public void ConnectTo(DnsEndPoint address)
        {
            this.EnsureNotDisposed();

            this.adb.ConnectTo(address);

            this.Refresh();
        }

        internal static DeviceConfiguration GetDeviceConfiguration(DeviceData newDevice, Dictionary<string, string> properties)
        {
            if (newDevice == null)
            {
                throw new ArgumentNullException(nameof(newDevice));
            }

            // Properties cannot be relied on from an offline device, so this refuses instead of
            // returning a partial configuration.
            if (newDevice.State == AdbDeviceState.Offline)
            {
                throw new InvalidOperationException();
            }

            // The indexer throws KeyNotFoundException when the primary ABI property is absent. The
            // release fallback below behaves the same way.
            string abi = properties["ro.product.cpu.abi"];
            string abi2 = null;
            string[] abilist = null;

            abi2 = properties.GetValueOrNull("ro.product.cpu.abi2");

            if (properties.ContainsKey("ro.product.cpu.abilist"))
            {
                // Entries are comma separated, and empty entries are dropped. For example,
                // "arm64-v8a,,armeabi-v7a" gives two entries.
                abilist = properties["ro.product.cpu.abilist"].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            }

            // Parse the ABI into CPU types
            CpuType cpuType = AbiParser.ExpandProcessorAbi(CpuTypeParser.ParseAbi(abi));

            // If abi2 is OK, add it to the result
            if (!string.IsNullOrEmpty(abi2))
            {
                // CPU types are flags, so each ABI adds to the set instead of replacing it.
                cpuType |= AbiParser.ExpandProcessorAbi(CpuTypeParser.ParseAbi(abi2));
            }

            Version androidVersion;

            // Add each entry in the abi list, if an ABI list was set.
            if (abilist != null)
            {
                foreach (string abEntry in abilist)
                {
                    cpuType |= AbiParser.ExpandProcessorAbi(CpuTypeParser.ParseAbi(abEntry));
                }
            }

            // The API level is tried first, then the vendor API level, then the release string.
            // For example, a sdk value of "30" uses API level 30, while a non-numeric sdk value
            // falls through to the vendor property.
            if (properties.ContainsKey("ro.build.version.sdk") && int.TryParse(properties["ro.build.version.sdk"], out int sdk))
            {
                androidVersion = AndroidVersions.FromApiLevel(sdk);
            }
            else if (properties.ContainsKey("ro.vendor.build.version.sdk") && int.TryParse(properties["ro.vendor.build.version.sdk"], out int vendorSdk))
            {
                androidVersion = AndroidVersions.FromApiLevel(vendorSdk);
            }
            else
            {
                androidVersion = AndroidVersions.GetVersion(properties["ro.build.version.release"]);
            }

            return new DeviceConfiguration()
            {
                CpuType = cpuType,
                OperatingSystem = MobileOperatingSystem.Android,
                OperatingSystemVersion = androidVersion,
            };
        }

        /// <summary>
        /// Suspends the current thread until the device state has been refreshed.
        /// </summary>
        internal void Refresh()
        {
            this.EnsureNotDisposed();

            LocalDeviceProviderEventSource.Instance.RefreshingDeviceList();

            try
            {
                IEnumerable<DeviceData> devices = adb.GetDevices();

                LocalDeviceProviderEventSource.Instance.FoundDevices(devices.Count());

                lock (this.refreshDevicesLock)
                {
                    // Determine which devices are new and which devices have been removed
                    DeviceData[] newDevices = devices
                        .Where(newDevice => !PrimaryAndSecondaryDevices.Any(d => (d.State == DeviceState.Online || d.State == DeviceState.Unknown)
                            && d.SerialNumber == newDevice.Serial)).ToArray();
                    // Online, Busy, Unknown, Booting and Offline entries are removed when adb
                    // stops listing them.
                    IDevice[] devicesToRemove = PrimaryAndSecondaryDevices.Where(oldDevice =>
                        (oldDevice.State == DeviceState.Online || oldDevice.State == DeviceState.Busy || oldDevice.State == DeviceState.Unknown
                            || oldDevice.State == DeviceState.Booting || oldDevice.State == DeviceState.Offline)
                        && !devices.Any(d => d.Serial == oldDevice.SerialNumber)).ToArray();

                    LocalDeviceProviderEventSource.Instance.FoundNewAndOldDevices(newDevices.Count(), devicesToRemove.Count());

                    foreach (DeviceData newDevice in newDevices)
                    {
                        try
                        {
                            LocalDeviceProviderEventSource.Instance.GettingDeviceProperties(newDevice.Serial);
                            Dictionary<string, string> properties = null;
                            // Properties are read only from Online devices. Other adb states get
                            // an empty dictionary, so GetDeviceState gives Offline or Unknown from
                            // the adb state, and any other state becomes Booting because no boot
                            // property is set.
                            if (newDevice.State == AdbDeviceState.Online)
                            {
                                properties = newDevice.GetProperties(adb.Client);
                            }
                            else
                            {
                                properties = new Dictionary<string, string>();
                            }

                            LocalDeviceProviderEventSource.Instance.GettingDeviceState(newDevice.Serial);
                            DeviceState state = this.GetDeviceState(newDevice, properties);

                            Device device = new Device()
                            {
                                ProviderId = this.Provider.Id,
                                UniqueId = newDevice.Serial,
                                SerialNumber = newDevice.Serial,
                                Name = newDevice.Name != null ? newDevice.Name : newDevice.Serial,
                                State = state,
                                Type = DeviceType.Mobile,
                            };

                            // Only Online devices get display and configuration data here. Booting,
                            // Offline and Unknown devices get an empty Android configuration
                            // instead.
                            if (state == DeviceState.Online)
                            {
                                LocalDeviceProviderEventSource.Instance.GettingOnlineProperties(newDevice.Serial);
                                this.PopulateOnlineProperties(device, newDevice, adb.Client, properties);
                            }
                            else
                            {
                                device.Configuration = new DeviceConfiguration()
                                {
                                    CpuType = CpuType.None,
                                    OperatingSystem = MobileOperatingSystem.Android,
                                    OperatingSystemVersion = null
                                };
                            }

                            LocalDeviceProviderEventSource.Instance.AddingDevice(newDevice.Serial);
                            AddToSelfOrSecondary(device);
                        }
                        catch (Exception ex)
                        {
                            // A device that fails is logged and skipped. The remaining new devices
                            // are still added, and the removals below still run.
                            LocalDeviceProviderEventSource.Instance.AddDeviceFailed(newDevice, ex);
                        }
                    }

                    foreach (IDevice device in devicesToRemove)
                    {
                        RemoveFromSelfOrSecondary(device);
                    }
                }
            }
            catch (Exception ex)
            {
                // Refresh never throws once the dispose check passes. Failures are only logged, so
                // Initialize and ConnectTo return normally even when adb is unreachable.
                LocalDeviceProviderEventSource.Instance.RefreshDeviceFailed(ex.Message);
            }
        }

        /// <summary>
        /// Disposes this <see cref="LocalDeviceCollection"/>.
        /// </summary>
        /// <param name="disposing">A value indicating whether the object is being disposed.</param>
        protected override void Dispose(bool disposing)
        {
            // This waits for any running RefreshDeviceState tick to release the lock before the
            // timer is disposed. Ticks that are already queued then see the null timer and return.
            lock (this.refreshDeviceStateLock)
            {
                if (this.refreshDeviceStateTimer != null)
                {
                    this.refreshDeviceStateTimer.Dispose();
                    this.refreshDeviceStateTimer = null;
                }
            }

            // Stop listening for device events
            adb.DeviceChanged -= DeviceStateChanged;
            adb.DeviceConnected -= HandleDeviceEvent;
            adb.DeviceDisconnected -= HandleDeviceEvent;

            base.Dispose(disposing);

            // Remove the reference to the ADB client, and unregister it after our base Dispose has been called
            // and we no longer need the reference.
            if (adb != null)
            {
                adb.Unregister();
                this.adb = null;
            }
        }

        /// <summary>
        /// Occurs when a device state has changed.
        /// </summary>
        /// <param name="sender">
        /// The object that raised the event.
        /// </param>
        /// <param name="e">
        /// An <see cref="DeviceEventArgs"/> that contains the event data.
        /// </param>
        private void DeviceStateChanged(object sender, DeviceEventArgs e)
        {
            DeviceData adbDevice = e.Device;

            if (adbDevice == null)
            {
                return;
            }

            // Find the existing device
            Device device = (Device)this.PrimaryAndSecondaryDevices.Where(d => d.SerialNumber == adbDevice.Serial)
                .ToArray()
                .SingleOrDefault();

            if (device == null)
            {
                return;
            }

            if (adbDevice.State == AdbDeviceState.Online)
            {
                // Properties are repopulated only on a transition from Offline or Unknown to
                // Online. Booting devices are left to the state timer, and Online devices are left
                // unchanged.
                if (device.State == DeviceState.Offline || device.State == DeviceState.Unknown)
                {
                    this.PopulateOnlineProperties(device, adbDevice, adb.Client, adbDevice.GetProperties(adb.Client));
                    device.State = DeviceState.Online;
                }
            }

            // Unauthorized and unknown adb states both map to Unknown. An adb Offline report
            // leaves the stored state as it is.
            if (adbDevice.State == AdbDeviceState.Unauthorized || adbDevice.State == AdbDeviceState.Unknown)
            {
                device.State = DeviceState.Unknown;
            }
        }

        private void PopulateOnlineProperties(Device device, DeviceData adbDevice, IAdbClient client, Dictionary<string, string> properties)
        {
            // IMPORTANT: These properties can only be retreived if the device is online.
            // If we attempt to get these properties on a device that is not yet online,
            // it will not raise an exception but the client will hang.
            Display display = adbDevice.GetDisplayInformation(client);
            device.Resolution = display.InitialSize;
            device.DeviceRotation = display.Rotation;
            device.Configuration = GetDeviceConfiguration(adbDevice, properties);
            device.Manufacturer = properties.GetValueOrNull("ro.product.manufacturer");
            device.Model = properties.GetValueOrNull("ro.product.model");
            // This replaces the Name set at creation (adb name or serial) with the model property.
            device.Name = properties.GetValueOrNull("ro.product.model");
        }

        /// <summary>
        /// Updates the state of a device, using the output of the <c>getprop</c> command.
        /// </summary>
        /// <param name="timerState">
        /// This parameter is not used.
        /// </param>
        private void RefreshDeviceState(object timerState)
        {
            LocalDeviceProviderEventSource.Instance.RefreshingDeviceState();

            if (this.refreshDeviceStateTimer == null)
            {
                // The timer has been disposed.
                return;
            }

            // Prevent multiple threads from updating devices at the same time
            if (Monitor.TryEnter(this.refreshDeviceStateLock))
            {
                try
                {
                    var bootingDevices = this.PrimaryAndSecondaryDevices.Where(device => device.State == DeviceState.Booting).ToArray();

                    LocalDeviceProviderEventSource.Instance.ProcessingBootingDevices(bootingDevices.Count());

                    if (bootingDevices.Length > 0)
                    {
                        var devices = adb.GetDevices();

                        foreach (Device bootingDevice in bootingDevices)
                        {
                            var newDevice = devices
                                .Where(d => d.Serial == bootingDevice.SerialNumber)
                                .SingleOrDefault();

                            if (newDevice != null)
                            {
                                var properties = newDevice.GetProperties(adb.Client);
                                DeviceState state = this.GetDeviceState(newDevice, properties);
                                // An Offline reading does not overwrite Booting, so the device is
                                // checked again on the next tick. Unknown and Online readings are
                                // stored.
                                if (state != DeviceState.Offline)
                                {
                                    bootingDevice.State = state;
                                }

                                if (state == DeviceState.Online)
                                {
                                    // The configuration is refreshed only once the device reports
                                    // Online, because properties read earlier may be incomplete.
                                    this.PopulateOnlineProperties(bootingDevice, newDevice, adb.Client, properties);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LocalDeviceProviderEventSource.Instance.RefreshDeviceStateError(ex.ToString());
                }
                finally
                {
                    Monitor.Exit(this.refreshDeviceStateLock);
                }
            }
        }

        /// <summary>
        /// Determines the state of a device, using the output of the <c>getprop</c> command.
        /// </summary>
        /// <param name="device">
        /// The connected Android device.
        /// </param>
        /// <param name="properties">
        /// The properties returned by the device.
        /// </param>
        private DeviceState GetDeviceState(DeviceData device, Dictionary<string, string> properties)
        {
            // This locks on the DeviceData instance, so calls for the same device object cannot
            // run this check concurrently.
            lock (device)
            {
                if (device.State == AdbDeviceState.Offline)
                {
                    return DeviceState.Offline;
                }

                if (device.State == AdbDeviceState.Unauthorized || device.State == AdbDeviceState.Unknown)
                {
                    return DeviceState.Unknown;
                }

                // Boot counts as complete when either boot flag is "1". The boot animation check
                // below can still report Booting after that.
                if (!this.IsPropertySet(properties, "sys.boot_completed") && !this.IsPropertySet(properties, "dev.bootcomplete"))
                {
                    return DeviceState.Booting;
                }

                if (this.IsPropertySet(properties, "init.svc.bootanim"))
                {
                    return DeviceState.Booting;
                }

                return DeviceState.Online;
            }
        }

        /// <summary>
        /// Determines whether the specified boolean property is set to 1.
        /// </summary>
        /// <param name="property">
        /// The property that is to be evaluated.
        /// </param>
        /// <returns>
        /// A value indicating whether the specified property is enabled.
        /// </returns>
        private bool IsPropertySet(Dictionary<string, string> properties, string property)
        {
            if (properties == null)
            {
                throw new ArgumentOutOfRangeException(nameof(properties));
            }

            if (property == null)
            {
                throw new ArgumentOutOfRangeException(nameof(property));
            }

            // Only the exact value "1" counts as set. A missing key, "0" or "true" all count as
            // unset.
            return properties.ContainsKey(property)
                    && string.Equals(properties[property], "1", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Signals to the device watcher that a new device or emulator event has been
        /// received.
        /// </summary>
        /// <param name="sender">
        /// The object that sent this event.
        /// </param>
        /// <param name="e">
        /// The event data.
        /// </param>
        private void HandleDeviceEvent(object sender, DeviceEventArgs e)
        {
            // The signal is set before refreshing so a thread waiting in ConnectTo can continue.
            // refreshDevicesLock serializes the two Refresh calls.
            this.deviceEventReceived.Set();

            this.Refresh();
        }

        private void AddToSelfOrSecondary(IDevice device)
        {
            // Keeps serial numbers unique. DeviceStateChanged relies on this, because its
            // SingleOrDefault throws when two entries share a serial.
            if (this.Any(d => d.SerialNumber == device.SerialNumber))
            {
                return;
            }

            this.Add(device);
        }

        private void RemoveFromSelfOrSecondary(IDevice device)
        {
            this.Remove(device);
        }
    }
}
