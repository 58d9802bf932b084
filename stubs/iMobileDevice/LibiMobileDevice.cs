// Stand-in for the iMobileDevice-net bindings (namespace iMobileDevice): the default implementation
// of ILibiMobileDevice, bound to the native libraries Debian ships (libimobiledevice6, libplist3,
// libusbmuxd6).
namespace iMobileDevice
{
    using iMobileDevice.iDevice;
    using iMobileDevice.Lockdown;
    using iMobileDevice.Plist;
    using iMobileDevice.Usbmuxd;

    /// <summary>
    /// The <see cref="ILibiMobileDevice"/> that calls into the native libraries.
    /// </summary>
    public class LibiMobileDevice : ILibiMobileDevice
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LibiMobileDevice"/> class.
        /// </summary>
        public LibiMobileDevice()
        {
            this.iDevice = new iDeviceApi();
            this.Lockdown = new LockdownApi();
            this.Plist = new PlistApi();
            this.Usbmuxd = new UsbmuxdApi();
        }

        /// <summary>
        /// Gets or sets the instance the project uses by default.
        /// </summary>
        public static ILibiMobileDevice Instance { get; set; } = new LibiMobileDevice();

        /// <inheritdoc/>
        public bool LibraryFound
        {
            get { return NativeLibraries.LibraryFound; }
        }

        /// <inheritdoc/>
        public IiDeviceApi iDevice { get; private set; }

        /// <inheritdoc/>
        public ILockdownApi Lockdown { get; private set; }

        /// <inheritdoc/>
        public IPlistApi Plist { get; private set; }

        /// <inheritdoc/>
        public IUsbmuxdApi Usbmuxd { get; private set; }
    }
}
