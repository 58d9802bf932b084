// Stand-in for the iMobileDevice-net bindings (namespace iMobileDevice): the entry interface the
// project's iOS code calls. Only the APIs and members the project uses are bound.
namespace iMobileDevice
{
    using iMobileDevice.iDevice;
    using iMobileDevice.Lockdown;
    using iMobileDevice.Plist;
    using iMobileDevice.Usbmuxd;

    /// <summary>
    /// Gives access to the native libimobiledevice, libplist and libusbmuxd functions, one API
    /// object per native library area.
    /// </summary>
    public interface ILibiMobileDevice
    {
        /// <summary>
        /// Gets a value indicating whether the native libraries can be loaded on this machine.
        /// </summary>
        bool LibraryFound { get; }

        /// <summary>
        /// Gets the device functions (idevice_*).
        /// </summary>
        IiDeviceApi iDevice { get; }

        /// <summary>
        /// Gets the lockdown functions (lockdownd_*).
        /// </summary>
        ILockdownApi Lockdown { get; }

        /// <summary>
        /// Gets the property list functions (plist_*).
        /// </summary>
        IPlistApi Plist { get; }

        /// <summary>
        /// Gets the usbmuxd functions (usbmuxd_*).
        /// </summary>
        IUsbmuxdApi Usbmuxd { get; }
    }
}
