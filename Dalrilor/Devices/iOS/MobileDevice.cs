using System;
using System.Drawing;
using iMobileDevice;
using iMobileDevice.iDevice;
using iMobileDevice.Lockdown;

namespace Dalrilor.Devices.iOS
{
    /// <summary>
    /// Represents an iPhone or iPad device.
    /// </summary>
    internal class MobileDevice : IMobileDevice
    {
        private readonly iMobileDevice.ILibiMobileDevice api;
        private bool isDisposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="MobileDevice"/> class.
        /// </summary>
        /// <param name="handle">
        /// A native pointer to the iDevice.
        /// </param>
        public MobileDevice(iDeviceHandle handle)
            : this(LibiMobileDevice.Instance, handle)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MobileDevice"/> class.
        /// </summary>
        /// <param name="api">
        /// The <see cref="iMobileDevice.ILibiMobileDevice"/> which is used to communicate with the device.
        /// </param>
        /// <param name="handle">
        /// A native pointer to the iDevice.
        /// </param>
        public MobileDevice(iMobileDevice.ILibiMobileDevice api, iDeviceHandle handle)
        {
            if (api == null)
            {
                throw new ArgumentNullException(nameof(api));
            }

            // A closed or invalid handle is rejected up front, because the constructor immediately
            // opens a lockdown client on it.
            if (handle.IsClosed || handle.IsInvalid)
            {
                throw new ArgumentOutOfRangeException(nameof(handle));
            }

            // Handle and api must be set before the LockdownClient below, because it reads
            // this.Handle and uses this.api.
            this.Handle = handle;
            this.api = api;

            // A short-lived client reads all device info once. It does not own this device, so
            // disposing it leaves the handle open.
            using (LockdownClient lockdownClient = new LockdownClient(this, this.api))
            {
                string xml = lockdownClient.GetDeviceInfo();
                this.DeviceProperties = new DevicePropertyList(xml);
                // Name comes from DeviceName in the cached info, not from a separate device-name
                // query.
                this.Name = this.DeviceProperties.DeviceName;
            }
        }

        /// <summary>
        /// Gets a native pointer to the iDevice.
        /// </summary>
        public iDeviceHandle Handle { get; private set; }

        /// <summary>
        /// Gets the name of the device.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Read from the info captured at construction and never refreshed.
        /// </summary>
        public Version ProductVersion { get => this.DeviceProperties.ProductVersion; }

        public DevicePropertyList DeviceProperties { get; private set; }

        /// <summary>
        /// Gets a <see cref="LockdownClient"/> which can be used to communicate with the device.
        /// </summary>
        /// <returns>
        /// The <see cref="LockdownClient"/>.
        /// </returns>
        public ILockdownClient GetLockdownClient()
        {
            // Each call opens a new lockdown session that the caller must dispose. The client does
            // not own this device, so disposing it leaves the device usable.
            this.EnsureNotDisposed();

            return new LockdownClient(this, this.api);
        }

        /// <summary>
        /// Gets a <see cref="LockdownClient"/> which can be used to communicate with the device.
        /// </summary>
        /// <param name="withHandshake">
        /// A value indicating whether a handshake is required for the initial connection.
        /// </param>
        /// <returns>
        /// The <see cref="LockdownClient"/>.
        /// </returns>
        public ILockdownClient GetLockdownClient(bool withHandshake)
        {
            this.EnsureNotDisposed();

            return new LockdownClient(this, this.api, withHandshake);
        }

        /// <summary>
        /// Gets the resolution for the current device.
        /// </summary>
        /// <returns>
        /// The <see cref="Rectangle"/> that represents the device's resolution.
        /// </returns>
        public Rectangle GetResolution()
        {
            this.EnsureNotDisposed();

            // The client is disposed before returning. The rectangle always starts at (0, 0), and
            // ScreenScaleFactor is not applied to the width and height.
            using (ILockdownClient iTunesClient = this.GetLockdownClient())
            {
                iTunesPropertyList plist = new iTunesPropertyList(iTunesClient.GetDeviceInfo("com.apple.mobile.iTunes"));
                return new Rectangle(0, 0, plist.ScreenWidth, plist.ScreenHeight);
            }
        }

        /// <summary>
        /// Releases all resources used by the current <see cref="MobileDevice"/>.
        /// </summary>
        public void Dispose()
        {
            // Calls after the first do nothing, so the handle is disposed at most once.
            if (!this.isDisposed)
            {
                this.Handle.Dispose();
                this.isDisposed = true;
            }
        }

        /// <summary>
        /// Returns a <see cref="string"/> that represents the current <see cref="MobileDevice"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="string"/> that represents the current <see cref="MobileDevice"/>.
        /// </returns>
        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Checks whether the object has been disposed. If so, an <see cref="ObjectDisposedException"/>
        /// is thrown.
        /// </summary>
        protected virtual void EnsureNotDisposed()
        {
            if (this.isDisposed)
            {
                throw new ObjectDisposedException("MobileDevice");
            }
        }
    }
}
