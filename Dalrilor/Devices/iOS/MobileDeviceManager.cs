/*
 * Tracks attached iOS devices through an ILibiMobileDevice instance. The constructor points the
 * library at a usbmuxd endpoint and subscribes DeviceCallback to attach and detach events, which
 * are raised again as DeviceAdded and DeviceRemoved. Get opens one device by id with up to five
 * tries, while List opens each device the library reports and skips those that vanish or throw a
 * LockdownException. A static counter guarded by a lock caps live instances at 512, and Dispose
 * unsubscribes and decrements the counter once. If the native library is absent, construction
 * stops early and List returns an empty collection.
 */
using iMobileDevice;
using iMobileDevice.iDevice;
using iMobileDevice.Lockdown;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Dalrilor.Primitives;

namespace Dalrilor.Devices.iOS
{
    public class MobileDeviceManager : IMobileDeviceManager, IDisposable
    {
        public const int DefaultPort = 27015;

        private const int MaximumConcurrentMobileDeviceManagers = 512;
        private static int runningDeviceManagers = 0;
        private static readonly object RunningDeviceManagersLock = new object();
        private readonly iDeviceEventCallBack deviceCallback;
        private readonly ILibiMobileDevice api;

        private bool disposed;

        public MobileDeviceManager(ILibiMobileDevice deviceApi, string usbMuxdHost = "127.0.0.1", bool clientOnly = false)
        {
            if (deviceApi == null)
            {
                throw new ArgumentNullException(nameof(deviceApi));
            }

            // Example: once 512 managers are counted, the 513th construction throws here, before
            // the counter is incremented.
            if (runningDeviceManagers >= MaximumConcurrentMobileDeviceManagers)
            {
                throw new InvalidOperationException($"Cannot create a new instance of the {nameof(MobileDeviceManager)} class, because {runningDeviceManagers} instances are already running.");
            }

            // The counter is raised before the library check, so even a manager built without the
            // native library holds a slot until it is disposed.
            lock (RunningDeviceManagersLock)
            {
                runningDeviceManagers++;
            }

            this.api = deviceApi;

            // Without the native library, setting the host and client mode and subscribing to
            // events are all skipped, so MuxerHost stays null and ClientOnly stays false.
            if (!deviceApi.LibraryFound)
            {
                return;
            }

            this.MuxerHost = usbMuxdHost;
            this.ClientOnly = clientOnly;
            // In client-only mode the library is switched to TCP sockets before any endpoint is
            // set below.
            if (this.ClientOnly)
            {
                this.api.iDevice.idevice_set_socket_type(SocketType.SOCKET_TYPE_TCP).ThrowOnError();
            }

            // A non-null host is set as the TCP endpoint on port 27015; a null host skips this
            // call.
            if (MuxerHost != null)
            {
                this.api.iDevice.idevice_set_tcp_endpoint(this.MuxerHost, (ushort)DefaultPort).ThrowOnError();
            }

            // Subscribe to receive notifications when an iOS device is attached or removed.
            this.deviceCallback = new iDeviceEventCallBack(this.DeviceCallback);
            // The delegate is held in a field so that it stays referenced for as long as native
            // code may call it.
            this.api.iDevice.idevice_event_subscribe(this.deviceCallback, IntPtr.Zero).ThrowOnError();
        }

        public event EventHandler<DeviceEventArgs> DeviceAdded;

        public event EventHandler<DeviceEventArgs> DeviceRemoved;

        public bool ClientOnly { get; private set; }

        public string MuxerHost { get; private set; }

        public ILibiMobileDevice Api
        {
            get
            {
                return this.api;
            }
        }

        public IMobileDevice Get(string id)
        {
            this.EnsureNotDisposed();

            int retry = 0;
            iDeviceHandle handle = null;
            iDeviceError result = iDeviceError.NoDevice;
            // Only NoDevice causes a retry, for at most five calls in all; any other result ends
            // the loop at once. Example: NoDevice, NoDevice, then Success exits after three calls
            // with Success.
            while (retry < 5 && (result = this.api.iDevice.idevice_new(out handle, id)) == iDeviceError.NoDevice)
            {
                retry++;
            }

            // Five NoDevice results, any other error, or a null or invalid handle are all reported
            // as the device not being found.
            if (result != iDeviceError.Success || handle == null || handle.IsInvalid)
            {
                throw new DeviceNotFoundException("iOS", id);
            }

            return new MobileDevice(this.Api, handle);
        }

        public DisposableReadOnlyCollection<IMobileDevice> List()
        {
            this.EnsureNotDisposed();

            int count = 0;
            ReadOnlyCollection<string> devices;

            var mobileDevices = new List<IMobileDevice>();

            // When the native library is missing, an empty collection is returned without calling
            // into it.
            if (!this.api.LibraryFound)
            {
                return new DisposableReadOnlyCollection<IMobileDevice>(mobileDevices);
            }

            iDeviceError result = this.api.iDevice.idevice_get_device_list(out devices, ref count);

            // Linux may throw NoDevice, while Windows does not.
            // Make sure we handle both cases correctly.
            if (result == iDeviceError.NoDevice)
            {
                return new DisposableReadOnlyCollection<IMobileDevice>(mobileDevices);
            }

            // Any error other than NoDevice from the listing call is thrown here.
            result.ThrowOnError();

            foreach (string udid in devices)
            {
                iDeviceHandle handle;
                result = this.api.iDevice.idevice_new(out handle, udid);
                if (result == iDeviceError.NoDevice)
                {
                    // This is pretty odd, idevice_get_device_list returns a list with devices
                    // but idevice_new does not. Log this, and move on.
                    MobileDeviceEventSource.Instance.ListDeviceMissing(udid);
                    continue;
                }

                // An error other than NoDevice while opening one listed device aborts the whole
                // listing.
                result.ThrowOnError();

                try
                {
                    mobileDevices.Add(new MobileDevice(this.api, handle));
                }
                catch (LockdownException e)
                {
                    // Ignore devices that are not yet paired or approved for development
                    MobileDeviceEventSource.Instance.ListDeviceLockdownException(udid, e.ErrorCode);
                }
            }

            return new DisposableReadOnlyCollection<IMobileDevice>(mobileDevices);
        }

        public void Dispose()
        {
            if (!this.disposed)
            {
                // The disposed flag makes any later Dispose call a no-op, so the instance counter
                // drops by exactly one per manager.
                this.api.iDevice.idevice_event_unsubscribe();

                this.disposed = true;

                lock (RunningDeviceManagersLock)
                {
                    runningDeviceManagers--;
                }
            }
        }

        /// <summary>
        /// Turns a native device event into DeviceRemoved or DeviceAdded, reading the udid from
        /// native UTF-8 memory before it dispatches. Event types other than remove, add and paired
        /// are ignored.
        /// </summary>
        protected void DeviceCallback(ref iDeviceEvent deviceEvent, IntPtr userData)
        {
            string udid = Utf8Marshal.PtrToStringUtf8(deviceEvent.udid, this.api);

            switch (deviceEvent.@event)
            {
                case iDeviceEventType.DeviceRemove:
                    this.OnDeviceRemoved(new DeviceEventArgs(udid));
                    break;

                // Both a plain attach and a completed pairing raise DeviceAdded, so a subscriber
                // can see the same udid added twice.
                case iDeviceEventType.DeviceAdd:
                case iDeviceEventType.DevicePaired:
                    this.OnDeviceAdded(new DeviceEventArgs(udid));
                    break;
            }
        }

        protected virtual void OnDeviceRemoved(DeviceEventArgs e)
        {
            // An event that arrives after Dispose throws ObjectDisposedException here instead of
            // reaching handlers.
            this.EnsureNotDisposed();
            if (this.DeviceRemoved != null)
            {
                // Handlers receive null as the sender, not this manager.
                this.DeviceRemoved(null, e);
            }
        }

        protected virtual void OnDeviceAdded(DeviceEventArgs e)
        {
            this.EnsureNotDisposed();
            if (this.DeviceAdded != null)
            {
                this.DeviceAdded(null, e);
            }
        }

        protected void EnsureNotDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(nameof(MobileDeviceManager));
            }
        }
    }
}
