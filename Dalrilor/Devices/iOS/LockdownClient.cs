using System;
using iMobileDevice.Lockdown;
using iMobileDevice.Plist;

namespace Dalrilor.Devices.iOS
{
    /// <summary>
    /// A <see cref="LockdownClient"/> for iOS devices.
    /// </summary>
    public class LockdownClient : ILockdownClient
    {
        private readonly iMobileDevice.ILibiMobileDevice api;
        /// <summary>
        /// When true, Dispose also disposes Device. Every shorter constructor passes false.
        /// </summary>
        private readonly bool ownsDevice;

        /// <summary>
        /// Initializes a new instance of the <see cref="LockdownClient"/> class.
        /// </summary>
        /// <param name="device">
        /// The <see cref="IMobileDevice"/> for which to open the lockdown client.
        /// </param>
        /// <param name="api">
        /// The <see cref="iMobileDevice.ILibiMobileDevice"/> which is used to communicate with the device.
        /// </param>
        public LockdownClient(IMobileDevice device, iMobileDevice.ILibiMobileDevice api)
            : this(device, "lockdownclient", api)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LockdownClient"/> class.
        /// </summary>
        /// <param name="device">
        /// The <see cref="IMobileDevice"/> for which to open the lockdown client.
        /// </param>
        /// <param name="api">
        /// The <see cref="iMobileDevice.ILibiMobileDevice"/> which is used to communicate with the device.
        /// </param>
        /// <param name="withHandshake">
        /// A value indicating whether a handshake is required for the initial connection.
        /// </param>
        public LockdownClient(IMobileDevice device, iMobileDevice.ILibiMobileDevice api, bool withHandshake)
            : this(device, "lockdownclient", api, withHandshake, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LockdownClient"/> class.
        /// </summary>
        /// <param name="device">
        /// The <see cref="IMobileDevice"/> for which to open the lockdown client.
        /// </param>
        /// <param name="name">
        /// The name of the lockdown client.
        /// </param>
        /// <param name="api">
        /// The <see cref="iMobileDevice.ILibiMobileDevice"/> which is used to communicate with the device.
        /// </param>
        public LockdownClient(IMobileDevice device, string name, iMobileDevice.ILibiMobileDevice api)
            : this(device, name, api, true, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LockdownClient"/> class.
        /// </summary>
        /// <param name="device">
        /// The <see cref="IMobileDevice"/> for which to open the lockdown client.
        /// </param>
        /// <param name="name">
        /// The name of the lockdown client.
        /// </param>
        /// <param name="api">
        /// The <see cref="iMobileDevice.ILibiMobileDevice"/> which is used to communicate with the device.
        /// </param>
        /// <param name="withHandshake">
        /// A value indicating whether a handshake is required for the initial connection.
        /// </param>
        public LockdownClient(IMobileDevice device, string name, iMobileDevice.ILibiMobileDevice api, bool withHandshake, bool ownsDevice = false)
        {
            // Arguments are checked before anything is logged or opened.
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            if (api == null)
            {
                throw new ArgumentNullException(nameof(api));
            }

            this.Device = device;
            this.api = api;

            // Logged before the native call, so the event appears even when opening the client
            // fails.
            LockdownClientEventSource.Instance.CreatingLockdownClient(device.Name, withHandshake, ownsDevice);

            LockdownClientHandle handle;

            // Every overload without an explicit flag uses the handshake variant, with the client
            // name "lockdownclient" unless a name is given.
            if (withHandshake)
            {
                // ThrowOnError turns a failing lockdown error code into an exception, so Handle is
                // never assigned on failure.
                this.api.Lockdown.lockdownd_client_new_with_handshake(device.Handle, out handle, name).ThrowOnError();
            }
            else
            {
                this.api.Lockdown.lockdownd_client_new(device.Handle, out handle, name).ThrowOnError();
            }

            // Handle and ownsDevice are assigned only after the native call succeeds.
            this.Handle = handle;
            this.ownsDevice = ownsDevice;
        }

        /// <summary>
        /// Gets the handle for the lockdown client.
        /// </summary>
        public LockdownClientHandle Handle { get; private set; }

        public IMobileDevice Device { get; private set; }

        /// <summary>
        /// Gets the friendly name of the device connected to this lockdown client.
        /// </summary>
        /// <returns>
        /// The friendly name of the device.
        /// </returns>
        public string GetName()
        {
            // Throws ObjectDisposedException for a closed or invalid handle before any native
            // call.
            this.EnsureNotDisposed();
            this.api.Lockdown.lockdownd_get_device_name(this.Handle, out string deviceName).ThrowOnError();

            return deviceName;
        }

        /// <summary>
        /// Gets the value of the specified domain and key, if present. Leave both parameters empty to
        /// get all device info as dictionary. May only be called from inside an event callback.
        /// </summary>
        /// <param name="domain">
        /// The domain to search.
        /// </param>
        /// <param name="key">
        /// The key to search for.
        /// </param>
        /// <returns>
        /// The value of the specified domain and key, if present.
        /// </returns>
        public string GetDeviceInfo(string domain, string key)
        {
            this.EnsureNotDisposed();
            this.api.Lockdown.lockdownd_get_value(this.Handle, domain, key, out PlistHandle handle).ThrowOnError();
            string xml = this.api.Plist.GetXmlString(handle);
            // Freed right after conversion, because the returned XML string no longer depends on
            // the native plist.
            handle.Dispose();

            return xml;
        }

        /// <summary>
        /// Starts a service on the phone.
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the service to start.
        /// </param>
        /// <param name="withEscrowBag">
        /// A value indicating whether the service should be started with the escrow bag.
        /// </param>
        /// <returns>
        /// An <see cref="LockdownServiceDescriptorHandle"/> which represents the service
        /// that was started.
        /// </returns>
        public IServiceDescriptor StartService(string identifier, bool withEscrowBag = false)
        {
            this.EnsureNotDisposed();

            // Logged before the start attempt, so failed starts still show up in the log.
            LockdownClientEventSource.Instance.StartingService(this.Device.Name, identifier, withEscrowBag);

            LockdownServiceDescriptorHandle handle;

            if (withEscrowBag)
            {
                this.api.Lockdown.lockdownd_start_service_with_escrow_bag(this.Handle, identifier, out handle).ThrowOnError();
            }
            else
            {
                this.api.Lockdown.lockdownd_start_service(this.Handle, identifier, out handle).ThrowOnError();
            }

            // Each call starts the service again and wraps the resulting native descriptor handle.
            return new ServiceDescriptor(handle, this.api);
        }

        /// <summary>
        /// Free the memory allocated by this <see cref="LockdownClient"/> instance.
        /// </summary>
        public void Dispose()
        {
            // Only Device.Name is read here, so logging does not depend on the client handle still
            // being open.
            LockdownClientEventSource.Instance.Disposing(this.Device.Name);

            // The client handle is closed before the device it was opened on.
            this.Handle.Dispose();

            // A device passed in with ownsDevice false is left open for its owner to dispose.
            if (this.ownsDevice)
            {
                this.Device.Dispose();
            }
        }

        /// <summary>
        /// A closed or invalid handle counts as disposed. The class keeps no separate disposed
        /// flag.
        /// </summary>
        private void EnsureNotDisposed()
        {
            // This method checks whether the underlying handle has been closed.
            if (this.Handle.IsClosed || this.Handle.IsInvalid)
            {
                throw new ObjectDisposedException(this.GetType().Name);
            }
        }
    }
}
